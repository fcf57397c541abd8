/*
 * Undoes an installed patch or hotfix and cleans up after it. Restore_Files reads XML_Old.xml from
 * the backup folder and copies each saved file back over the installed one. Delete_Files reads
 * XML_New.xml and removes the files the patch added, then prunes any folders left empty. Other
 * methods remove backup and leftover files, drop the patch from PatchInfo.xml and from the
 * PatchesInstalled registry value, check that no later patch is still installed, and run the
 * uninstallers of earlier patches and hotfixes. Every public method returns 1 on success, or
 * whatever Patch_Misc.Error_Handling returns for a caught exception, so the caller can chain the
 * steps and stop at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Threading;
using System.ServiceProcess;
using System.Management;

namespace Patch_Setup
{
    /// <summary>
    /// Has no fields of its own. All state comes from static members of Constants, Patch_Setup,
    /// Patch_INI_ProdInfo and Patch_RegistryEntries, so any instance behaves the same as any other.
    /// </summary>
    public class Patch_Uninstall
    {
        #region Restore_Files
        /// <summary>
        /// P/Invoke declaration of the Win32 MoveFileEx function, which moves or renames a file in
        /// the way selected by dwFlags.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);
        /// <summary>
        /// Reads the count from Old_File_Count, then processes nodes File{count} down to File1,
        /// passing each node's attributes to Restore. It stops after the first entry whose Restore
        /// returns 0. A missing XML_Old.xml is logged and counts as success, so nothing is restored
        /// and 1 is returned.
        /// </summary>
        public int Restore_Files()
        {
            // Starts at 1 (success), so the RetVal check below always passes on entry; afterwards
            // it holds the result of the most recent Restore call.
            int RetVal = 1;
            int intFileCount_Org = 0;
            int intFileCount = 0;
            // Filled in by ProgressBar.ProgressBar_Tab from the file count. It is the step size:
            // the bar is updated only when the remaining count is a multiple of it.
            int intProgressBar_Tab = 0;

            FileInfo objFI = null;
            XmlDocument objXmlDoc = new XmlDocument();
            XmlNodeList objNodeList = null;
            XmlAttributeCollection objAtribs = null;

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\tPatch_Uninstall -> Restore_Files()");

            try
            {
                if (RetVal == 1)
                {
                    //Specifying Old File Path
                    Patch_LogFile.Write("\t\tOpening XML Old File - " + Constants.BACKUP_PATH + "\\XML_Old.xml");
                    // The file name is appended with its own leading backslash, so BACKUP_PATH is
                    // expected to have no trailing separator here.
                    objFI = new FileInfo(Constants.BACKUP_PATH + "\\XML_Old.xml");
                    if (objFI.Exists)
                    {
                        //Get total number of Old files
                        objXmlDoc.Load(objFI.FullName);
                        objNodeList = objXmlDoc.SelectNodes("/Old_File_Info/Old_File_Count");
                        // A missing Old_File_Count node, or text that is not a whole number,
                        // throws here. The catch below then turns that into the Error_Handling
                        // result, and no file is restored.
                        intFileCount = intFileCount_Org = Convert.ToInt32(objNodeList[0].InnerText);

                        //Progress Bar Handling
                        ProgressBar.ProgressBar_Tab(ref intProgressBar_Tab, intFileCount);
                        ProgressBar.Initialize_ProgressBar(intFileCount);

                        // In any mode other than "/u" and "/us", the template form's progress bar
                        // is set directly to the file count before the loop starts.
                        if ((Patch_Setup.strSetup_InstTypeArg != "/u") &&
                                (Patch_Setup.strSetup_InstTypeArg != "/us"))
                        {
                            Patch_Setup.objTemplate.progressBar.Value = intFileCount;
                        }

                        // Entries are walked from the highest number to the lowest. With a count
                        // of 3 the order is File3, File2, File1, which reverses the numbering in
                        // the XML.
                        while (intFileCount > 0)
                        {
                            // The node name is built by appending the number, for example
                            // "/Old_File_Info/File3". A gap in the numbering gives a null node,
                            // and the next line throws.
                            objNodeList = objXmlDoc.SelectNodes("/Old_File_Info/File" + Convert.ToString(intFileCount));
                            // Attributes are read by position, not by name, so each File node must
                            // list the file path first and the date second.
                            objAtribs = objNodeList[0].Attributes;

                            RetVal = Restore(objAtribs);

                            //Progress Bar Disaplying
                            intFileCount--;

                            // If condition for Progress Bar
                            if ((intFileCount % intProgressBar_Tab) == 0)
                            {
                                // The attribute still holds the unreplaced placeholder path,
                                // because Restore changes only its own copy. Only the file name
                                // part is used, as the label shown on the bar.
                                objFI = new FileInfo(objAtribs[0].InnerText);
                                if ((Patch_Setup.strSetup_InstTypeArg == "/u") |
                                        (Patch_Setup.strSetup_InstTypeArg == "/us"))
                                {
                                    ProgressBar.Increament_ProgressBar(intProgressBar_Tab, "Restoring Files", objFI.Name);
                                }
                                else
                                {
                                    Patch_Setup.objTemplate.progressBar.Value = 0;
                                    ProgressBar.Increament_ProgressBar(intFileCount, "Restoring Files", objFI.Name);
                                }
                                
                            }

                            //To exit the while loop if backup throws error
                            if (RetVal == 0)
                            {
                                intFileCount = 0;
                            }

                            // Pumps the window message queue so the form keeps repainting and
                            // responding during this long synchronous loop on the UI thread.
                            Application.DoEvents();
                        }

                    }
                    else
                    {
                        Patch_LogFile.Write("\t\t File Not Exists - " + Constants.BACKUP_PATH + "\\XML_Old.xml");
                    }
                    
                }
            }
            catch (Exception e)
            {
                // Any exception, including a bad XML layout or an error from the progress bar,
                // replaces RetVal with the handler's result.
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "Restore_Files()");
            }
            return RetVal;
        }

        /// <summary>
        /// Restores one entry. The backup copy is found by appending the raw entry path to
        /// BACKUP_PATH, and the live location comes from the same path once its placeholders are
        /// replaced. An existing target is unlocked, deleted and overwritten, with up to three copy
        /// attempts. A missing target is simply copied to. The method returns 1, or the
        /// Error_Handling result if every attempt failed.
        /// </summary>
        private int Restore(XmlAttributeCollection atribs)
        {
            string localFilePath = atribs[0].InnerText;
            string strDate = atribs[1].InnerText;
            string bakFilePath = null;
            int RetVal = 1;
            
            // Adding back-up relative path to Backup source Path
            bakFilePath = Constants.BACKUP_PATH + localFilePath;
            
            try
            {
                //Replacing Setup Directory Place Holder with Actual Path
                Patch_Misc.Replace_Dir_PlaceHolders(localFilePath, ref localFilePath);
                
                FileInfo fi = new FileInfo(localFilePath);

                FileInfo objFI = new FileInfo(bakFilePath);

                if (fi.Exists)
                {
                    //Giving Full Permission
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        FileSecurity fsecurity = File.GetAccessControl(localFilePath);
                        // Adds an allow rule granting full control to the current user name, so
                        // the file's own permissions do not stop the delete and overwrite that
                        // follow.
                        fsecurity.AddAccessRule(new FileSystemAccessRule(Environment.UserName, FileSystemRights.FullControl, AccessControlType.Allow));
                        File.SetAccessControl(localFilePath, fsecurity);
                    }

                    //Chaning File Attribute to Normal
                    FileAttributes attributes = System.IO.File.GetAttributes(localFilePath);
                    // If ReadOnly is set, the attributes are replaced entirely by Normal. This
                    // also clears any Hidden, System or Archive flags on the file.
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                    {
                        attributes = FileAttributes.Normal;
                        System.IO.File.SetAttributes(localFilePath, attributes);
                    }

                    // Retry ladder: first delete and copy. If either step throws, try the
                    // overwriting copy alone. If that also throws, wait one second and copy once
                    // more. A third failure goes to the outer catch and becomes the method's
                    // result.
                    try
                    {
                        File.Delete(localFilePath);
                        objFI.CopyTo(localFilePath,true);
                        Patch_LogFile.Write("\t\tRestored - " + localFilePath);
                    }
                    catch (Exception exp)
                    {
                        try
                        {
                            objFI.CopyTo(localFilePath, true);
                            Patch_LogFile.Write("\t\tRestored - " + localFilePath);
                        }
                        catch (Exception ex)
                        {
                            Thread.Sleep(1000);
                            objFI.CopyTo(localFilePath, true);
                            Patch_LogFile.Write("\t\tRestored - " + localFilePath);
                        }
                        
                    }
                  
                  // The bar is nudged with 0 and the file name only on this branch, where the file
                  // already existed. The branch for a missing target does not report here.
                  ProgressBar.Increament_ProgressBar(0, "Restoring Files", fi.Name);

               
                }
                else
                {
                    // The installed file is absent, so the backup is written straight there.
                    // CopyTo throws if the target's folder does not exist, and the outer catch
                    // then records the failure.
                    objFI.CopyTo(localFilePath, true);
                    Patch_LogFile.Write("\t\tRestored - " + localFilePath);
                }
            }
            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "Restore()");
            }
            return RetVal;
        }
        #endregion Restore_Files

        #region Delete_Files
        /// <summary>
        /// Mirrors Restore_Files over XML_New.xml. It reads New_File_Count, then walks File{count}
        /// down to File1, passing each node to Delete, with the same progress-bar cadence and the
        /// same stop on the first 0.
        /// </summary>
        public int Delete_Files()
        {
            int RetVal = 1;
            int intFileCount_Org = 0;
            int intFileCount = 0;
            int intProgressBar_Tab = 0;
            FileInfo objFI = null;
            XmlDocument objXmlDoc = new XmlDocument();
            XmlNodeList objNodeList = null;
            XmlAttributeCollection objAtribs = null;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_Uninstall -> Delete_Files()");

                if (RetVal == 1)
                {
                    //Specifying New File Path
                    Patch_LogFile.Write("\t\tOpening XML New File - " + Constants.BACKUP_PATH + "\\XML_New.xml");
                    objFI = new FileInfo(Constants.BACKUP_PATH + "\\\\XML_New.xml");
                    if (objFI.Exists)
                    {
                        //Get total number of New files
                        objXmlDoc.Load(objFI.FullName);
                        objNodeList = objXmlDoc.SelectNodes("/New_File_Info/New_File_Count");
                        // A missing count node or a non-numeric count throws, and the catch below
                        // returns the handler's result without deleting anything.
                        intFileCount = intFileCount_Org = Convert.ToInt32(objNodeList[0].InnerText);

                        //Progress Bar Handling
                        ProgressBar.ProgressBar_Tab(ref intProgressBar_Tab, intFileCount);
                        ProgressBar.Initialize_ProgressBar(intFileCount);

                        if ((Patch_Setup.strSetup_InstTypeArg != "/u") &&
                                (Patch_Setup.strSetup_InstTypeArg != "/us"))
                        {
                            Patch_Setup.objTemplate.progressBar.Value = intFileCount;
                        }

                        // Entries are removed from the highest number to the lowest, just like the
                        // restore loop.
                        while (intFileCount > 0)
                        {
                            objNodeList = objXmlDoc.SelectNodes("/New_File_Info/File" + Convert.ToString(intFileCount));
                            objAtribs = objNodeList[0].Attributes;

                            RetVal = Delete(objAtribs);

                           
                            intFileCount--;

                            // Same cadence as in Restore_Files. The bar is updated only when the
                            // remaining count is a multiple of the step computed above.
                            if ((intFileCount % intProgressBar_Tab) == 0)
                            {
                                 objFI = new FileInfo(objAtribs[0].InnerText);
                                 if ((Patch_Setup.strSetup_InstTypeArg == "/u") |
                                        (Patch_Setup.strSetup_InstTypeArg == "/us"))
                                {
                                    ProgressBar.Increament_ProgressBar(intProgressBar_Tab, "Deleting Files", objFI.Name);
                                }
                                 else
                                 {
                                     Patch_Setup.objTemplate.progressBar.Value = 0;
                                     ProgressBar.Increament_ProgressBar(intFileCount, "Deleting Files", objFI.Name);
                                 }
                            }

                            //To exit the while loop if backup throws error
                            if (RetVal == 0)
                            {
                                intFileCount = 0;
                            }

                            Application.DoEvents();
                        }

                    }
                    else
                    {
                        Patch_LogFile.Write("\t\t File Not Exists - " + Constants.BACKUP_PATH + "\\XML_New.xml");
                    }
                   
                }
            }
            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "Delete_Files()");
            }

            return RetVal;
        }

        /// <summary>
        /// Removes one entry added by the patch. A path ending in a backslash is treated as a
        /// folder and only pruned if it is empty. A path to an existing file is unlocked, deleted
        /// and logged, and then its folder and any ancestors left empty are removed. A file that
        /// does not exist is skipped, and 1 is returned.
        /// </summary>
        private int Delete(XmlAttributeCollection atribs)
        {
            string filePath = atribs[0].InnerText;
            string strDate = atribs[1].InnerText;
            int RetVal = 1;

            try
            {
                //Replacing Setup Directory Place Holder with Actual Path
                Patch_Misc.Replace_Dir_PlaceHolders(filePath, ref filePath);

                FileInfo fi = new FileInfo(filePath);
                // A trailing backslash marks a folder entry. Such a folder is deleted only when it
                // has no files and no subfolders, and the walk then climbs to its parents.
                if (filePath.EndsWith("\\"))
                {
                    DirectoryInfo objDir = new DirectoryInfo(filePath);
                    Delete_Parent_Directory(objDir);
                }

                if (fi.Exists)
                {
                    //Giving Full Permission
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        FileSecurity fsecurity = File.GetAccessControl(filePath);
                        fsecurity.AddAccessRule(new FileSystemAccessRule(Environment.UserName, FileSystemRights.FullControl, AccessControlType.Allow));
                        File.SetAccessControl(filePath, fsecurity);
                    }

                    //Chaning File Attribute to Normal
                    FileAttributes attributes = System.IO.File.GetAttributes(filePath);
                    // Clears ReadOnly by setting the attributes to Normal; FileInfo.Delete fails
                    // on a read-only file.
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                    {
                        attributes = FileAttributes.Normal;
                        System.IO.File.SetAttributes(filePath, attributes);
                    }


                        fi.Delete();
                        ProgressBar.Increament_ProgressBar(0, "Deleting Files", fi.Name);

                        Patch_LogFile.Write("\t\tDeleted - " + filePath);

                        // After the file is gone, its containing folder is checked, and it is
                        // removed along with each ancestor that becomes empty in turn.
                        Delete_Parent_Directory(fi.Directory);
                }
            }

            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "Delete()");
            }

            return RetVal;
        }

        /// <summary>
        /// Recursive pruning. If objDir has no files and no subfolders it is deleted, and the same
        /// check runs on its parent. It stops at the first folder that still has content. Example:
        /// removing the last file in C:\A\B, where A held only B, deletes B, then A, then stops at
        /// C:\. Errors are passed to Error_Handling, but its result is not returned, so the caller
        /// carries on.
        /// </summary>
        private void Delete_Parent_Directory(DirectoryInfo objDir)
        {
            int RetVal = 1;

            try
            {
                FileInfo[] objFileInfo = objDir.GetFiles();
                DirectoryInfo[] objDirInfo = objDir.GetDirectories();

                if ((objFileInfo.Length == 0) && (objDirInfo.Length == 0))
                {
                    // File.GetAttributes also works on folders, so the same ReadOnly clearing is
                    // applied to the directory itself.
                    FileAttributes attributes = System.IO.File.GetAttributes(objDir.FullName);
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                    {
                        attributes = FileAttributes.Normal;
                        System.IO.File.SetAttributes(objDir.FullName, attributes);
                    }
                    
                    // A non-recursive Delete, so only a folder that is really empty can be
                    // removed. This matches the check above.
                    objDir.Delete();
                    Patch_LogFile.Write("\t\tFolder Deleted - " + objDir.FullName);

                    // When objDir is a drive root, Parent is null and the next call throws. That
                    // exception is caught inside the call and ends the climb.
                    Delete_Parent_Directory(objDir.Parent);

                }
            }
            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "Delete_Parent_Directory()");
            }

        }
        #endregion Delete_Files

        #region Remove_BackupFiles
        /// <summary>
        /// Empties the backup folder. It clears ReadOnly throughout the tree, deletes every
        /// subfolder whose name does not contain "Patch_Contents", then deletes top-level files
        /// apart from a set of kept names. It returns 1, or the handler's result if an exception
        /// escapes.
        /// </summary>
        public int Remove_BackupFiles()
        {
            int RetVal = 1;
            DirectoryInfo objDir;

            Patch_LogFile.Write("");

            Patch_LogFile.Write("\tRemoving Back-Up files...");
            Patch_LogFile.Write("\tPatch_Uninstall -> Remove_BackupFiles()");

            try
            {
                objDir = new DirectoryInfo(Constants.BACKUP_PATH);

                // Clears ReadOnly on every file beneath the backup folder first, because a
                // recursive folder delete fails on read-only files. The return value is not
                // checked.
                RemoveReadOnlyAttribute(objDir);

                // Both listings are taken before anything is deleted. Only top-level files are in
                // this list; files inside subfolders go with their folder.
                FileInfo[] arrFileInfo = objDir.GetFiles("*.*");

                DirectoryInfo[] arrDirInfo = objDir.GetDirectories();

                for (int i = 0; i < arrDirInfo.Length; i++)
                {
                    DirectoryInfo objDirInfo = arrDirInfo[i];
                    // IndexOf returning -1 means the substring is absent. Any folder whose name
                    // contains "Patch_Contents" anywhere is kept here; that folder is handled by
                    // Remove_Left_Over_Files.
                    if (objDirInfo.Name.IndexOf("Patch_Contents") == -1)
                    {

                        FileAttributes attributes = System.IO.File.GetAttributes(objDirInfo.FullName);
                        if ((attributes & FileAttributes.ReadOnly) != 0)
                        {
                            attributes = FileAttributes.Normal;
                            System.IO.File.SetAttributes(objDirInfo.FullName, attributes);
                        }

                        try
                        {
                            // A recursive delete of the whole subfolder tree.
                            objDirInfo.Delete(true);
                        }
                        catch(Exception e)
                        {
                            // A second attempt after one second. The inner catch is empty, so a
                            // second failure is dropped and the loop moves on to the next folder.
                            try
                            {
                                Thread.Sleep(1000);
                                objDirInfo.Delete(true);
                            }
                            catch { }
                        }
                        Patch_LogFile.Write("\t\tFolder Deleted - " + objDirInfo.FullName);
                    }
                }

                foreach (FileInfo objFileInfo in arrFileInfo)
                {
                    FileAttributes attributes = System.IO.File.GetAttributes(objFileInfo.FullName);
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                    {
                        attributes = FileAttributes.Normal;
                        System.IO.File.SetAttributes(objFileInfo.FullName, attributes);
                    }

                    // Grants the current user full control on NT platforms before the file is
                    // checked for deletion.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        FileSecurity fsecurity = objFileInfo.GetAccessControl();
                        fsecurity.AddAccessRule(new FileSystemAccessRule(Environment.UserName, FileSystemRights.FullControl, AccessControlType.Allow));
                        objFileInfo.SetAccessControl(fsecurity);
                    }

                    // Files whose names contain the PATCHSETUP constant or "_Status.txt" are
                    // skipped entirely, with no delete and no log line.
                    if (objFileInfo.Name.IndexOf(Constants.PATCHSETUP) == -1 &&
                            objFileInfo.Name.IndexOf("_Status.txt") == -1)
                    {
                        // EncryptDecryptDll.dll and any file whose extension is ".bak" are also
                        // kept. FileInfo.Extension includes the leading dot, so the comparison is
                        // with ".bak".
                        if (objFileInfo.Name != ("EncryptDecryptDll.dll") && 
                                objFileInfo.Extension != (".bak"))
                            objFileInfo.Delete();

                        Patch_LogFile.Write("\t\tFile Deleted - " + objFileInfo.FullName);
                    }
                }

            }
            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "Remove_BackupFiles()");
            }

            return RetVal;
        }

        /// <summary>
        /// Depth-first walk that clears ReadOnly on every file in Dir, then recurses into each
        /// subfolder. Only IOException is caught here. Other exceptions, such as
        /// UnauthorizedAccessException, propagate to the caller.
        /// </summary>
        public static int RemoveReadOnlyAttribute(DirectoryInfo Dir)
        {
            int RetVal = 1;

            try
            {
                foreach (FileInfo subFile in Dir.GetFiles())
                {
                    FileAttributes attributes = System.IO.File.GetAttributes(subFile.FullName);
                    if ((attributes & FileAttributes.ReadOnly) != 0)
                    {
                        // Setting Normal replaces every attribute, not just ReadOnly.
                        attributes = FileAttributes.Normal;
                        System.IO.File.SetAttributes(subFile.FullName, attributes);
                    }
                }

                // Recursively scan subdirectories
                foreach (DirectoryInfo subDir in Dir.GetDirectories())
                {
                    RemoveReadOnlyAttribute(subDir);
                }
            }

            catch (IOException e)
            {
                RetVal = 0;
                // The handler's return value becomes the result, so the 0 assigned just before it
                // applies only if the handler itself returns 0.
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "Int32 RemoveReadOnlyAttribute()");
            }

            return RetVal;
        }
        #endregion Remove_BackupFiles

        #region Remove_Left_Over_Files
        /// <summary>
        /// Deletes leftovers of the uninstaller from the log folder, then empties the
        /// Patch_Contents folder under the backup path apart from Patch_Install.ini. The folder
        /// itself is left in place. It returns 1, or the handler's result.
        /// </summary>
        public static int Remove_Left_Over_Files()
        {
            int RetVal = 1;

            Patch_LogFile.Write("");

            Patch_LogFile.Write("\tRemoving Back-Up files...");
            Patch_LogFile.Write("\tPatch_Uninstall -> Remove_Left_Over_Files()");

            try
            {
                if (RetVal == 1)
                {
                    DirectoryInfo objDir = new DirectoryInfo(Constants.PATCH_LOG_PATH);
                    // Matches every file in PATCH_LOG_PATH named after the uninstaller, with any
                    // extension. For example, a name of "Uninst" matches "Uninst.exe",
                    // "Uninst.log" and "Uninst.exe.config".
                    FileInfo[] filesInfo = objDir.GetFiles(Patch_INI_ProdInfo.strINIUnInstallExeName + ".*");
                    foreach (FileInfo fileInfo in filesInfo)
                    {
                        // The test looks at the whole upper-cased name, so any name containing
                        // "EXE" or "TXT" anywhere is kept. For example, "Uninst.exe.config" is
                        // kept because of ".exe", while "Uninst.log" goes on to the next checks.
                        if ((fileInfo.Name.ToUpper().IndexOf("EXE") == -1) && (fileInfo.Name.ToUpper().IndexOf("TXT") == -1))
                        {
                            FileAttributes attributes = System.IO.File.GetAttributes(fileInfo.FullName);
                            if ((attributes & FileAttributes.ReadOnly) != 0)
                            {
                                attributes = FileAttributes.Normal;
                                System.IO.File.SetAttributes(fileInfo.FullName, attributes);
                            }
                            
                            // The uninstaller's own ".config" file is spared as well; it has its
                            // ReadOnly flag cleared but is not deleted.
                            if (fileInfo.Name != (Patch_INI_ProdInfo.strINIUnInstallExeName + ".config"))
                            {
                                fileInfo.Delete();
                                Patch_LogFile.Write("\t\tFile Deleted - " + fileInfo.FullName);
                            }

                        }
                    }

                    if (RetVal == 1)
                    {
                        // The folder name is appended with no separator, so this relies on
                        // BACKUP_PATH ending with one for the path to resolve.
                        if (System.IO.Directory.Exists(Constants.BACKUP_PATH + "Patch_Contents") == true)
                        {
                            DirectoryInfo objContentsDir = new DirectoryInfo(Constants.BACKUP_PATH + "Patch_Contents");
                            FileInfo[] contentsFilesInfo = objContentsDir.GetFiles("*.*");

                            Patch_LogFile.Write("");
                            Patch_LogFile.Write("\tRemoving Patch_Contents Folder");

                            foreach (FileInfo fileInfo in contentsFilesInfo)
                            {
                                FileAttributes attributes = System.IO.File.GetAttributes(fileInfo.FullName);
                                if ((attributes & FileAttributes.ReadOnly) != 0)
                                {
                                    attributes = FileAttributes.Normal;
                                    System.IO.File.SetAttributes(fileInfo.FullName, attributes);
                                }
                                
                                // Every file except Patch_Install.ini is deleted. Subfolders
                                // inside Patch_Contents are not visited.
                                if (fileInfo.Name != ("Patch_Install.ini"))
                                {
                                    fileInfo.Delete();
                                    Patch_LogFile.Write("\t\tFile Deleted - " + fileInfo.FullName);
                                }
                            }//Delete all files in the folder except Patch_Install.ini


                            // Only the folder's ReadOnly flag is cleared here. The folder is not
                            // deleted, because Patch_Install.ini is still inside it.
                            FileAttributes contentsDirAttributes = System.IO.File.GetAttributes(objContentsDir.FullName);
                            if ((contentsDirAttributes & FileAttributes.ReadOnly) != 0)
                            {
                                contentsDirAttributes = FileAttributes.Normal;
                                System.IO.File.SetAttributes(objContentsDir.FullName, contentsDirAttributes);
                            }

                        }//Delete all files in the folder except Patch_Install.ini
                    }
                   
                }
            }
            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "Remove_Left_Over_Files()");
            }
            return RetVal;
        }
        #endregion Remove_Left_Over_Files

        #region RemovePatchEntryinXml
        /// <summary>
        /// Removes this product's entry from PatchInfo.xml. In patch mode it removes the first
        /// Patch element with a matching PatchName; in hotfix mode, the first Hotfix element with a
        /// matching HotfixName. The file is saved back in either case. A missing file is logged and
        /// counts as success.
        /// </summary>
        public int RemovePatchEntryinXml()
        {
            int RetVal = 1;
            string PatchesInfoXmlPath = Constants.NPDF_LOG_PATH + "\\PatchInfo.xml";
            XmlDocument objXmlDoc = new XmlDocument();
            XmlNode objNode, objSub;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_Uninstall -> RemovePatchEntryinXml()");

                if (System.IO.File.Exists(PatchesInfoXmlPath) == true)
                {
                    objXmlDoc.Load(PatchesInfoXmlPath);

                    if (RetVal == 1)
                    {
                        if (Constants.MODULA_VERSION == Constants.VERSION_PATCH)
                        {
                            // "//" searches the whole document, and SelectSingleNode returns only
                            // the first match, so a second element with the same name would stay
                            // in the file.
                            objNode = objXmlDoc.SelectSingleNode("//Patch[@PatchName=\"" + Patch_INI_ProdInfo.strINIProductName + "\"]");
                            if (objNode != null)
                            {
                                objNode.ParentNode.RemoveChild(objNode);
                            }
                        }
                        
                        
                        //Hotfix handling
                        if (Constants.MODULA_VERSION == Constants.VERSION_HOTFIX)
                        {
                            objNode = objXmlDoc.SelectSingleNode("//Hotfix[@HotfixName=\"" + Patch_INI_ProdInfo.strINIProductName +
                                    "\"]");
                            if (objNode != null)
                            {
                                objNode.ParentNode.RemoveChild(objNode);
                            }
                        }
                        // The document is saved even when no node matched, rewriting the file with
                        // the same content.
                        objXmlDoc.Save(PatchesInfoXmlPath);
                    }
                }
                else
                {
                    Patch_LogFile.Write("\tPatch_Uninstall -> RemovePatchEntryinXml()" + PatchesInfoXmlPath + " doesn't present.");
                }
            }
            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_Install", "RemovePatchEntryinXml()");
            }

            return RetVal;
        }
        #endregion RemovePatchEntryinXml

        #region CheckWhetherlatestPatchisUninstalling
        /// <summary>
        /// Returns 0 to block the uninstall when other installs must be removed first. In patch
        /// mode, it passes if this product is the last child of Patches. Otherwise it lists every
        /// patch whose InstalledOn is later than this one's. In hotfix mode, any Patch element at
        /// all blocks the uninstall. A missing PatchInfo.xml makes Load throw, and the handler's
        /// result is returned.
        /// </summary>
        public int CheckWhetherlatestPatchisUninstalling()
        {
            int RetVal = 1;
            string PatchesInfoXmlPath = Constants.NPDF_LOG_PATH + "\\PatchInfo.xml";
            XmlDocument objXmlDoc = new XmlDocument();
            XmlNode objNode = null, objSubNode = null, objPatchs = null;
            XmlNodeList objNodeList, objHotfixNodeList = null;
            string strTopMostInstalledPatches = null;
            bool isDateGreater = false;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_UnInstall -> CheckWhetherlatestPatchisUninstalling()");

                objXmlDoc.Load(PatchesInfoXmlPath);
                if (RetVal == 1)
                {

                    if (Constants.MODULA_VERSION == Constants.VERSION_PATCH)
                    {
                        objNode = objXmlDoc.SelectSingleNode("/Patch_Info/Patches");
                        // The last child of Patches is taken as the most recent install, so the
                        // check depends on the document keeping install order.
                        objPatchs = objNode.LastChild;
                    }
                    if (Constants.MODULA_VERSION == Constants.VERSION_HOTFIX)
                    {
                        objHotfixNodeList = objXmlDoc.SelectNodes("/Patch_Info/Patches/Patch");
                    }
                }

                if (RetVal == 1)
                {

                    if (Constants.MODULA_VERSION == Constants.VERSION_PATCH)
                    {
                        // If this product is the last entry, the check passes with RetVal still 1
                        // and no dates are compared.
                        if (objPatchs.Attributes["PatchName"].Value == Patch_INI_ProdInfo.strINIProductName)//If the patch is the latest
                        {
                            Patch_LogFile.Write("\t\t" + Patch_INI_ProdInfo.strINIProductName + " is the latest patch installed in the system.");
                        }
                        else
                        {
                            //Getting the installed time of the patch
                            objSubNode = objXmlDoc.SelectSingleNode("/Patch_Info/Patches/Patch[@PatchName=\"" +
                                    Patch_INI_ProdInfo.strINIProductName + "\"]/@InstalledOn");

                            // DateTime.Parse uses the current culture. If the product has no
                            // matching Patch element, objSubNode is null and this line throws into
                            // the catch.
                            DateTime SelectedPatchInstalledTime = System.DateTime.Parse(objSubNode.Value);

                            //Getting all the patch names from the file
                            objNodeList = objXmlDoc.SelectNodes("/Patch_Info/Patches/Patch/@PatchName");

                            // Every patch is compared, including this product's own entry. Its
                            // time equals the selected time, so Compare gives 0 and it is never
                            // listed.
                            for (int intPatch = 0; intPatch < objNodeList.Count; intPatch++)
                            {
                                //For particular patch name getting the installed time
                                objNode = objXmlDoc.SelectSingleNode("/Patch_Info/Patches/Patch[@PatchName=\"" +
                                        objNodeList[intPatch].Value + "\"]/@InstalledOn");

                                //Compareing patch installed dates
                                DateTime InstalledPatchTime = System.DateTime.Parse(objNode.Value);
                                int datecmp = System.DateTime.Compare(InstalledPatchTime, SelectedPatchInstalledTime);

                                // Only strictly later times count. Example: if this patch was
                                // installed at 10:00 and others at 09:00 and 11:00, only the 11:00
                                // patch is added to the list.
                                if (datecmp == 1)
                                {
                                    // The string starts as null, and null concatenates as empty,
                                    // so every name, including the first, is put on its own line
                                    // after a leading newline.
                                    strTopMostInstalledPatches = strTopMostInstalledPatches + "\n" + objNodeList[intPatch].Value;
                                    isDateGreater = true;
                                }

                            }
                            if (isDateGreater == true)//If there is any recently installed patch
                            {
                                Patch_LogFile.Write("\t\tPlease uninstall below patches :\n" + strTopMostInstalledPatches + "\nbefore uninstalling this patch");
                                MessageBox.Show("Please uninstall below patches :\n" + strTopMostInstalledPatches +
                                        "\n before uninstalling this patch", Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                RetVal = 0;
                            }
                        }
                    }//if (Constants.MODULA_VERSION == Constants.VERSION_PATCH)
                    if (Constants.MODULA_VERSION == Constants.VERSION_HOTFIX)
                    {
                        // No dates are compared here. Every Patch element is added, in reverse
                        // document order, so any installed patch blocks the hotfix uninstall and
                        // the list shows the newest first.
                        for (int intPatch = objHotfixNodeList.Count - 1; intPatch >= 0; intPatch--)
                        {
                            strTopMostInstalledPatches = strTopMostInstalledPatches + "\n" + objHotfixNodeList[intPatch].Attributes["PatchName"].Value;
                            isDateGreater = true;
                        }

                        if (isDateGreater == true)//If there is any recently installed patch
                        {
                            Patch_LogFile.Write("\t\tPlease uninstall below patches :\n" + strTopMostInstalledPatches + "\nbefore uninstalling this hotfix");
                            MessageBox.Show("Please uninstall below patches :\n" + strTopMostInstalledPatches +
                                    "\n before uninstalling this hotfix", Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            RetVal = 0;
                        }
                    }//if (Constants.MODULA_VERSION == Constants.VERSION_HOTFIX)

                }
            }
            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "CheckWhetherlatestPatchisUninstalling()");
            }
            return RetVal;
        }
        #endregion CheckWhetherlatestPatchisUninstalling

        #region UninstallPrevPatchesAndHotfix
        /// <summary>
        /// Runs only in hotfix mode. It runs the recorded uninstaller of each Patch, from last to
        /// first, and then that of the Hotfix element. After each run it reloads PatchInfo.xml, and
        /// if the entry is still there it reports a failure, returns 0 and stops. A missing
        /// PatchInfo.xml is logged and returns 1.
        /// </summary>
        public static int UninstallPrevPatchesAndHotfix()
        {
            int RetVal = 1;
            int intPatch = 0;
            string PatchesInfoXmlPath = Constants.NPDF_LOG_PATH + "\\PatchInfo.xml";
            string sActualPath = null, sActualParams = null;
            string strPatchName, strHotfixName;
            XmlDocument objXmlDoc = new XmlDocument();
            XmlNode objNode = null, objHotfixNode = null;
            XmlNodeList objNodeList;
            
            Patch_Misc objPatchMisc = new Patch_Misc();

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_UnInstall -> UninstallPrevPatchesAndHotfix()");

                if (RetVal == 1)
                {
                    if (Constants.MODULA_VERSION == Constants.VERSION_HOTFIX)
                    {
                        // The bar is first advanced by 25 for this phase. Each patch below then
                        // reinitializes the bar to 100 and advances it by 35.
                        ProgressBar.Increament_ProgressBar(25, "Uninstalling Previous Patches", "");

                        if (System.IO.File.Exists(PatchesInfoXmlPath) == true)
                        {
                            objXmlDoc.Load(PatchesInfoXmlPath);

                            objNodeList = objXmlDoc.SelectNodes("/Patch_Info/Patches/Patch");
                            // Walking backwards uninstalls the most recently listed patch first.
                            // On success, each uninstaller is expected to remove its own entry
                            // from PatchInfo.xml.
                            for (intPatch = objNodeList.Count - 1; intPatch >= 0; intPatch--)
                            {
                                strPatchName = objNodeList[intPatch].Attributes["PatchName"].Value;

                                ProgressBar.Initialize_ProgressBar(100);
                                ProgressBar.Increament_ProgressBar(35, "Uninstalling Patch " + strPatchName, "");

                                sActualPath = objNodeList[intPatch].Attributes["UninstallPath"].Value;
                                sActualParams = objNodeList[intPatch].Attributes["UninstallParams"].Value;

                                // Wrapping the path in quotes keeps a path that contains spaces
                                // together as a single program name for Shell_Execute.
                                sActualPath = "\"" + sActualPath + "\"";

                                objPatchMisc.Shell_Execute(sActualPath, sActualParams, "");

                                // The file is reloaded so that any change made by the uninstaller
                                // is seen. Success is judged only by whether the entry has gone
                                // from the file.
                                objXmlDoc.Load(PatchesInfoXmlPath);

                                objNode = objXmlDoc.SelectSingleNode("//Patch[@PatchName=\"" + strPatchName + "\"]");

                                if (objNode != null)
                                {
                                    Patch_LogFile.Write("\t\tFailed to uninstall " + strPatchName + "\nPlease uninstall this patch\\hotfix manually and proceed.");

                                    MessageBox.Show("Failed to uninstall " + strPatchName + "\nPlease uninstall this patch\\hotfix manually and proceed.");
                                    RetVal = 0;
                                    // The break leaves the remaining patches and the hotfix
                                    // untouched, and RetVal 0 skips the hotfix step below.
                                    break;
                                }
                                else
                                {
                                    Patch_LogFile.Write("Sucessfully uninstalled " + strPatchName);
                                }
                                
                            }
                            
                            if (RetVal == 1)
                            {
                                //--- to uninstall Hotfix ---
                                objHotfixNode = objXmlDoc.SelectSingleNode("/Patch_Info/Hotfix");

                                if (objHotfixNode != null)
                                {
                                    strHotfixName = objHotfixNode.Attributes["HotfixName"].Value;

                                    ProgressBar.Increament_ProgressBar(25, "Uninstalling Hotfix " + strHotfixName, "");

                                    sActualPath = objHotfixNode.Attributes["UninstallPath"].Value;
                                    sActualParams = objHotfixNode.Attributes["UninstallParams"].Value;

                                    sActualPath = "\"" + sActualPath + "\"";

                                    objPatchMisc.Shell_Execute(sActualPath, sActualParams, "");


                                    objXmlDoc.Load(PatchesInfoXmlPath);

                                    // Same check as for patches: if the Hotfix element with this
                                    // name is still present after its uninstaller ran, the step
                                    // has failed and 0 is returned.
                                    objNode = objXmlDoc.SelectSingleNode("//Hotfix[@HotfixName=\"" + strHotfixName + "\"]");

                                    if (objNode != null)
                                    {
                                        Patch_LogFile.Write("\t\tFailed to uninstall " + strHotfixName + "\nPlease uninstall this patch\\hotfix manually and proceed.");

                                        MessageBox.Show("Failed to uninstall " + strHotfixName + 
                                                        "\nPlease uninstall this patch\\hotfix manually and proceed.", 
                                                        Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                        RetVal = 0;
                                    }else{
                                        Patch_LogFile.Write("\t\tSucessfully uninstalled " + strHotfixName);
                                    }
                                }
                            }//if (RetVal == 1)
                        }//if (System.IO.File.Exists(PatchesInfoXmlPath) == true)
                        else
                        {
                            Patch_LogFile.Write("\t\t" + PatchesInfoXmlPath + " doesn't exists");
                        }
                    }//if (Constants.MODULA_VERSION == Constants.VERSION_HOTFIX)
                    
                    else
                    {
                        Patch_LogFile.Write("\t\tNo need to uninstall previous patches and hotfix");
                    }

                }//if (RetVal == 1)

            }//try
            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "UninstallPrevPatchesAndHotfix()");
            }
            return RetVal;
        }
        #endregion UninstallPrevPatchesAndHotfix

        #region RemovePatchEntryfromRegistry
        /// <summary>
        /// Removes this product from the PatchesInstalled multi-string value under the
        /// REGKEY_MAXPRO key in HKLM. CreateSubKey creates the key if it is missing. It runs before
        /// the try, so an exception from opening the key goes straight to the caller. Any error
        /// while reading or writing the value is swallowed by the inner catch, and 1 is returned.
        /// </summary>
        public int RemovePatchEntryfromRegistry()
        {
            int RetVal = 1;
            RegistryKey key = Registry.LocalMachine.CreateSubKey(Constants.REGKEY_MAXPRO);
            string[] allNames;
            string[] copyAllNames;
            int count;
            int index = 0;
            bool found = false;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tPatch_UnInstall -> RemovePatchEntryfromRegistry()");

                if (RetVal == 1)
                {
                    if (key != null)
                    {
                        try
                        {
                            // If the value is absent the cast yields null, and the Length check
                            // throws into the empty catch, which leaves RetVal at 1.
                            allNames = (string[])key.GetValue("PatchesInstalled");
                            if (allNames.Length >= 1)
                            {
                                // A linear scan that only sets the found flag. Nothing is written
                                // when the product name is not in the list.
                                for (count = 0; count < allNames.Length; count++)
                                {
                                    if (allNames[count] == Patch_INI_ProdInfo.strINIProductName)
                                        found = true;
                                }//To check whether the Patch name present

                                if (found == true)
                                {
                                    
                                    // With a single entry, the value is rewritten as one empty
                                    // string instead of an empty array, so the multi-string value
                                    // keeps one element.
                                    if (allNames.Length == 1)
                                    {
                                        copyAllNames = new string[1];
                                        copyAllNames[0] = "";
                                    }
                                    else
                                    {
                                        copyAllNames = new string[allNames.Length - 1];
                                        for (count = 0; count < allNames.Length - 1; count++)//Copying patch installed latest to latest
                                        {
                                            copyAllNames[index] = allNames[count];
                                            index++;
                                        }
                                    }
                                    // The shorter list is written back as REG_MULTI_SZ, replacing
                                    // the whole value.
                                    key.SetValue("PatchesInstalled", copyAllNames, RegistryValueKind.MultiString);
                                }//if(found == true)
                            }//if (allNames.Length >= 1)
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "RemovePatchEntryfromRegistry()");
            }
            finally
            {
                // The key is closed in finally, so the handle is released on every path after it
                // was opened.
                if (key != null)
                    key.Close();
            }

            return RetVal;
        }
        #endregion RemovePatchEntryfromRegistry

        #region Restore_Backup_Of_AboutBox_Xml_Files
        /// <summary>
        /// Copies three backed-up configuration files back into the product's install tree, but
        /// only when the INI flag equals "YES" in any letter case. Each file is copied only when
        /// its install directory is known from the registry and the backup file exists. The first
        /// failing copy throws, and the files after it are skipped.
        /// </summary>
        public int Restore_Backup_Of_AboutBox_Xml_Files()
        {
            int RetVal = 1;

            string instPath = null, bakFilePath = null, instLoc = null;

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\t\t Patch_UnInstall -> Restore_Backup_Of_AboutBox_Xml_Files()");

            try
            {
               
                    if (Patch_INI_ProdInfo.strINIBackupAboutBoxXmlFiles.ToUpper() == "YES")
                    {
                        // The bin subfolder depends on the product type, "VMS" or "NVR". For any
                        // other type instLoc stays null, which concatenates as empty text in the
                        // paths below.
                        if (Patch_INI_ProdInfo.strINIProductType == "VMS")
                            instLoc = "Honeywell\\TrinityFramework\\bin";
                        else if (Patch_INI_ProdInfo.strINIProductType == "NVR")
                            instLoc = "Honeywell\\MaxproNVR\\TrinityFramework\\bin";

                        if (Patch_RegistryEntries.strReg_ServerInstDir != null)
                        {
                            // The backup file sits directly in BACKUP_PATH, joined with no
                            // separator. Only the server directory and the installed file name
                            // change between the three blocks.
                            bakFilePath = Constants.BACKUP_PATH + "trinity.systemservices.exe.config";
                            if (File.Exists(bakFilePath) == true)
                            {
                                instPath = Patch_RegistryEntries.strReg_ServerInstDir + "\\" +
                                        instLoc + "\\" + "trinity.systemservices.exe.config";
                                // Overwrites the installed file. File.Copy throws if the target
                                // folder does not exist, which skips the remaining files and
                                // returns the handler's result.
                                File.Copy(bakFilePath, instPath, true);
                                Patch_LogFile.Write("\t\t Restored the backup of " + "trinity.systemservices.exe.config" + " file.");
                            }
                        }

                        if (Patch_RegistryEntries.strReg_ClientInstDir != null)
                        {
                            bakFilePath = Constants.BACKUP_PATH + "mmshell.exe.config";
                            if (File.Exists(bakFilePath) == true)
                            {
                                instPath = Patch_RegistryEntries.strReg_ClientInstDir + "\\" +
                                   instLoc + "\\" + "mmshell.exe.config";
                                // The client install directory gets mmshell.exe.config back in the
                                // same bin subfolder.
                                File.Copy(bakFilePath, instPath, true);
                                Patch_LogFile.Write("\t\t Restored the backup of " + "mmshell.exe.config" + ".");
                            }
                        }

                        if (Patch_RegistryEntries.strReg_FrameworkInstDir != null)
                        {
                            bakFilePath = Constants.BACKUP_PATH + "trinity.xml";
                            if (File.Exists(bakFilePath) == true)
                            {
                                instPath = Patch_RegistryEntries.strReg_FrameworkInstDir + "\\" +
                                        instLoc + "\\" + "trinity.xml";
                                // trinity.xml is restored under the framework install directory
                                // taken from the registry.
                                File.Copy(bakFilePath, instPath, true);
                                Patch_LogFile.Write("\t\t Restored the backup of " + "trinity.xml" + ".");
                            }
                        }
                    } 
                    else
                    {
                        Patch_LogFile.Write("\t\t No need to restore the backup of About Box Xml files.");
                    }

                
            }
            catch (Exception e)
            {
                RetVal = 0;
                // The handler's result overwrites the 0 set just before it and becomes the return
                // value.
                RetVal = Patch_Misc.Error_Handling(e, "Patch_UnInstall", "Restore_Backup_Of_AboutBox_Xml_Files()");
            }
            return RetVal;
        }
        #endregion Restore_Backup_Of_AboutBox_Xml_Files
    }
}
