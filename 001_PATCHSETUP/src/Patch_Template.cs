/*
 * Builds a fixed-size dialog with a message label, two progress labels, a progress bar and one
 * button, taking its caption from Patch_Setup. The button drives a two-step flow: the first click
 * runs Patch_Setup.Run_Job and relabels the button, and the next click closes the form. The labels
 * and the bar are public fields, reachable from outside the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Patch_Setup
{
    // The window of Patch_Setup: welcome, progress and finish text, one button to start and to close
    public class Patch_Template : Form
    {
        public Label lblMessage = new Label();
        public Label lblProgText = new Label();
        public Label lblProgFolder = new Label();
        public global::System.Windows.Forms.ProgressBar progressBar = new global::System.Windows.Forms.ProgressBar();
        public Button btnNext = new Button();

        public Patch_Template()
        {
            // Every control is placed by absolute pixel bounds inside this 480x200 client area,
            // with the button in the lower right corner.
            ClientSize = new Size(480, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Patch_Setup.MSG_CAPTION;

            lblMessage.SetBounds(15, 15, 450, 50);
            lblProgText.SetBounds(15, 70, 450, 20);
            lblProgFolder.SetBounds(15, 95, 450, 20);
            progressBar.SetBounds(15, 120, 450, 22);
            btnNext.SetBounds(370, 160, 95, 28);
            btnNext.Text = "Next";
            btnNext.Click += new EventHandler(btnNext_Click);

            Controls.AddRange(new Control[] { lblMessage, lblProgText, lblProgFolder, progressBar, btnNext });
        }

        // First click starts the job, the click after its end closes the window
        private void btnNext_Click(object sender, EventArgs e)
        {
            // The button's text is the only record of which step comes next, so it must match the
            // literal set after the job.
            if (btnNext.Text == "Close")
            {
                Close();
                return;
            }
            // Run_Job runs synchronously on the UI thread, so the button comes back, as Close,
            // only after it returns; if it throws, the button stays disabled and still reads Next.
            btnNext.Enabled = false;
            Patch_Setup.Run_Job();
            btnNext.Text = "Close";
            btnNext.Enabled = true;
        }
    }
}
