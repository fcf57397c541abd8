/*
 * Installs and removes .NET assemblies in the global assembly cache by two different routes.
 * Adding runs the gacutil.exe in a Gacutil folder beside the setup executable through
 * Patch_Misc.Shell_Execute, while removing deletes the assembly's folder directly under the
 * Windows GAC directory for the given framework version. Both log their entry through
 * Patch_LogFile and pass exceptions to Patch_Misc.Error_Handling; otherwise they return
 * Constants.STATE_SUCCESS.
 */
using System;
using System.Linq;
using System.IO;

namespace Patch_Setup
{
    public class GAC_Install
    {
        /// <summary>
        /// This function adds an assembly to the GAC
        /// </summary>
        /// <param name="strFileName">File Name to be Installed</param>
        /// <returns>1 for success, 0 for failure</returns>
        public static int AddAssemblyToGAC(string strFileName)
        {
            int iResult = Constants.STATE_SUCCESS;
            string strGacutilPath = null;

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\tAdding assembly to GAC...");
            Patch_LogFile.Write("\tGAC_Install -> AddAssemblyToGAC()");
            try
            {
                Patch_Misc Misc = new Patch_Misc();
                // Relies on PATH_UPTO_EXE ending in a backslash, so
                // Constants.Init_StaticVariables_DependsOn_INI_And_RegValues must have run first.
                strGacutilPath = Constants.PATH_UPTO_EXE + "Gacutil\\gacutil.exe";
                
                // gacutil's /i installs and /f forces it over an existing copy. The file name is
                // quoted so a path with spaces stays one argument. iResult does not reflect the
                // tool's outcome.
                Misc.Shell_Execute(strGacutilPath, "/if \"" + strFileName + "\"", "");
                
            }
            catch (Exception ex)
            {
                iResult = Patch_Misc.Error_Handling(ex, "GAC_Install", "AddAssemblyToGAC()");
            }
            return iResult;
        }

        /// <summary>
        /// This function removes an assembly from the GAC
        /// </summary>
        /// <param name="strFileName">File Name to be removed</param>
        /// <param name="strDotNetVer">.NET version whose GAC holds the assembly</param>
        /// <returns>1 for success, 0 for failure</returns>
        public static int RemoveAssemblyFromGAC(string strFileName, string strDotNetVer)
        {
            int iResult = Constants.STATE_SUCCESS;
            string strFileNameWithoutExt = null;
            string strGACPath = null;
            
            Patch_LogFile.Write("");
            Patch_LogFile.Write("\tRemoving assembly from GAC...");
            Patch_LogFile.Write("\tGAC_Install -> RemoveAssemblyFromGAC()");
            try
            {
                FileInfo f = new FileInfo(strFileName);
                strFileName = Path.GetFileName(strFileName);
                strFileNameWithoutExt = Path.GetFileNameWithoutExtension(strFileName);


                // Remove from GAC
                if (strDotNetVer == Constants.DOTNET4_VER)
                {
                    // Example: C:\x\Foo.dll with v4.0.30319 gives
                    // %windir%\Microsoft.Net\assembly\GAC_MSIL\Foo. The whole folder is deleted
                    // recursively, taking every entry beneath it.
                    strGACPath = Environment.GetEnvironmentVariable("windir") + "\\Microsoft.Net\\assembly\\GAC_MSIL\\" + strFileNameWithoutExt;
                }
                else
                {
                    strGACPath = Environment.GetEnvironmentVariable("windir") + "\\assembly\\GAC_MSIL\\" + strFileNameWithoutExt;
                }

                if (Directory.Exists(strGACPath))
                    Directory.Delete(strGACPath, true);

            }
            catch (Exception ex)
            {
                iResult = Patch_Misc.Error_Handling(ex, "GAC_Install", "RemoveAssemblyFromGAC()");
            }
            return iResult;
        }
    }
}
