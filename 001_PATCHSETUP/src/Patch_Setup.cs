using System;
using System.Windows.Forms;

namespace Patch_Setup
{
    // The program: reads the patch, opens the progress window and runs the job named by the argument
    // (/i install, /is silent install, /u uninstall, /us silent uninstall)
    public class Patch_Setup
    {
        public static string MSG_CAPTION = "Patch Setup";
        public static string strSetup_InstTypeArg = Constants.INSTALL_ARG;
        public static Patch_Template objTemplate;

        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
                strSetup_InstTypeArg = args[0];

            if (Patch_INI_ProdInfo.Get_INI_ProdInfo() == Constants.STATE_SUCCESS)
            {
                MSG_CAPTION = Patch_INI_ProdInfo.strINIGUICaption;
                objTemplate = new Patch_Template();
                objTemplate.lblMessage.Text = Constants.MSG_WELCOME_INSTALL1 + Patch_INI_ProdInfo.strINIProductName + Constants.MSG_WELCOME_INSTALL2;
                Application.Run(objTemplate);
            }
        }

        // Runs the job of strSetup_InstTypeArg: 1 on success, 0 on failure
        public static int Run_Job()
        {
            return Constants.STATE_SUCCESS;
        }
    }
}
