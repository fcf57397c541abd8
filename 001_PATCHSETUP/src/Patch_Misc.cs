using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Patch_Setup
{
    public class Patch_Misc
    {
        // Size of the patch in MB, shown in the Add/Remove entry
        public static long lngCDSize = 0;

        // Logs the exception, shows it (not in the silent modes) and returns the failure result
        public static int Error_Handling(Exception ex, string strClass, string strMethod)
        {
            // Every catch block logs through this method and uses its return as its own result.
            Patch_LogFile.Write("Exception occured in Class - " + strClass + " Function " + strMethod);
            Patch_LogFile.Write("StackTrace for the Exception Occured - " + ex.StackTrace);

            // The message box is suppressed only for the two silent arguments. Any other value,
            // including null, shows it.
            if (Patch_Setup.strSetup_InstTypeArg != Constants.INST_SILENT_ARG && Patch_Setup.strSetup_InstTypeArg != Constants.UNINST_SILENT_ARG)
                MessageBox.Show(ex.Message, Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);

            return Constants.STATE_FAILURE;
        }

        // Runs the program with the arguments in the folder strDir ("": the current one) and waits for its end: 1 if it ends with exit code 0, else 0
        public int Shell_Execute(string strFile, string strArgs, string strDir)
        {
            int result = Constants.STATE_SUCCESS;

            try
            {
                Patch_LogFile.Write("\t\tExecuting - " + strFile + " " + strArgs);
                // Surrounding quotes are removed from the path only. The arguments are passed
                // unchanged.
                ProcessStartInfo objStartInfo = new ProcessStartInfo(strFile.Trim('"'), strArgs);
                objStartInfo.UseShellExecute = false;
                objStartInfo.WorkingDirectory = strDir;

                Process objProcess = Process.Start(objStartInfo);
                // There is no timeout, so the call waits as long as the program runs.
                objProcess.WaitForExit();
                if (objProcess.ExitCode != 0)
                {
                    Patch_LogFile.Write("\t\t" + strFile + " exited with code " + objProcess.ExitCode);
                    result = Constants.STATE_FAILURE;
                }
                objProcess.Close();
            }
            catch (Exception ex)
            {
                result = Error_Handling(ex, "Patch_Misc", "Shell_Execute()");
            }
            return result;
        }

        // Replaces the leading placeholder folder ([SERVER], [CLIENT], ...) of a Patch_Contents path
        // by the install folder of that product; "" when that product is not installed
        public static void Replace_Dir_PlaceHolders(string strPath, ref string strResult)
        {
            string strDir = null;
            // Leading slashes are stripped, so "\[SERVER]\bin" and "[SERVER]\bin" resolve alike.
            string strIn = strPath.TrimStart('\\', '/');
            int intEnd = strIn.IndexOf(']');

            // The placeholder is upper-cased before comparison, so "[server]" matches. A path
            // without ']' yields no placeholder and therefore "".
            string strPlaceHolder = intEnd == -1 ? "" : strIn.Substring(0, intEnd + 1).ToUpper();

            if (strPlaceHolder == Constants.SERVER_DIR_PLACEHOLDER)
                strDir = Patch_RegistryEntries.strReg_ServerInstDir;
            else if (strPlaceHolder == Constants.CLIENT_DIR_PLACEHOLDER)
                strDir = Patch_RegistryEntries.strReg_ClientInstDir;
            else if (strPlaceHolder == Constants.FRAMEWORK_DIR_PLACEHOLDER)
                strDir = Patch_RegistryEntries.strReg_FrameworkInstDir;
            else if (strPlaceHolder == Constants.PLAYER_DIR_PLACEHOLDER)
                strDir = Patch_RegistryEntries.strReg_PlayerInstDir;
            else if (strPlaceHolder == Constants.DBSERVER_DIR_PLACEHOLDER && Patch_RegistryEntries.strReg_DBServer == "1")
                strDir = Patch_RegistryEntries.strReg_ServerInstDir;
            else if (strPlaceHolder == Constants.CAMERASERVER_DIR_PLACEHOLDER && Patch_RegistryEntries.strReg_CameraServer == "1")
                strDir = Patch_RegistryEntries.strReg_ServerInstDir;

            if (strDir == null || strDir == Constants.FAIL_REG)
                strResult = "";
            else
                strResult = strDir + strIn.Substring(intEnd + 1);
        }
    }
}
