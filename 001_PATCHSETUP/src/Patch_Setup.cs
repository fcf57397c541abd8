/*
 * Drives a patch install or uninstall chosen by the first command-line argument. Main reads the
 * INI product info, creates the Patch_Template window, initialises Constants, and reads and logs
 * the registry, with each step running only while the previous ones returned 1. For /i and /u it
 * runs the pre-checks and shows the window, while any other argument goes straight to Run_Job,
 * which picks Install or UnInstall. Both jobs are chains of steps gated the same way and share
 * strSetup_InstTypeArg, objTemplate and blnServicesStopped. On failure both start stopped services
 * again, and Install also rolls back copied files once copying has begun.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Patch_Setup
{
    // The program: reads the patch, opens the progress window and runs the job named by the argument
    // (/i install, /is silent install, /u uninstall, /us silent uninstall)
    public class Patch_Setup
    {
        public static string MSG_CAPTION = "Patch Setup";
        /// <summary>
        /// Read by Patch_LogFile to choose the install or uninstall log, and by
        /// Patch_Misc.Error_Handling to suppress message boxes in the silent modes; it stays /i
        /// when no argument is given.
        /// </summary>
        public static string strSetup_InstTypeArg = Constants.INSTALL_ARG;
        /// <summary>
        /// Created in Main only after the INI product info reads successfully; ProgressBar and both
        /// jobs write to its controls, so neither job can run before it exists.
        /// </summary>
        public static Patch_Template objTemplate;
        // Set once Stop_Services runs: a job that fails after it starts the services again
        static bool blnServicesStopped = false;

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the window and the message boxes.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int result = Constants.STATE_SUCCESS;

            if (args.Length > 0)
                strSetup_InstTypeArg = args[0];

            result = Patch_INI_ProdInfo.Get_INI_ProdInfo();
            if (result == 1)
            {
                // Messages raised while the INI is still being read use the default caption; from
                // here on the INI caption is used.
                MSG_CAPTION = Patch_INI_ProdInfo.strINIGUICaption;
                objTemplate = new Patch_Template();
                result = Constants.Init_StaticVariables_DependsOn_INI_And_RegValues();
            }
            if (result == 1)
                result = Patch_INI_ProdInfo.Log_INI_ProdInfo();
            if (result == 1)
                result = Patch_RegistryEntries.Read();
            if (result == 1)
                result = Patch_RegistryEntries.Log_Registry_Entries();

            if (result == 1)
            {
                // The checks run before the window opens; if either fails, the window is never
                // shown and nothing further happens.
                if (strSetup_InstTypeArg == Constants.INSTALL_ARG)
                {
                    if (result == 1)
                        result = Patch_Install.CheckWhetherHigherVerPatchIsInstalling();
                    if (result == 1)
                        result = Patch_Install.CheckWhetherReqPatchesInstalled();
                    if (result == 1)
                    {
                        objTemplate.lblMessage.Text = Constants.MSG_WELCOME_INSTALL1 + Patch_INI_ProdInfo.strINIProductName + Constants.MSG_WELCOME_INSTALL2;
                        Application.Run(objTemplate);
                    }
                }
                else if (strSetup_InstTypeArg == Constants.UNINSTALL_ARG)
                {
                    // Only the check for the latest patch runs here; UnInstall repeats it itself
                    // for /us, which bypasses this branch.
                    if (result == 1)
                        result = new Patch_Uninstall().CheckWhetherlatestPatchisUninstalling();
                    if (result == 1)
                    {
                        objTemplate.lblMessage.Text = Constants.MSG_WELCOME_UNINSTALL1 + Patch_INI_ProdInfo.strINIProductName + Constants.MSG_WELCOME_UNINSTALL2;
                        Application.Run(objTemplate);
                    }
                }
                else
                {
                    // /is, /us and unknown arguments run without showing the window; the form
                    // still exists, so progress and messages land on its controls unseen.
                    Run_Job();
                }
            }
        }

        // Runs the job of strSetup_InstTypeArg: 1 on success, 0 on failure
        public static int Run_Job()
        {
            // Starting from failure makes an argument that names no job return 0 without doing
            // anything.
            int result = Constants.STATE_FAILURE;

            if (strSetup_InstTypeArg == Constants.INSTALL_ARG || strSetup_InstTypeArg == Constants.INST_SILENT_ARG)
                result = Install();
            else if (strSetup_InstTypeArg == Constants.UNINSTALL_ARG || strSetup_InstTypeArg == Constants.UNINST_SILENT_ARG)
                result = UnInstall();

            return result;
        }

        // The install job: the steps of Patch_Install, Patch_Services, BatFiles_Execution and Restart in their order
        public static int Install()
        {
            int result = Constants.STATE_SUCCESS;
            // Decides between rolling back and a plain abort: false means no patch file has been
            // written yet.
            bool blnFilesTouched = false;
            Patch_Install objInstall = new Patch_Install();
            Patch_File_Handling objFileHandling = new Patch_File_Handling();

            objTemplate.lblMessage.Text = Constants.MSG_PROGRESS_INSTALL1 + Patch_INI_ProdInfo.strINIProductName + Constants.MSG_PROGRESS_INSTALL2;
            ProgressBar.Initialize_ProgressBar(100);

            // The silent install repeats the checks that Main runs for /i before showing the
            // window, since /is skips them there.
            if (strSetup_InstTypeArg == Constants.INST_SILENT_ARG)
            {
                if (result == 1)
                    result = Patch_Install.CheckWhetherHigherVerPatchIsInstalling();
                if (result == 1)
                    result = Patch_Install.CheckWhetherReqPatchesInstalled();
            }
            if (result == 1)
                result = Restart.CreateRestart_InstallRegistry();
            // Services and processes are stopped before previous patches are removed and files are
            // replaced.
            if (result == 1)
                result = Stop_Services_And_Processes();
            if (result == 1)
                result = Patch_Uninstall.UninstallPrevPatchesAndHotfix();
            if (result == 1)
                result = objFileHandling.Get_INI_ProductInfo();
            if (result == 1)
                result = objInstall.Create_Old_New_FNC_FileLists();
            if (result == 1)
            {
                // Set before Copy_Files because a copy can fail half way after some files were
                // already overwritten, and those must still be rolled back.
                blnFilesTouched = true;
                result = Copy_Files();
            }
            if (result == 1)
                result = Backup_AboutBox_Xml_Files();
            if (result == 1)
                result = objInstall.Handling_Files_Registration("install");
            if (result == 1)
                result = BatFiles_Execution.Install_Bat_Execute();
            if (result == 1)
                result = BatFiles_Execution.Backup_Bat_Files();
            if (result == 1)
                result = Backup_Setup_Files();
            if (result == 1)
                result = objInstall.Add_Remove_RegistryEntry();
            if (result == 1)
                result = objInstall.UpdatePatchEntryinXml();
            if (result == 1)
                result = objInstall.UpdatePatchEntryinRegistry();
            // These restart values are written only after every earlier step succeeded, so a
            // failed install never records itself as installed.
            if (result == 1)
                result = Restart.SetRegistryValue(Constants.REGKEY_RESTART_INST, Constants.REGKEY_INSTALLED, Constants.PATCH_INSTALLED);
            // The counters are the same Patch_Install fields that Copy_Files passed to
            // XML_Old_Close and XML_New_Close.
            if (result == 1)
                result = Restart.SetRegistryValue(Constants.REGKEY_RESTART_INST, Constants.REGKEY_OLDFILECOUNT, Patch_Install.intOldFileCount);
            if (result == 1)
                result = Restart.SetRegistryValue(Constants.REGKEY_RESTART_INST, Constants.REGKEY_NEWFILECOUNT, Patch_Install.intNewFileCount);
            // A failure here still counts as a failed install and triggers the rollback, because
            // blnFilesTouched is already true.
            if (result == 1)
                result = Patch_Services.Start_Services();

            if (result == 1)
            {
                objTemplate.lblMessage.Text = Patch_INI_ProdInfo.strINIProductName + Constants.MSG_FINISH_INSTALL;
            }
            else if (blnFilesTouched)
            {
                // Rollback: Restore_Files and Delete_Files undo the copy while the argument is /i or /is
                Patch_Uninstall objUninstall = new Patch_Uninstall();
                objTemplate.lblMessage.Text = Constants.MSG_PROGRESS_ROLLBACK1 + Patch_INI_ProdInfo.strINIProductName + Constants.MSG_PROGRESS_ROLLBACK2;
                // The finished-rollback message replaces the rollback-in-progress text only when
                // both steps return 1; otherwise that text stays as the final message.
                if (objUninstall.Restore_Files() == 1 && objUninstall.Delete_Files() == 1)
                    objTemplate.lblMessage.Text = Patch_INI_ProdInfo.strINIProductName + Constants.MSG_ABORT_INSTALL + Constants.MSG_FINISH_ROLLBACK;
            }
            else
            {
                objTemplate.lblMessage.Text = Patch_INI_ProdInfo.strINIProductName + Constants.MSG_ABORT_INSTALL;
            }
            // Services are started again only if Stop_Services_And_Processes got as far as
            // stopping them, and the job still returns the earlier failure; when Start_Services
            // itself failed, it runs a second time.
            if (result != 1 && blnServicesStopped)
                Patch_Services.Start_Services();
            // A blank line and then the final window message close the log, so the log ends with
            // the same outcome the user sees.
            Patch_LogFile.Write("");
            Patch_LogFile.Write(objTemplate.lblMessage.Text);
            return result;
        }

        // The uninstall job, run from the copy of the setup in BACKUP_PATH: the steps of Patch_Uninstall in their order
        public static int UnInstall()
        {
            int result = Constants.STATE_SUCCESS;
            Patch_Uninstall objUninstall = new Patch_Uninstall();

            objTemplate.lblMessage.Text = Constants.MSG_PROGRESS_UNINSTALL1 + Patch_INI_ProdInfo.strINIProductName + Constants.MSG_PROGRESS_UNINSTALL2;
            ProgressBar.Initialize_ProgressBar(100);

            // Only the silent uninstall checks here; for /u, Main already ran this check before
            // opening the window.
            if (strSetup_InstTypeArg == Constants.UNINST_SILENT_ARG)
                result = objUninstall.CheckWhetherlatestPatchisUninstalling();
            if (result == 1)
                result = Restart.CreateRestart_UnInstallRegistry();
            if (result == 1)
                result = Stop_Services_And_Processes();
            if (result == 1)
                result = BatFiles_Execution.UnInstall_Bat_Execute();
            // Order matters: old files are restored from the backup first, registration runs with
            // "uninstall", and only then are the patch's new files deleted.
            if (result == 1)
                result = objUninstall.Restore_Files();
            if (result == 1)
                result = new Patch_Install().Handling_Files_Registration("uninstall");
            if (result == 1)
                result = objUninstall.Delete_Files();
            if (result == 1)
                result = objUninstall.Restore_Backup_Of_AboutBox_Xml_Files();
            if (result == 1)
                result = objUninstall.RemovePatchEntryinXml();
            if (result == 1)
                result = objUninstall.RemovePatchEntryfromRegistry();
            if (result == 1)
                result = objUninstall.Remove_BackupFiles();
            if (result == 1)
                result = Patch_Uninstall.Remove_Left_Over_Files();
            // Unlike Install there is no file rollback: a failed step leaves the files as far as
            // the chain got, and only the services are restarted below.
            if (result == 1)
                result = Patch_Services.Start_Services();
            if (result == 1)
                result = Restart.SetRegistryValue(Constants.REGKEY_RESTART_UNINST, Constants.REGKEY_UNINSTALLED, Constants.PATCH_UNINSTALLED);

            if (result == 1)
                objTemplate.lblMessage.Text = Patch_INI_ProdInfo.strINIProductName + Constants.MSG_FINISH_UNINSTALL;
            else
                objTemplate.lblMessage.Text = Patch_INI_ProdInfo.strINIProductName + Constants.MSG_ABORT_UNINSTALL;
            if (result != 1 && blnServicesStopped)
                Patch_Services.Start_Services();
            Patch_LogFile.Write("");
            Patch_LogFile.Write(objTemplate.lblMessage.Text);
            return result;
        }

        // Services and processes named in Actions.xml are stopped; Services_List only lists what can be stopped
        static int Stop_Services_And_Processes()
        {
            // All three lists are read before anything is stopped, so a read failure leaves every
            // service and process running and blnServicesStopped false.
            int result = Patch_ServiceInfo.Get_StopServicesInfo();
            if (result == 1)
                result = Patch_ServiceInfo.Get_StartServicesInfo();
            if (result == 1)
                result = Patch_ServiceInfo.Get_StopProcessesInfo();
            if (result == 1)
            {
                Patch_Services.Services_List();
                result = Patch_Services.Stop_Processes();
            }
            if (result == 1)
            {
                // Set before Stop_Services so that a stop that fails part way still makes the
                // job's failure path start the services again.
                blnServicesStopped = true;
                result = Patch_Services.Stop_Services();
            }
            return result;
        }

        // Backs up the files of the OldFiles list and copies the patch files over them, copies the files of the
        // NewFiles list, and writes XML_Old.xml and XML_New.xml that Patch_Uninstall reads back
        static int Copy_Files()
        {
            int result = Constants.STATE_SUCCESS;
            XML objXML = new XML();

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\tPatch_Setup -> Copy_Files()");
            try
            {
                // Total bytes of every file under the patch contents folder, integer-divided by 1
                // 048 576: 5 500 000 bytes gives 5, and anything under 1 MB gives 0.
                Patch_Misc.lngCDSize = new DirectoryInfo(Constants.PATH_UPTO_EXE + Constants.DIR_PC).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) / (1024 * 1024);

                // The old list is written and closed with its count before the new list's writer
                // is created; a failure stops the chain and skips the close calls that follow.
                if (result == 1)
                    result = objXML.XML_Old_Create();
                if (result == 1)
                    result = Copy_List(Constants.PATCH_OLDFILE_TXT, objXML.m_objXmlOldWriter, true);
                if (result == 1)
                    result = objXML.XML_Old_Close(Patch_Install.intOldFileCount);
                if (result == 1)
                    result = objXML.XML_New_Create();
                if (result == 1)
                    result = Copy_List(Constants.PATCH_NEWFILE_TXT, objXML.m_objXmlNewWriter, false);
                if (result == 1)
                    result = objXML.XML_New_Close(Patch_Install.intNewFileCount);
            }
            catch (Exception ex)
            {
                result = Patch_Misc.Error_Handling(ex, "Patch_Setup", "Copy_Files()");
            }
            return result;
        }

        /// <summary>
        /// Copies each file named in a list file to its install location and records it through the
        /// XML writer; with blnBackup, it first saves the file being overwritten. Returns 1, or
        /// closes the writer and rethrows so that Copy_Files reports the error.
        /// </summary>
        static int Copy_List(string strListFile, XmlTextWriter objWriter, bool blnBackup)
        {
            int intFile = 0;
            string strDestination = null;

            try
            {
                // List lines are relative paths that begin with a product placeholder such as
                // [SERVER]; the list files are read from PATCH_LOG_PATH.
                foreach (string strLine in File.ReadAllLines(Constants.PATCH_LOG_PATH + "\\" + strListFile))
                {
                    // A product that is not installed yields an empty destination, and the
                    // File.Copy calls below throw on an empty path, which ends the list through
                    // the catch.
                    Patch_Misc.Replace_Dir_PlaceHolders(strLine, ref strDestination);

                    if (blnBackup)
                    {
                        // The backup keeps the raw line, placeholder included, under BACKUP_PATH,
                        // so the restore can map it to the install folder again.
                        FileInfo objBackup = new FileInfo(Constants.BACKUP_PATH + strLine);
                        objBackup.Directory.Create();
                        File.Copy(strDestination, objBackup.FullName, true);
                        Patch_LogFile.Write("\t\tBacked up - " + strDestination);
                    }

                    if (strLine.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(strDestination);
                    }
                    else
                    {
                        new FileInfo(strDestination).Directory.Create();
                        File.Copy(Constants.PATH_UPTO_EXE + Constants.DIR_PC + "\\" + strLine, strDestination, true);
                    }
                    Patch_LogFile.Write("\t\tCopied - " + strDestination);
                    // Step 0 leaves the bar where it is; only the labels change, and DoEvents
                    // keeps the window repainting during long copies.
                    ProgressBar.Increament_ProgressBar(0, "Copying Files", Path.GetFileName(strDestination));

                    intFile++;
                    // Elements are numbered File1, File2 and so on; after the increment, intFile
                    // equals the entries written so far, which the catch writes as the count.
                    objWriter.WriteStartElement("File" + intFile);
                    objWriter.WriteAttributeString(Constants.XMLNODE_FILE, strLine);
                    // The time is read after the copy, so it is the installed file's last-write
                    // time, formatted with the current culture.
                    objWriter.WriteAttributeString(Constants.XMLNODE_FILE_MODIFIED_ON, File.GetLastWriteTime(strDestination).ToString());
                    objWriter.WriteEndElement();
                }
            }
            catch
            {
                // A list cut short by a failed copy ends with the files copied so far, so that the rollback reads it
                objWriter.WriteElementString(blnBackup ? Constants.XMLNODE_OLD_FILECOUNT : Constants.XMLNODE_NEW_FILECOUNT, intFile.ToString());
                // Closing here flushes the partial list, and the bare throw keeps the original
                // stack for the catch in Copy_Files, which logs it and returns failure.
                objWriter.Close();
                throw;
            }
            return Constants.STATE_SUCCESS;
        }

        // Backs up the about-box files that Patch_Uninstall.Restore_Backup_Of_AboutBox_Xml_Files restores
        static int Backup_AboutBox_Xml_Files()
        {
            int result = Constants.STATE_SUCCESS;
            // Only the exact, case-sensitive "NVR" selects DIR_NVR; every other product type uses
            // DIR_VMS.
            string strInstLoc = Patch_INI_ProdInfo.strINIProductType == "NVR" ? Constants.DIR_NVR : Constants.DIR_VMS;
            // Each row pairs a registry install folder with a file name; backups are stored by
            // bare file name, so the names must stay distinct.
            string[,] strFiles = {
                { Patch_RegistryEntries.strReg_ServerInstDir, "trinity.systemservices.exe.config" },
                { Patch_RegistryEntries.strReg_ClientInstDir, "mmshell.exe.config" },
                { Patch_RegistryEntries.strReg_FrameworkInstDir, "trinity.xml" } };

            try
            {
                // Any case of YES enables the backup; otherwise nothing is copied and the step
                // still succeeds.
                if (Patch_INI_ProdInfo.strINIBackupAboutBoxXmlFiles.ToUpper() == "YES")
                {
                    for (int i = 0; i < strFiles.GetLength(0); i++)
                    {
                        string strFile = strFiles[i, 0] + "\\" + strInstLoc + "\\" + strFiles[i, 1];
                        // Rows whose install folder was not read, and files that do not exist, are
                        // skipped without failing the step.
                        if (strFiles[i, 0] != null && File.Exists(strFile))
                        {
                            File.Copy(strFile, Constants.BACKUP_PATH + strFiles[i, 1], true);
                            Patch_LogFile.Write("\t\tTook the backup of " + strFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = Patch_Misc.Error_Handling(ex, "Patch_Setup", "Backup_AboutBox_Xml_Files()");
            }
            return result;
        }

        // Copies what the uninstall runs from into BACKUP_PATH: the setup and its .config,
        // the top-level files of Patch_Contents and the Gacutil folder
        static int Backup_Setup_Files()
        {
            int result = Constants.STATE_SUCCESS;

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\tPatch_Setup -> Backup_Setup_Files()");
            try
            {
                Directory.CreateDirectory(Constants.BACKUP_PATH + Constants.DIR_PC);
                File.Copy(Application.ExecutablePath, Constants.BACKUP_PATH + Constants.PATCHSETUP, true);
                if (File.Exists(Application.ExecutablePath + Constants.CONFIG_EXTENSION))
                    File.Copy(Application.ExecutablePath + Constants.CONFIG_EXTENSION, Constants.BACKUP_PATH + Constants.PATCHSETUPCONFIG, true);

                // Top-level files only; subfolders of the patch contents are not copied, apart
                // from the Gacutil folder below.
                foreach (FileInfo objFile in new DirectoryInfo(Constants.PATH_UPTO_EXE + Constants.DIR_PC).GetFiles())
                    objFile.CopyTo(Constants.BACKUP_PATH + Constants.DIR_PC + "\\" + objFile.Name, true);

                DirectoryInfo objGacutil = new DirectoryInfo(Constants.PATH_UPTO_EXE + Constants.DIR_GACUTI);
                // A missing Gacutil folder is not an error; otherwise the result of
                // BatFiles_Execution.CopyAll becomes the step's result.
                if (objGacutil.Exists)
                    result = BatFiles_Execution.CopyAll(objGacutil, new DirectoryInfo(Constants.BACKUP_PATH + Constants.DIR_GACUTI));
            }
            catch (Exception ex)
            {
                result = Patch_Misc.Error_Handling(ex, "Patch_Setup", "Backup_Setup_Files()");
            }
            return result;
        }
    }
}
