/*
 * Builds, reads back and records the patch installer's file lists and install state.
 * Create_Old_New_FNC_FileLists walks the Patch_Contents folder beside the executable, recursing
 * against the matching destination folders. It writes each relative path into one of three text
 * files under the log folder: the old list, the new list or the FNC list.
 * Handling_Files_Registration later reads the old and new lists back and passes them to
 * Patch_File_Handling for the GAC, regasm and regsvr32 steps, so the lists must be written first.
 * Static flags and counters carry scan state across recursive calls, and the remaining methods
 * check and record installed patches in PatchInfo.xml and the registry. Each method returns an int
 * status, 1 meaning continue, and sends caught exceptions to Patch_Misc.Error_Handling, whose
 * return value becomes the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Xml;
using System.ComponentModel;
using Microsoft.Win32;

namespace Patch_Setup
{
    public class Patch_Install
    {
        /// <summary>
        /// Shared writers for the old, new and FNC lists. Create_Old_New_FNC_FileLists opens them,
        /// passes them down the recursion and closes them in its finally block.
        /// </summary>
        StreamWriter objSW_Old;
        StreamWriter objSW_New;
        StreamWriter objSW_FNC;

        /// <summary>
        /// Scan status shared by every instance and call because it is static. Once it is 0,
        /// Get_Old_New_FNC_FileLists returns 0 at once and the subfolder loop stops. Only this
        /// class assigns it, so a 0 left by one scan carries into a later scan in the same process.
        /// </summary>
        static int intTerminator = 1;
        /// <summary>
        /// When 1, the next call of Get_Old_New_FNC_FileLists skips its folder entirely, clears the
        /// flag and returns 1.
        /// </summary>
        static int intDirectoryExit = 0;
        /// <summary>
        /// When 0, a source file that is missing at the destination goes to the new list whether or
        /// not the INI file list names it. It is set back to 1 before each subfolder is scanned.
        /// </summary>
        static int intSeeProdKeyINIFile = 1;
        /// <summary>
        /// Starts at 1, so files missing at the destination in the first folder scanned (the
        /// Patch_Contents root) are written to no list. It is cleared after that folder's files,
        /// and because it is static, a later scan in the same process does not skip its root.
        /// </summary>
        static int intIgnoreAtFirst = 1;
        /// <summary>
        /// Count entries written to the old and new lists. They are public so other code can read
        /// the totals, and this class never resets them.
        /// </summary>
        public static int intOldFileCount = 0;
        public static int intNewFileCount = 0;

        #region methods others than used for app files creation
        /// <summary>
        /// Reads the old and new lists back into arrays, then runs the GAC, regasm and regsvr32
        /// handlers in that order, each only while the previous one returned 1. InstallType only
        /// chooses the progress label here and is passed unchanged to each handler.
        /// </summary>
        public int Handling_Files_Registration(string InstallType)
        {
            int result = 1;
            string path = null;
            int indx = 0;
            StreamReader objReaderOldFile = null;
            StreamReader objReaderNewFile = null;
            // Fixed at 5000 slots. Unfilled slots stay null, and the whole arrays, nulls included,
            // go to the handlers. A list with more lines raises IndexOutOfRangeException, which
            // ends in the catch.
            string[] strOldFiles = new string[5000];
            string[] strNewFiles = new string[5000];
            Patch_File_Handling objFileHandling = new Patch_File_Handling();

            // Any value other than "install" gets the unregistering label.
            if (InstallType == "install")
                ProgressBar.Increament_ProgressBar(35, "Registering Files", "");
            else
            {
                ProgressBar.Increament_ProgressBar(35, "UnRegistering Files", "");
            }
            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tReads all handling and does corresponding action");
                Patch_LogFile.Write("\tPatch_Install -> Handling_Files_Registration()");

                // A missing list file leaves its reader null and its array all null, so the
                // handlers get an empty list for that side.
                if (File.Exists(Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_OLDFILE_TXT))
                    objReaderOldFile = File.OpenText(Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_OLDFILE_TXT);

                if (File.Exists(Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_NEWFILE_TXT))
                    objReaderNewFile = File.OpenText(Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_NEWFILE_TXT);

                if (objReaderOldFile != null)
                {
                    while ((path = objReaderOldFile.ReadLine()) != null)
                    {
                        // Forward slashes become backslashes, e.g. "bin/a.dll" becomes
                        // "bin\a.dll", so entries match Windows paths.
                        strOldFiles[indx] = path.Replace('/', '\\');
                        indx++;
                    }
                    objReaderOldFile.Close();
                }
                // Restarts at slot 0 so the new list fills its own array from the beginning.
                indx = 0;
                if (objReaderNewFile != null)
                {
                    while ((path = objReaderNewFile.ReadLine()) != null)
                    {
                        strNewFiles[indx] = path.Replace('/', '\\');
                        indx++;
                    }
                    objReaderNewFile.Close();
                }

                if ((strOldFiles.Length >= 1) || (strNewFiles.Length >= 1))
                {
                    // Because each step checks result first, a failed GAC step stops both regasm
                    // and regsvr32 handling.
                    if (result == 1)
                        result = objFileHandling.Get_GacInfo(strOldFiles, strNewFiles, InstallType);

                    if (result == 1)
                        result = objFileHandling.Get_RegasmInfo(strOldFiles, strNewFiles, InstallType);

                    if (result == 1)
                        result = objFileHandling.Get_Regsvr32Info(strOldFiles, strNewFiles, InstallType);

                }
            }
            catch (Exception exc)
            {
                // A read can fail partway, before the normal Close calls run, so the readers are
                // closed here as well.
                if (objReaderOldFile != null)
                    objReaderOldFile.Close();
                if (objReaderNewFile != null)
                    objReaderNewFile.Close();
                result = Patch_Misc.Error_Handling(exc, "Patch_Install", "Handling_Files_Registration");
            }
            return result;
        }
        #endregion
        #region methods others than used for app files creation
        /// <summary>
        /// Recreates the three list files and fills them with one recursive scan. The scan starts
        /// at Patch_Contents beside the executable and compares it with
        /// Patch_RegistryEntries.strDestinationPath.
        /// </summary>
        public int Create_Old_New_FNC_FileLists()
        {
            int result = 1;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_Install -> Create_Old_New_FNC_FileLists()");

                DirectoryInfo objSrcDir = new DirectoryInfo(Constants.PATH_UPTO_EXE + "Patch_Contents");
                DirectoryInfo objDestDir = new DirectoryInfo(Patch_RegistryEntries.strDestinationPath);

                // CreateText truncates an existing file, so each run starts with empty lists. The
                // static counters are not reset, so they keep adding across runs.
                objSW_Old = File.CreateText(Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_OLDFILE_TXT);
                Patch_LogFile.Write("\t\tCreated - " + Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_OLDFILE_TXT);

                objSW_New = File.CreateText(Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_NEWFILE_TXT);
                Patch_LogFile.Write("\t\tCreated - " + Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_NEWFILE_TXT);

                objSW_FNC = File.CreateText(Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_FNCFILE_TXT);
                Patch_LogFile.Write("\t\tCreated - " + Constants.PATCH_LOG_PATH + "\\" + Constants.PATCH_FNCFILE_TXT);

                Patch_LogFile.Write("\t\tPatch_Install -> Get_Old_New_FNC_FileLists()");
                // This single top-level call fills all three lists. Its status, including a 0 from
                // intTerminator, becomes this method's result.
                result = Get_Old_New_FNC_FileLists(objSrcDir, objDestDir, objSW_Old, objSW_New, objSW_FNC);
            }
            catch (Exception exc)
            {
                result = Patch_Misc.Error_Handling(exc, "Patch_Install", "Create_Old_New_FNC_FileLists()");
            }
            finally
            {
                // The writers are closed even after a failure, so entries written so far are
                // flushed. The null checks cover a CreateText failure on the first call, before a
                // field was assigned.
                if (objSW_Old != null)
                    objSW_Old.Close();
                if (objSW_New != null)
                    objSW_New.Close();
                if (objSW_FNC != null)
                    objSW_FNC.Close();
            }
            return result;
        }
        #endregion
        #region methods other than used for app files creation
        /// <summary>
        /// Recursive worker. Each source file that exists in objDestDir goes to the old list when
        /// the replace check approves it, and otherwise to the FNC list. A file that is missing
        /// goes to the new list when the INI settings allow, and otherwise to the FNC list. Each
        /// subfolder whose destination resolves is then scanned the same way. It returns the shared
        /// intTerminator, so a 0 at any depth also stops the callers.
        /// </summary>
        private int Get_Old_New_FNC_FileLists(DirectoryInfo objSrcDir, DirectoryInfo objDestDir, StreamWriter objOldFileWriter, StreamWriter objNewFileWriter, StreamWriter objFNCFileWriter)
        {
            bool bGACInstalled = false;
            string strFileSource;
            FileInfo[] strFileList;
            DirectoryInfo[] objSourceDirList;
            string strINIPath;
            int intIndexOfContents;
            FileAttributes attribute;
            DirectoryInfo objSrcSubDir;
            string strDestination;
            string strDestinationPath;
            DirectoryInfo objDestSubDir;

            if (intTerminator == 0)
            {
                return intTerminator;
            }
            // To exit from getting the info of all Directories
            if (intDirectoryExit == 1)
            {
                intDirectoryExit = 0;
                return 1;
            }
            try
            {
                strFileSource = "";

                strFileList = objSrcDir.GetFiles("*.*");
                objSourceDirList = objSrcDir.GetDirectories();

                // An empty source folder is itself recorded as an entry ending in a backslash, so
                // it can be created even though it holds no files.
                if (strFileList.Length == 0 && objSourceDirList.Length == 0)
                {
                    strINIPath = "";
                    // The match is a case-insensitive substring test on "Parent\Name", so it also
                    // succeeds when the INI list holds a longer path that contains it. Here "ALL"
                    // only has to appear somewhere in the products string.
                    if ((Patch_File_Handling.strININewFileList.ToUpper().IndexOf(System.IO.Path.Combine(objSrcDir.Parent.Name, objSrcDir.Name).ToUpper()) != -1) || (Patch_INI_ProdInfo.strINIProductsApplicable.ToUpper().IndexOf("ALL") != -1))
                    {
                        strINIPath = objSrcDir.FullName;
                        intIndexOfContents = strINIPath.IndexOf(@"Patch_Contents");
                        // 14 is the length of "Patch_Contents". For example,
                        // "C:\Setup\Patch_Contents\App\Empty" becomes "\App\Empty\", so folder
                        // entries keep a leading backslash.
                        strINIPath = objSrcDir.FullName.Remove(0, intIndexOfContents + 14) + "\\";
                        objNewFileWriter.WriteLine(strINIPath);	// Writes the path of the file in the data file
                        intNewFileCount++;
                    }
                    else
                    {
                        strINIPath = objSrcDir.FullName;
                        intIndexOfContents = strINIPath.IndexOf(@"Patch_Contents");
                        strINIPath = objSrcDir.FullName.Remove(0, intIndexOfContents + 14) + "\\";
                        objFNCFileWriter.WriteLine(strINIPath);	// Writes the path of the file in the data file
                    }
                }

                foreach (FileInfo objSingleFile in strFileList)
                {
                    // The candidate target has the same file name in the destination folder that
                    // matches the current source folder.
                    strFileSource = Path.Combine(objDestDir.FullName, objSingleFile.Name);
                    if (File.Exists(strFileSource))
                    {
                        attribute = File.GetAttributes(strFileSource);
                        // Setting Normal replaces every attribute, not only ReadOnly, so flags
                        // such as Hidden are cleared as well.
                        if ((attribute & FileAttributes.ReadOnly) != 0)
                        {
                            // make the file RW
                            attribute = FileAttributes.Normal;
                            File.SetAttributes(strFileSource, attribute);
                        }

                        strINIPath = objSingleFile.FullName;
                        intIndexOfContents = strINIPath.IndexOf(@"Patch_Contents");
                        // Adding 15 also removes the backslash after Patch_Contents. For example,
                        // "C:\Setup\Patch_Contents\App\a.dll" becomes "App\a.dll", so file entries
                        // have no leading backslash, unlike folder entries.
                        strINIPath = objSingleFile.FullName.Remove(0, intIndexOfContents + 14 + 1);

                        // bGACInstalled receives the replace decision, not GAC state. If this call
                        // fails, the error status stops descent into subfolders, but the remaining
                        // files of this folder are still listed.
                        intTerminator = CheckWhetherFileHastobeReplaced(strFileSource, objSingleFile.FullName, ref bGACInstalled);

                        // Writes the path of the file in the data file
                        if (bGACInstalled == true)
                        {
                            objOldFileWriter.WriteLine(strINIPath);
                            intOldFileCount++;
                        }
                        else
                        {
                            objFNCFileWriter.WriteLine(strINIPath);	// Writes the path of the file in the data file
                        }

                        Patch_Setup.objTemplate.lblProgFolder.Text = "Creating File Lists";
                    }
                    else
                    {
                        // The key checked against the INI list is only the immediate folder name
                        // plus the file name, e.g. "App\a.dll".
                        strINIPath = Path.Combine(objSingleFile.Directory.Name, objSingleFile.Name);
                        if (intIgnoreAtFirst == 0)
                        {
                            // The file goes to the new list on a case-insensitive substring match,
                            // when intSeeProdKeyINIFile is 0, or when the products value equals
                            // "ALL" exactly, ignoring case.
                            if (Patch_File_Handling.strININewFileList.ToLower().IndexOf(strINIPath.ToLower()) != -1 || intSeeProdKeyINIFile == 0 || Patch_INI_ProdInfo.strINIProductsApplicable.ToUpper() == "ALL")
                            {
                                strINIPath = objSingleFile.FullName;
                                intIndexOfContents = strINIPath.IndexOf(@"Patch_Contents");
                                strINIPath = objSingleFile.FullName.Remove(0, intIndexOfContents + 14 + 1);

                                objNewFileWriter.WriteLine(strINIPath);	// Writes the path of the file in the data file
                                intNewFileCount++;
                                Patch_Setup.objTemplate.lblProgFolder.Text = "Creating File List";
                            }
                            else
                            {
                                strINIPath = objSingleFile.FullName;
                                intIndexOfContents = strINIPath.IndexOf(@"Patch_Contents");
                                strINIPath = objSingleFile.FullName.Remove(0, intIndexOfContents + 14 + 1);
                                objFNCFileWriter.WriteLine(strINIPath);	// Writes the path of the file in the data file
                            }
                        }
                    }
                    // Lets the form process pending messages during a long scan, so labels repaint
                    // and the window stays responsive.
                    Application.DoEvents();
                }
                // Cleared here, after the first folder's files, so only that folder's missing
                // files are left out.
                intIgnoreAtFirst = 0;
                foreach (DirectoryInfo objDirectory in objSourceDirList)
                {
                    if (intTerminator == 0)
                        break;

                    // To get the source folder's info
                    strDestination = "";
                    // For example, "C:\Setup\Patch_Contents\App" becomes "App". This assumes every
                    // subfolder lies under PATH_UPTO_EXE plus Patch_Contents.
                    strDestinationPath = Constants.PATH_UPTO_EXE + "Patch_Contents";
                    strDestinationPath = objDirectory.FullName.Remove(0, (strDestinationPath.Length + 1));
                    // Resolves the placeholders in the relative path into strDestination. An empty
                    // result means there is no target, so the whole subtree is skipped.
                    Patch_Misc.Replace_Dir_PlaceHolders(strDestinationPath, ref strDestination);

                    intSeeProdKeyINIFile = 1;
                    if (strDestination != "")
                    {
                        objDestSubDir = new DirectoryInfo(strDestination);
                        // The child's status overwrites intTerminator. A 0 breaks this loop on its
                        // next pass, and the 0 is also returned to the caller.
                        intTerminator = Get_Old_New_FNC_FileLists(objDirectory, objDestSubDir, objOldFileWriter, objNewFileWriter, objFNCFileWriter);
                    }
                    else
                    {
                        intDirectoryExit = 0;
                        // It a folder is not found in the mentioned destination path,then no need to iterate through that folder
                    }
                    Application.DoEvents();
                }
            }
            catch (Exception exc)
            {
                // Because the error status goes into the static field, every enclosing recursion
                // level sees it too.
                intTerminator = Patch_Misc.Error_Handling(exc, "Patch_Install", "Get_Old_New_FNC_FileLists()");
            }
            return intTerminator;
        }
        #endregion
        #region methods others than used for app files creation
        /// <summary>
        /// Reports the decision through bReplace; the return value is only status. An Overwrite
        /// attribute of "1" for the new file's name in the actions XML forces replacement.
        /// Otherwise a higher file version replaces, an equal version replaces only if the new file
        /// was written later, and a lower version never replaces.
        /// </summary>
        public static int CheckWhetherFileHastobeReplaced(string strExistingFile, string strNewFile, ref bool bReplace)
        {
            int result = 1;
            bool bblnCheck = true;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_Install -> CheckWhetherFileHastobeReplaced()");

                FileInfo objExistingFile = new FileInfo(strExistingFile);
                FileInfo objNewFile = new FileInfo(strNewFile);
                Patch_LogFile.Write("\t\t File Name - " + objExistingFile.Name);

                // Cleared before anything that can fail, so an error while loading the XML or
                // reading versions leaves the answer at "don't replace".
                bReplace = false;
                FileInfo objXMLFile = null;
                XmlDocument objXMLDOc = new XmlDocument();
                XmlNode node = null;
                objXMLFile = new FileInfo(Constants.ACTIONS_FILE_PATH);
                if (objXMLFile.Exists)
                {
                    objXMLDOc.Load(objXMLFile.FullName);
                    // The rule is looked up by file name alone, so same-named files in different
                    // folders share one Overwrite setting.
                    node = objXMLDOc.SelectSingleNode("/MMPatchInstallation/FileHandling/File[@Name=\"" + objNewFile.Name + "\"]/@Overwrite");
                    if (node != null && node.Value == "1")
                    {
                        bReplace = true;
                        bblnCheck = false;
                        Patch_LogFile.Write("\t\t" + objExistingFile.Name + " has to be overwriteen irespective of version and date");
                    }
                }
                if (bblnCheck == true)
                {

                    string strOldFileVer;
                    string strNewFileVer;

                    Version vOldFileVer = null;
                    Version vNewFileVer = null;

                    FileVersionInfo fvOldFileInfo = FileVersionInfo.GetVersionInfo(strExistingFile);
                    strOldFileVer = fvOldFileInfo.FileMajorPart + "." + fvOldFileInfo.FileMinorPart + "." + fvOldFileInfo.FileBuildPart + "." + fvOldFileInfo.FilePrivatePart;
                    if (strOldFileVer == null)
                    {
                        strOldFileVer = "0.0.0.0";
                    }
                    else
                    {
                        strOldFileVer = strOldFileVer.Replace(',', '.');
                    }

                    FileVersionInfo fvNewFileInfo = FileVersionInfo.GetVersionInfo(strNewFile);
                    strNewFileVer = fvNewFileInfo.FileMajorPart + "." + fvNewFileInfo.FileMinorPart + "." + fvNewFileInfo.FileBuildPart + "." + fvNewFileInfo.FilePrivatePart;
                    if (strNewFileVer == null)
                    {
                        strNewFileVer = "0.0.0.0";
                    }
                    else
                    {
                        strNewFileVer = strNewFileVer.Replace(',', '.');
                    }

                    vOldFileVer = new Version(strOldFileVer);
                    vNewFileVer = new Version(strNewFileVer);

                    Patch_LogFile.Write("\t\tExisting File Version " + vOldFileVer);
                    Patch_LogFile.Write("\t\tNew File Version " + vNewFileVer);

                    if (vNewFileVer > vOldFileVer)
                    {
                        bReplace = true;
                        Patch_LogFile.Write("\t\tNew File version is greater than Exitsing File version.So replace the file.");
                    }
                    else if (vNewFileVer == vOldFileVer)
                    {
                        DateTime dtOldFileModifiedDate;
                        DateTime dtNewFileModifiedDate;

                        Patch_LogFile.Write("\t\tNew File version is equal to Exitsing File version.So check the modified dates");

                        dtOldFileModifiedDate = objExistingFile.LastWriteTime;
                        dtNewFileModifiedDate = objNewFile.LastWriteTime;

                        Patch_LogFile.Write("\t\tExisting File Modified On " + dtOldFileModifiedDate);
                        Patch_LogFile.Write("\t\tNew File Modified On " + dtNewFileModifiedDate);

                        // The new file replaces the old one only when its last write time is
                        // later. An equal or earlier time leaves bReplace false.
                        int intCheck = DateTime.Compare(dtNewFileModifiedDate, dtOldFileModifiedDate);

                        if (intCheck == 1)
                        {
                            bReplace = true;
                            Patch_LogFile.Write("\t\tNew File Modified Date is greater than Exitsing File modieied date.So replace the file.");
                        }
                    }
                }
                if (!bReplace)
                {
                    Patch_LogFile.Write("\t\tNone of the criteria is satisfied.So don't replace the file");
                }
            }
            catch (Exception exc)
            {
                result = Patch_Misc.Error_Handling(exc, "Patch_Install", "CheckWhetherFileHastobeReplaced()");
            }
            return result;
        }
        #endregion
        #region methods other than used for app files creation
        /// <summary>
        /// Writes an uninstall entry under HKLM, so the patch appears in Windows' installed
        /// programs list. Writing to HKLM needs administrator rights, and a refused write ends in
        /// the catch.
        /// </summary>
        public int Add_Remove_RegistryEntry()
        {
            int result = 1;
            RegistryKey objSubRegKey = null;
            // The key name is the fixed prefix, then the INI release, a hyphen and the update
            // number. For example, release "R1" and update "3" end in "R1-3".
            string strKeyName = "MAXPRO_Update_" + Patch_INI_ProdInfo.strINIRelease + "-" + Patch_INI_ProdInfo.strINIUpdateNo;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_Install -> Add_Remove_RegistryEntry()");

                // CreateSubKey opens the key if it already exists, so a rerun overwrites the same
                // values instead of adding a second entry.
                objSubRegKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + strKeyName);
                Patch_LogFile.Write("\t\tCreated Registry Key - " + strKeyName);

                string straddRemoveProgramsPath = Path.Combine(Constants.BACKUP_PATH, Constants.PATCHSETUP);
                // Points at the setup copy in the backup folder, with a /u argument.
                objSubRegKey.SetValue("UninstallString", straddRemoveProgramsPath + " /u");
                Patch_LogFile.Write("\t\tCreated Registry Entry - UninstallString with value " + straddRemoveProgramsPath);

                straddRemoveProgramsPath = Path.Combine(Constants.BACKUP_PATH + "Patch_Contents", "UnInstallation.ico");
                objSubRegKey.SetValue("DisplayIcon", straddRemoveProgramsPath);
                Patch_LogFile.Write("\t\tCreated Registry Entry - DisplayIcon with value " + straddRemoveProgramsPath);

                objSubRegKey.SetValue("DisplayVersion", Patch_INI_ProdInfo.strINIVersion);
                Patch_LogFile.Write("\t\tCreated Registry Entry - DisplayVersion with value " + Patch_INI_ProdInfo.strINIVersion);

                objSubRegKey.SetValue("HelpLink", "http://www.vendor.example/");
                Patch_LogFile.Write("\t\tCreated Registry Entry - HelpLink with value http://www.vendor.example/");

                objSubRegKey.SetValue("Publisher", "Example Vendor");
                Patch_LogFile.Write("\t\tCreated Registry Entry - Publisher with value Example Vendor");

                string strCDSize = Convert.ToString(Patch_Misc.lngCDSize);
                // Stored as a string with an "MB" suffix, not as a number.
                objSubRegKey.SetValue("EstimatedSize", strCDSize + "MB");
                Patch_LogFile.Write("\t\tCreated Registry Entry - EstimatedSize with value " + strCDSize + "MB");

                // Holds the same key name, not a GUID.
                objSubRegKey.SetValue("ProductGuid", strKeyName);
                Patch_LogFile.Write("\t\tCreated Registry Entry - ProductGuid with value " + strKeyName);

                objSubRegKey.SetValue("DisplayName", Patch_INI_ProdInfo.strINIAddRemoveDisplayName);
                Patch_LogFile.Write("\t\tCreated Registry Entry - DisplayName with value " + Patch_INI_ProdInfo.strINIAddRemoveDisplayName);

                objSubRegKey.Close();
            }
            catch (Exception exc)
            {
                result = Patch_Misc.Error_Handling(exc, "Patch_Install", "Add_Remove_RegistryEntry()");
            }
            return result;
        }
        #endregion
        #region methods other than used for app files creation
        public static int CheckWhetherHigherVerPatchIsInstalling()
        {
            int result = 1;
            string strpFilePath = Constants.NPDF_LOG_PATH + "\\PatchInfo.xml";
            XmlDocument objXMLDOc = new XmlDocument();
            XmlNode objNode = null;
            string strHotfixVersion = null;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_Install -> CheckWhetherHigherVerPatchIsInstalling()");

                if (File.Exists(strpFilePath))
                {
                    objXMLDOc.Load(strpFilePath);

                    if (result == 1)
                    {
                        // SelectSingleNode returns the first Hotfix element. UpdatePatchEntryinXml
                        // appends a new one on each install, so this compares against the earliest
                        // record.
                        objNode = objXMLDOc.SelectSingleNode("/Patch_Info/Hotfix");

                        if (objNode != null)
                        {
                            // A Hotfix element without a Version attribute gives a null reference,
                            // and a malformed version string makes Version throw. Both end in the
                            // catch.
                            strHotfixVersion = objNode.Attributes["Version"].Value;
                            Patch_LogFile.Write("\t\tInstalled Hotfix version " + strHotfixVersion);

                            Version vInstalledHotfixVersion = new Version(strHotfixVersion);
                            Version vPatchMgrUpdatedCurrentHotfixVersion = new Version(Patch_INI_ProdInfo.strINIVersion);

                            if (vInstalledHotfixVersion > vPatchMgrUpdatedCurrentHotfixVersion)
                            {
                                Patch_LogFile.Write("\t\tInstalled Hotfix version is higher than this.Hence quitting.....");
                                MessageBox.Show("Installed Hotfix version is higher than this.Hence quitting.....", Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                result = 0;
                            }
                        }
                        else
                        {
                            Patch_LogFile.Write("\t\tNo Hotfix is present in the system");
                        }
                    }
                }
                else
                {
                    Patch_LogFile.Write("\t\tPatchInfo.xml file is not present");
                }
            }
            catch (Exception exc)
            {
                result = Patch_Misc.Error_Handling(exc, "Patch_Install", "CheckWhetherHigherVerPatchIsInstalling()");
            }
            return result;
        }
        #endregion
        #region methods other than used for app files creation
        /// <summary>
        /// strINIPatchesRequired is a semicolon-separated list, or "NONE" to skip the check. Each
        /// name must appear exactly, case-sensitively, in the PatchesInstalled multi-string value
        /// written by UpdatePatchEntryinRegistry. Missing names are shown together in one message,
        /// and the method returns 0.
        /// </summary>
        public static int CheckWhetherReqPatchesInstalled()
        {
            int result = 1;

            // CreateSubKey creates the key if it is missing. This call is outside the try, so an
            // exception here is not handled by this method.
            RegistryKey objSubRegKey = Registry.LocalMachine.CreateSubKey(Constants.REGKEY_MAXPRO);

            string strActualmessage = "0";
            string strmessage = null;
            string[] strtempSplit;
            XML obj = new XML();

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_Install -> CheckWhetherReqPatchesInstalled()");

                if (result == 1)
                {
                    if (Patch_INI_ProdInfo.strINIPatchesRequired != "NONE")
                    {
                        // For example, "P1;P2" gives the names "P1" and "P2".
                        strtempSplit = Patch_INI_ProdInfo.strINIPatchesRequired.Split(';');

                        // If no key is returned, nothing is compared and the check passes.
                        if (objSubRegKey != null)
                        {
                            object patchesinstalled = objSubRegKey.GetValue("PatchesInstalled");

                            // With no PatchesInstalled value at all, every required name is
                            // reported missing.
                            if (patchesinstalled == null)
                            {
                                strActualmessage = "1";
                                for (int i = 0; i < strtempSplit.Length; i++)
                                {
                                    strmessage = strmessage + strtempSplit[i] + "\n";
                                }
                            }
                            else
                            {
                                // The cast expects a multi-string value. Any other value kind
                                // throws InvalidCastException, which ends in the catch.
                                string[] PatchesInstalled = (string[])patchesinstalled;

                                for (int i = 0; i < strtempSplit.Length; i++)
                                {
                                    if (Array.IndexOf(PatchesInstalled, strtempSplit[i]) == -1)
                                    {
                                        Patch_LogFile.Write("\t\t" + strtempSplit[i] + " is not present.");
                                        strActualmessage = "1";
                                        strmessage = strmessage + strtempSplit[i] + "\n";
                                    }
                                    else
                                    {
                                        Patch_LogFile.Write("\t\t" + strtempSplit[i] + " is present.");
                                    }
                                }
                            }
                        }
                        if (strActualmessage == "1")
                        {
                            Patch_LogFile.Write("\t\tBelow required patches are not present in the system :\n" + strmessage + "\nClick 'OK' to abort");
                            MessageBox.Show("Below required patches are not present in the system :\n" + strmessage + "\nClick 'OK' to abort", Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            result = 0;
                        }
                    }
                    else
                    {
                        Patch_LogFile.Write("\t\tNo need to check for the Patches");
                    }

                }
            }
            catch (Exception exc)
            {
                result = Patch_Misc.Error_Handling(exc, "Patch_Install", "CheckWhetherReqPatchesInstalled()");
            }
            finally
            {
                if (objSubRegKey != null)
                    objSubRegKey.Close();
            }
            return result;
        }
        #endregion
        #region methods other than used for app files creation
        /// <summary>
        /// Creates PatchInfo.xml through XML.XML_PatchInfo_Create if it is missing, then appends
        /// one record chosen by Constants.MODULA_VERSION. A patch record goes under a Patches
        /// element, and a hotfix record goes directly under the root. Each call adds a record
        /// without checking for an existing one. When neither version constant matches, the
        /// document is saved unchanged.
        /// </summary>
        public int UpdatePatchEntryinXml()
        {
            int result = 1;
            string strpFilePath = Constants.NPDF_LOG_PATH + "\\PatchInfo.xml";
            XmlDocument objXMLDOc;
            XmlNode objNodes;
            XmlElement patchesnode = null;
            XmlElement objRootNode;
            XmlElement objNode;
            XmlAttribute objAttribute;
            XML obj = new XML();

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_Install -> UpdatePatchEntryinXml()");

                if (!File.Exists(strpFilePath))
                {
                    result = obj.XML_PatchInfo_Create(strpFilePath);
                }

                if (result == 1)
                {
                    objXMLDOc = new XmlDocument();
                    objXMLDOc.Load(strpFilePath);
                    objRootNode = objXMLDOc.DocumentElement;
                    if (Constants.MODULA_VERSION == Constants.VERSION_PATCH)
                    {
                        // Patches is created under whatever the root element is. It is then read
                        // back by the path /Patch_Info/Patches, so a root with another name leaves
                        // objNodes null, and the failure ends in the catch.
                        if (objXMLDOc.SelectSingleNode("//Patches") == null)
                        {
                            patchesnode = objXMLDOc.CreateElement("Patches");
                            objRootNode.AppendChild(patchesnode);
                        }

                        objNodes = objXMLDOc.SelectSingleNode("/Patch_Info/Patches");

                        objNode = objXMLDOc.CreateElement("Patch");
                        objNodes.AppendChild(objNode);

                        objAttribute = objXMLDOc.CreateAttribute("PatchName");
                        objAttribute.Value = Patch_INI_ProdInfo.strINIProductName;
                        objNode.Attributes.Append(objAttribute);

                        objAttribute = objXMLDOc.CreateAttribute("Version");
                        objAttribute.Value = Patch_INI_ProdInfo.strINIVersion;
                        objNode.Attributes.Append(objAttribute);

                        objAttribute = objXMLDOc.CreateAttribute("InstalledOn");
                        // Formatted with the current culture, so the stored text depends on the
                        // machine's regional settings.
                        objAttribute.Value = System.DateTime.Now.ToString();
                        objNode.Attributes.Append(objAttribute);

                        objAttribute = objXMLDOc.CreateAttribute("UninstallPath");
                        string straddRemoveProgramsPath = Path.Combine(Constants.BACKUP_PATH, Constants.PATCHSETUP);
                        objAttribute.Value = straddRemoveProgramsPath;
                        objNode.Attributes.Append(objAttribute);

                        objAttribute = objXMLDOc.CreateAttribute("UninstallParams");
                        // These parameters differ from the "/u" argument written to the uninstall
                        // registry entry.
                        objAttribute.Value = "/us 0";
                        objNode.Attributes.Append(objAttribute);
                    }
                    else if (Constants.MODULA_VERSION == Constants.VERSION_HOTFIX)
                    {
                        // Appended after any earlier Hotfix elements.
                        // CheckWhetherHigherVerPatchIsInstalling reads only the first one.
                        objNode = objXMLDOc.CreateElement("Hotfix");
                        objRootNode.AppendChild(objNode);

                        objAttribute = objXMLDOc.CreateAttribute("HotfixName");
                        objAttribute.Value = Patch_INI_ProdInfo.strINIProductName;
                        objNode.Attributes.Append(objAttribute);

                        objAttribute = objXMLDOc.CreateAttribute("Version");
                        objAttribute.Value = Patch_INI_ProdInfo.strINIVersion;
                        objNode.Attributes.Append(objAttribute);

                        objAttribute = objXMLDOc.CreateAttribute("InstalledOn");
                        objAttribute.Value = System.DateTime.Now.ToString();
                        objNode.Attributes.Append(objAttribute);

                        objAttribute = objXMLDOc.CreateAttribute("UninstallPath");
                        string straddRemoveProgramsPath = Path.Combine(Constants.BACKUP_PATH, Constants.PATCHSETUP);
                        objAttribute.Value = straddRemoveProgramsPath;
                        objNode.Attributes.Append(objAttribute);

                        objAttribute = objXMLDOc.CreateAttribute("UninstallParams");
                        objAttribute.Value = "/us 0";
                        objNode.Attributes.Append(objAttribute);
                    }

                    objXMLDOc.Save(strpFilePath);
                }
            }
            catch (Exception exc)
            {
                result = Patch_Misc.Error_Handling(exc, "Patch_Install", "UpdatePatchEntryinXml()");
            }
            return result;
        }
        #endregion
        #region methods other than used for app files creation
        /// <summary>
        /// Appends the INI product name to the PatchesInstalled multi-string value under the
        /// product key, creating the value with a single entry when it is absent.
        /// CheckWhetherReqPatchesInstalled reads this value.
        /// </summary>
        public int UpdatePatchEntryinRegistry()
        {
            int result = 1;
            // CreateSubKey creates the key if needed. It runs outside the try, so an exception
            // here is not handled by this method.
            RegistryKey objSubRegKey = Registry.LocalMachine.CreateSubKey(Constants.REGKEY_MAXPRO);
            string strPatchesInstalled = null;
            string[] sttemp;
            int i;
            XML obj = new XML();

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_Install -> UpdatePatchEntryinRegistry()");

                if (result == 1)
                {
                    if (objSubRegKey != null)
                    {
                        object patchesinstalled = objSubRegKey.GetValue("PatchesInstalled");

                        if (patchesinstalled == null)
                        {
                            strPatchesInstalled = Patch_INI_ProdInfo.strINIProductName;
                            objSubRegKey.SetValue("PatchesInstalled", new string[] { strPatchesInstalled }, RegistryValueKind.MultiString);
                        }
                        else
                        {
                            string[] PatchesInstalled = (string[])patchesinstalled;

                            // Joins the existing names with semicolons and skips empty entries.
                            // For example, ["A", "", "B"] plus product "C" gives "A;B;C", which is
                            // written back as ["A", "B", "C"]. Duplicates are kept, so
                            // reinstalling adds the name again.
                            for (i = 0; i < PatchesInstalled.Length; i++)
                            {
                                if (PatchesInstalled[i] != "")
                                    strPatchesInstalled = strPatchesInstalled + PatchesInstalled[i] + ";";

                            }

                            strPatchesInstalled += Patch_INI_ProdInfo.strINIProductName;
                            // The split runs over the whole joined string, so a product name that
                            // contains ';' is stored as several separate entries.
                            sttemp = strPatchesInstalled.Split(';');

                            objSubRegKey.SetValue("PatchesInstalled", sttemp, RegistryValueKind.MultiString);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                result = Patch_Misc.Error_Handling(exc, "Patch_Install", "UpdatePatchEntryinRegistry()");
            }
            finally
            {
                if (objSubRegKey != null)
                    objSubRegKey.Close();
            }
            return result;
        }
        #endregion

    }
}
