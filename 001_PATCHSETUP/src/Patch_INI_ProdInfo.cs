/*
 * Loads the ProductInfo section of Patch_Install.ini into public static strings, and also reads
 * the RegistryEntries and ReleaseTableEntries sections when settings in ProductInfo call for them.
 * Those values can then be written to the log. Get_INI_ProdInfo resolves the file path through
 * Patch_INI_Info.GetINI_Path and reads each key with Patch_INI_Info.Read_INI, stopping at the
 * first read that does not return 1. Because the values live in static fields shared by the whole
 * program, Get_INI_ProdInfo has to run before Log_INI_ProdInfo or any other code that reads them.
 * Both methods return 1 on success; failures come back as 0 or as the result of
 * Patch_Misc.Error_Handling.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace Patch_Setup
{
    /// <summary>
    /// Has no instance state; every member is static, so the class acts as a process-wide store for
    /// the parsed settings.
    /// </summary>
    public class Patch_INI_ProdInfo
    {
        //Public variables where the INI Section Product Info values will be stored
        //There are all the static variables.
        //Value of the variables can be accessed from any class using the Class Name
        //Example: Patch_INI_ProdInfo.strINIVersion
        public static string strINIProductsApplicable;
        public static string strINIProductName;
        public static string strINIRelease;
        public static string strINIRevision;
        public static string strINIUpdateNo;
        public static string strINIVersion;
        public static string strINIUnInstallExeName;
        public static string strINIGUICaption;
        public static string strINITimeRequires;
        public static string strINIAddRemoveDisplayName;
        /// <summary>
        /// Filled from AbsoluteInstallPath; the value NONE, in any letter case, makes
        /// Get_INI_ProdInfo also read registry locations into Constants.
        /// </summary>
        public static string strINIAbsoluteInstallPath;
        public static string strINIMediaValidationFileType;
        public static string strINIMediaVersion;
        /// <summary>
        /// Filled from the RebootRequired key; several fields here are named differently from their
        /// INI keys, so trace a setting by the key string in Get_INI_ProdInfo.
        /// </summary>
        public static string strINIRebootPromptReq;
        public static string strINIRebootPromptReqDuringUninstall;
        public static string strINIDBBackupPromptReq;
        /// <summary>
        /// Filled from AddReleaseTableEntry; a value of yes in any letter case makes
        /// Get_INI_ProdInfo also read the ReleaseTableEntries section.
        /// </summary>
        public static string strINIUpdateReleaseTable;
        /// <summary>
        /// This field and the four after it are filled only when strINIUpdateReleaseTable is yes;
        /// otherwise they keep whatever value they already held, null if never set.
        /// </summary>
        public static string strINIReleaseNumber;
        public static string strINIReleaseType;
        public static string strINIReleaseVersion;
        public static string strINIReleaseDetail;
        public static string strINIReleaseDate;
        public static string strINIProductType;
        public static string strINIUninstPrevPatches;
        public static string strINIBackupAboutBoxXmlFiles;
        public static string strINIPatchesRequired;
        public static string strINIShowWarningMsgForWinUpdates;
        /// <summary>
        /// Full path of Patch_Install.ini as returned by Patch_INI_Info.GetINI_Path; set on each
        /// call to Get_INI_ProdInfo and shown in the missing-file message.
        /// </summary>
        public static string strINIPath;
        //Values are read from the file Patch_Install.ini.
        //This reads ini section called ProductInfo. All the values under this section is read
        //It checks to see if the file Patch_Install.ini file exists
        //Gets the complete file name to read for the ini file
        //Read the values under ProductInfo into the variables declared above
        public static int Get_INI_ProdInfo()
        {
            // 1 means success so far; every later step runs only while this stays 1, so one failed
            // read skips all reads after it and its result is returned unchanged.
            int iRetVal = 1;
            try
            {               
                if (iRetVal == 1)
                {
                    //Gets the complete file name to read
                    strINIPath = Patch_INI_Info.GetINI_Path("Patch_Install.ini");
                }
                //Check to see if the file Patch_Install.ini file exists
                if (File.Exists(strINIPath))
                {
                    //Read the values under ProductInfo into the static variables declared above
                    //Each section/field corresponds to a static variable.
                    if (iRetVal == 1)
                    {
                        // Keys are read one at a time in this order; for example, if the Version
                        // read returns something other than 1, Revision through
                        // ShowWarningMsgForWinUpdates are left untouched and that value is
                        // returned.
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "ProductName", strINIPath, ref strINIProductName);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "ProductsApplicable", strINIPath, ref strINIProductsApplicable);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "Release", strINIPath, ref strINIRelease);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "Version", strINIPath, ref strINIVersion);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "Revision", strINIPath, ref strINIRevision);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "UpdateNo", strINIPath, ref strINIUpdateNo);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "UnInstallExeName", strINIPath, ref strINIUnInstallExeName);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "GUICaption", strINIPath, ref strINIGUICaption);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "TimeRequires", strINIPath, ref strINITimeRequires);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "AddRemoveDisplayName", strINIPath, ref strINIAddRemoveDisplayName);
                    }
                    if (iRetVal == 1)
                    {                       
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "AbsoluteInstallPath", strINIPath, ref strINIAbsoluteInstallPath);
                    }   
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "MediaValidationFileType", strINIPath, ref strINIMediaValidationFileType);
                    }                    
                    if (iRetVal == 1)
                    {
                        // The RebootRequired key is stored in strINIRebootPromptReq, and the next
                        // two keys also land in fields whose names differ from the keys.
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "RebootRequired", strINIPath, ref strINIRebootPromptReq);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "RebootRequiredDuringUninstall", strINIPath, ref strINIRebootPromptReqDuringUninstall);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "DatabaseBackupPromptRequired", strINIPath, ref strINIDBBackupPromptReq);
                    }    
                    if (iRetVal == 1)
                    {
                        // AddReleaseTableEntry is kept in strINIUpdateReleaseTable and decides
                        // further down whether the ReleaseTableEntries section is read.
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "AddReleaseTableEntry", strINIPath, ref strINIUpdateReleaseTable);
                    } 
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "ProductType", strINIPath, ref strINIProductType);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "UninstallPreviousPatches", strINIPath, ref strINIUninstPrevPatches);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "TakeBackupOfAboutBoxXmlFiles", strINIPath, ref strINIBackupAboutBoxXmlFiles);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "PatchesRequired", strINIPath, ref strINIPatchesRequired);
                    }
                    if (iRetVal == 1)
                    {
                        iRetVal = Patch_INI_Info.Read_INI("ProductInfo", "ShowWarningMsgForWinUpdates", strINIPath, ref strINIShowWarningMsgForWinUpdates);
                    } 
                    if (iRetVal == 1)
                    {
                        // Compared after ToUpper, so none, None and NONE all match. On a match the
                        // registry key path and value names come from the RegistryEntries section
                        // and overwrite the Constants fields; otherwise Constants keeps its
                        // existing values. A null value here throws, and the catch block handles
                        // it.
                        if (strINIAbsoluteInstallPath.ToUpper().Equals("NONE"))
                        {
                            if (iRetVal == 1)
                            {
                                // The ref argument writes straight into the static field
                                // Constants.REGKEY_MAXPRO, so any code reading it afterward sees
                                // the INI value.
                                iRetVal = Patch_INI_Info.Read_INI("RegistryEntries", "RegistryKeyPath", strINIPath, ref Constants.REGKEY_MAXPRO);
                            }
                            if (iRetVal == 1)
                            {
                                iRetVal = Patch_INI_Info.Read_INI("RegistryEntries", "InstallDirValueName", strINIPath, ref Constants.REGKEY_INSTALLDIR);
                            }
                            if (iRetVal == 1)
                            {
                                iRetVal = Patch_INI_Info.Read_INI("RegistryEntries", "InstalledVersion", strINIPath, ref Constants.REGKEY_PRODUCTVERSION);
                            }
                        }
                    }
                    if (iRetVal == 1)
                    {
                        // Only yes in any letter case, with no surrounding spaces, turns on the
                        // release table reads; a value such as y or " yes" leaves the five release
                        // fields unread.
                        if (strINIUpdateReleaseTable.ToLower() == "yes")
                        {
                            if (iRetVal == 1)
                            {
                                iRetVal = Patch_INI_Info.Read_INI("ReleaseTableEntries", "ReleaseNumber", strINIPath, ref strINIReleaseNumber);
                            }
                            if (iRetVal == 1)
                            {
                                iRetVal = Patch_INI_Info.Read_INI("ReleaseTableEntries", "ReleaseType", strINIPath, ref strINIReleaseType);
                            }
                            if (iRetVal == 1)
                            {
                                iRetVal = Patch_INI_Info.Read_INI("ReleaseTableEntries", "ReleaseVersion", strINIPath, ref strINIReleaseVersion);
                            }
                            if (iRetVal == 1)
                            {
                                iRetVal = Patch_INI_Info.Read_INI("ReleaseTableEntries", "ReleaseDetail", strINIPath, ref strINIReleaseDetail);
                            }
                            if (iRetVal == 1)
                            {
                                iRetVal = Patch_INI_Info.Read_INI("ReleaseTableEntries", "ReleaseDate", strINIPath, ref strINIReleaseDate);
                            }
                        }
                    }
                }
                else
                {
                    // 0 tells the caller the file was missing; the message box blocks until the
                    // user clicks OK.
                    iRetVal = 0;
                    MessageBox.Show(strINIPath + " - File doesn't exists", Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }             
            }           
            catch (Exception objException)
            {
                // Any exception from the path lookup, a read, or the ToUpper or ToLower calls ends
                // the method here, and the return value is whatever Patch_Misc.Error_Handling
                // returns for it.
                iRetVal = Patch_Misc.Error_Handling(objException, "Patch_INI_ProdInfo", "Get_INI_ProdInfo()");
            }
            return iRetVal;
        }

        //Logs the INI Product Info section detail to the log file
        public static int Log_INI_ProdInfo()
        {
            // Writes only what is already in the static fields, so call it after Get_INI_ProdInfo.
            // A null field concatenates as an empty string, so unread values appear as blank
            // entries rather than causing an error.
            int iRetVal = 1;
            try
            {
                // An empty line separates this block from earlier log output.
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_INI_ProdInfo -> Patch_INI_ProdInfo()");
                Patch_LogFile.Write("\t\tProductName\t\t\t\t- " + strINIProductName);
                Patch_LogFile.Write("\t\tVersion\t\t\t\t\t- " + strINIVersion);
                Patch_LogFile.Write("\t\tRelease\t\t\t\t\t- " + strINIRelease);
                Patch_LogFile.Write("\t\tUpdate No\t\t\t\t\t- " + strINIUpdateNo);
                Patch_LogFile.Write("\t\tRevision\t\t\t\t\t- " + strINIRevision);
                Patch_LogFile.Write("\t\tProductsApplicable\t\t\t- " + strINIProductsApplicable);
                Patch_LogFile.Write("\t\tUnInstallExeName\t\t\t- " + strINIUnInstallExeName);                
                Patch_LogFile.Write("\t\tGUICaption\t\t\t\t\t- " + strINIGUICaption);
                Patch_LogFile.Write("\t\tTimeRequires\t\t\t\t- " + strINITimeRequires);
                Patch_LogFile.Write("\t\tAbsolute Install Path\t\t- " + strINIAbsoluteInstallPath);
                Patch_LogFile.Write("\t\tRebootRequired      \t\t- " + strINIRebootPromptReq);
                Patch_LogFile.Write("\t\tRebootRequiredDuringUninstall  \t\t- " + strINIRebootPromptReqDuringUninstall);
                Patch_LogFile.Write("\t\tDatabse Backup Prompt\t\t- " + strINIDBBackupPromptReq);
                Patch_LogFile.Write("\t\tAdd Release Table Entry\t- " + strINIUpdateReleaseTable);
                Patch_LogFile.Write("\t\tProduct Type\t            - " + strINIProductType);
                Patch_LogFile.Write("\t\tUninstall Previous Patches - " + strINIUninstPrevPatches);
                Patch_LogFile.Write("\t\tTake Bacup of About Box Xml Files - " + strINIBackupAboutBoxXmlFiles);
                Patch_LogFile.Write("\t\tPatches Required           - " + strINIPatchesRequired);
                Patch_LogFile.Write("\t\tShowWarningMsgForWindowsUpdates  - " + strINIShowWarningMsgForWinUpdates);
                // The registry values are logged whether or not they came from the INI; when
                // AbsoluteInstallPath is not NONE they show whatever Constants held beforehand.
                Patch_LogFile.Write("\n\tRegistry location for reading registry values is - " + Constants.REGKEY_MAXPRO);
                Patch_LogFile.Write("\t\tInstall Dir Entry\t\t\t- " + Constants.REGKEY_INSTALLDIR);
                Patch_LogFile.Write("\t\tProduct Version Entry\t\t- " + Constants.REGKEY_PRODUCTVERSION);
                // Release fields are read only when AddReleaseTableEntry was yes; otherwise these
                // lines show their prior values, blank if never set.
                Patch_LogFile.Write("\t\tRelease Number\t            - " + strINIReleaseNumber);
                Patch_LogFile.Write("\t\tRelease Type\t            - " + strINIReleaseType);
                Patch_LogFile.Write("\t\tRelease Version            - " + strINIReleaseVersion);
                Patch_LogFile.Write("\t\tRelease Detail\t            - " + strINIReleaseDetail);
                Patch_LogFile.Write("\t\tRelease Date\t            - " + strINIReleaseDate);
            }
            catch (Exception objException)
            {
                // A failure in any Write call skips the remaining lines, and the return value then
                // comes from Patch_Misc.Error_Handling.
                iRetVal = Patch_Misc.Error_Handling(objException, "Patch_INI_ProdInfo", "Log_INI_ProdInfo()");
            }
            return iRetVal;
        }
    }
}
