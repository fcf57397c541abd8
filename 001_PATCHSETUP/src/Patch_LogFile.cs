using System;
using System.IO;

namespace Patch_Setup
{
    public static class Patch_LogFile
    {
        // Appends one line to the patch log (<R>_<U>_Install.log or _UnInstall.log under PATCH_LOG_PATH).
        // Lines written before the INI and the paths are known are dropped.
        public static void Write(string strLine)
        {
            try
            {
                // Only a null PATCH_LOG_PATH drops the line.
                if (Constants.PATCH_LOG_PATH == null)
                    return;

                // A null Release or UpdateNo just leaves its part of the name empty, for example
                // "_" followed by the log suffix.
                string strLogFile = Patch_INI_ProdInfo.strINIRelease + "_" + Patch_INI_ProdInfo.strINIUpdateNo;
                if (Patch_Setup.strSetup_InstTypeArg == Constants.UNINSTALL_ARG || Patch_Setup.strSetup_InstTypeArg == Constants.UNINST_SILENT_ARG)
                    strLogFile += Constants.FILE_UNINSTALL_LOG;
                else
                    strLogFile += Constants.FILE_INSTALL_LOG;

                Directory.CreateDirectory(Constants.PATCH_LOG_PATH);
                File.AppendAllText(Constants.PATCH_LOG_PATH + "\\" + strLogFile, strLine + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
