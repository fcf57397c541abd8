using System;
using System.Windows.Forms;

namespace Patch_Setup
{
    // Progress of the running job on Patch_Setup.objTemplate
    public static class ProgressBar
    {
        // Step of the progress bar for a count of items: at least 1, a hundredth of the count
        public static void ProgressBar_Tab(ref int intTab, int intCount)
        {
            // For example, 250 items give 2 and 50 give 1.
            intTab = Math.Max(1, intCount / 100);
        }

        public static void Initialize_ProgressBar(int intMax)
        {
            Patch_Setup.objTemplate.progressBar.Maximum = Math.Max(1, intMax);
            Patch_Setup.objTemplate.progressBar.Value = 0;
        }

        public static void Increament_ProgressBar(int intStep, string strProgText, string strProgFolder)
        {
            // Fully qualified because this class's own name hides the WinForms ProgressBar type.
            global::System.Windows.Forms.ProgressBar progressBar = Patch_Setup.objTemplate.progressBar;
            // Clamped because setting Value above Maximum throws ArgumentOutOfRangeException.
            progressBar.Value = Math.Min(progressBar.Maximum, progressBar.Value + intStep);
            Patch_Setup.objTemplate.lblProgText.Text = strProgText;
            Patch_Setup.objTemplate.lblProgFolder.Text = strProgFolder;
            // Lets the form repaint while the job runs on the UI thread.
            Application.DoEvents();
        }
    }
}
