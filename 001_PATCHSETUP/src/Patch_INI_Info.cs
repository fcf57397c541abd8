/*
 * Builds paths to INI files under the patch contents folder next to the executable and reads
 * single values from them by a line-by-line scan. Read_INI remembers the most recent [section]
 * header and stops at the first matching key in the wanted section, returning 1 with the value in
 * strValue. A miss is logged and leaves strValue unchanged, and an exception goes through
 * Patch_Misc.Error_Handling, whose failure result is returned.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Patch_Setup
{
    public static class Patch_INI_Info
    {
        // Gives the file in the Patch_Contents folder beside the running exe
        public static string GetINI_Path(string strFileName)
        {
            return Application.StartupPath + "\\" + Constants.DIR_PC + "\\" + strFileName;
        }

        // Reads the value of a key in a section of an INI file: 1 if found, 0 if not
        public static int Read_INI(string strSection, string strKey, string strINIPath, ref string strValue)
        {
            int iRetVal = 0;
            string strCurrentSection = null;

            try
            {
                foreach (string strLine in File.ReadAllLines(strINIPath))
                {
                    string strEntry = strLine.Trim();
                    // Requiring intEqual > 0 skips lines without '=' (-1) and lines that start
                    // with it (0); for "Name = Patch 5" intEqual is 5 and the value is "Patch 5".
                    int intEqual = strEntry.IndexOf('=');

                    if (strEntry.StartsWith("[") && strEntry.EndsWith("]"))
                    {
                        strCurrentSection = strEntry.Substring(1, strEntry.Length - 2).Trim();
                    }
                    else if (intEqual > 0 && String.Equals(strCurrentSection, strSection, StringComparison.OrdinalIgnoreCase) &&
                        String.Equals(strEntry.Substring(0, intEqual).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                    {
                        strValue = strEntry.Substring(intEqual + 1).Trim();
                        iRetVal = 1;
                        break;
                    }
                }

                if (iRetVal == 0)
                    Patch_LogFile.Write("\t\t" + strSection + " - " + strKey + " - " + Constants.FAIL_TOREAD);
            }
            catch (Exception ex)
            {
                iRetVal = Patch_Misc.Error_Handling(ex, "Patch_INI_Info", "Read_INI()");
            }
            return iRetVal;
        }
    }
}
