/*
 * Runs the batch scripts listed in the actions XML file for install and for uninstall, and copies
 * the uninstall batch folder into the backup path. Each run method loads the XML and reads the
 * Name attribute and four optional attributes of every BatchFile into parallel node lists, which
 * it walks by one shared index. Before each script, keys under HKEY_LOCAL_MACHINE can stop that
 * script from running. Scripts that pass go through Patch_Misc.Shell_Execute while the progress
 * bar is advanced. Each method starts from 1 and returns 0, the last Shell_Execute result, or
 * Patch_Misc.Error_Handling's value for a caught exception.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace Patch_Setup
{
	/// <summary>
	/// Holds only static methods and keeps no state between calls.
	/// </summary>
	class BatFiles_Execution
	{
		/// <summary>
		/// Copies Execute_Bat\Bat_UnInstall beside the executable, with all its subfolders, to the
		/// same relative place under BACKUP_PATH. When the source folder is absent, nothing is
		/// copied and 1 is returned. Exceptions that CopyAll does not catch itself arrive here.
		/// </summary>
		public static int Backup_Bat_Files()
		{
			int intRet = 1;
			DirectoryInfo directoryInfo = new DirectoryInfo(Constants.PATH_UPTO_EXE + "Execute_Bat\\Bat_UnInstall");
			DirectoryInfo directoryInfoBackup = new DirectoryInfo(Constants.BACKUP_PATH + "Execute_Bat\\Bat_UnInstall");
			Patch_LogFile.Write("");
			Patch_LogFile.Write("\tBatFiles_Execution -> Backup_Bat_Files()");
			try
			{
				if (directoryInfo.Exists)
				{
						intRet = CopyAll(directoryInfo, directoryInfoBackup);
				}
			}
			catch (Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "BatFiles_Execution", "Int32 Backup_Bat_Files()");
			}
			return intRet;
		}
		/// <summary>
		/// Mirrors source into target recursively, creating target and each subfolder on the way. A
		/// 0 from any nested call makes the whole result 0, but the remaining sibling folders are
		/// still copied. Only IOException is caught here, so other exceptions, such as access being
		/// denied, reach the caller.
		/// </summary>
		public static int CopyAll(DirectoryInfo source, DirectoryInfo target)
		{
			int intRet = 1;
			try
			{
				if (!Directory.Exists(target.FullName))
				{
					Directory.CreateDirectory(target.FullName);
				}
				// Copy each file into the new directory.
				foreach (FileInfo fi in source.GetFiles())
				{
					// The true argument overwrites a file of the same name already in the backup,
					// so a repeated backup keeps only the latest copy.
					fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
				}

				// Copy each subdirectory using recursion.
				foreach (DirectoryInfo subdir in source.GetDirectories())
				{
					// CreateSubdirectory returns the existing folder when it is already there, so
					// a second backup over the first does not fail at this step.
					DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(subdir.Name);
					if (CopyAll(subdir, nextTargetSubDir) == 0) intRet = 0;

				}
			}
			catch (IOException Ex)
			{
				intRet = 0;
				// The 0 set just above is replaced by Error_Handling's result, and that value is
				// what the caller receives.
				intRet = Patch_Misc.Error_Handling(Ex, "BatFiles_Execution", "Int32 CopyAll()");
			}
			return intRet;
		}

		/// <summary>
		/// Runs each install batch from Execute_Bat\Bat_Install in the order the BatchFile elements
		/// appear under BatchInstallScripts. A missing actions file or an empty list leaves the
		/// result at 1 without running anything.
		/// </summary>
		public static int Install_Bat_Execute()
		{
			int intRet = 1;
			int intProgressCnt = 0;
			int intLoopCnt = 0;
			int intRegLoopCnt = 0;
			bool boolExecute = true;
			FileInfo fileInfoXmlFile = null;
			XmlDocument xmlDoc = new XmlDocument();
			XmlNodeList xmlNodeList = null;
			XmlNodeList xmlNodeListRegKey = null;
			XmlNodeList xmlNodeListRegValue = null;
			XmlNodeList xmlNodeListRegValueToComp = null;
			XmlNodeList xmlNodeListParameters = null;
			Patch_Misc patchMisc = new Patch_Misc();

			Patch_LogFile.Write("");
			Patch_LogFile.Write("\tBatFiles_Execution -> Install_Bat_Execute()");
			try
			{
				Patch_LogFile.Write("\t\tOpening Actions.xml File - " + Constants.ACTIONS_FILE_PATH);
				fileInfoXmlFile = new FileInfo(Constants.ACTIONS_FILE_PATH);
				if (fileInfoXmlFile.Exists)
				{
					xmlDoc.Load(fileInfoXmlFile.FullName);
					// Only BatchFile elements that carry a Name attribute appear in this list,
					// while the other lists hold one node per BatchFile, so the shared index lines
					// up only while every BatchFile has a Name.
					xmlNodeList = xmlDoc.SelectNodes("/MMPatchInstallation/BatchInstallScripts/BatchFile/@Name");
					// one node per BatchFile: its attribute, or the BatchFile itself (Value null) where the attribute is left out
					xmlNodeListRegKey = xmlDoc.SelectNodes("/MMPatchInstallation/BatchInstallScripts/BatchFile/@RegistryKeyToCheck | /MMPatchInstallation/BatchInstallScripts/BatchFile[not(@RegistryKeyToCheck)]");
					xmlNodeListRegValue = xmlDoc.SelectNodes("/MMPatchInstallation/BatchInstallScripts/BatchFile/@RegistryValueToCheck | /MMPatchInstallation/BatchInstallScripts/BatchFile[not(@RegistryValueToCheck)]");
					xmlNodeListRegValueToComp = xmlDoc.SelectNodes("/MMPatchInstallation/BatchInstallScripts/BatchFile/@RegistryValueToCompare | /MMPatchInstallation/BatchInstallScripts/BatchFile[not(@RegistryValueToCompare)]");
					xmlNodeListParameters = xmlDoc.SelectNodes("/MMPatchInstallation/BatchInstallScripts/BatchFile/@Parameters | /MMPatchInstallation/BatchInstallScripts/BatchFile[not(@Parameters)]");
					string[] strSplit;
					if (xmlNodeList != null && xmlNodeList.Count > 0)
					{
						// ProgressBar_Tab sets intProgressCnt through the ref argument, based on
						// the number of scripts, and that value is used as the step in the modulo
						// test below.
						ProgressBar.ProgressBar_Tab(ref intProgressCnt, xmlNodeList.Count);
						ProgressBar.Initialize_ProgressBar(xmlNodeList.Count);
						for (intLoopCnt = 0; intLoopCnt < xmlNodeList.Count; intLoopCnt++)
						{
							boolExecute = true;
							// intRet is checked before each script, so a 0 left by the previous
							// Shell_Execute call or by a missing file ends the loop, and that 0
							// becomes the return value.
							if (intRet == 0) break;

							// Without RegistryKeyToCheck, the list holds the element itself, whose
							// Value is null, so no registry test is made.
							if (!string.IsNullOrEmpty(xmlNodeListRegKey[intLoopCnt].Value))
							{
								// Several keys may be given separated by ';'. For "K1;K2", both
								// keys are opened under HKEY_LOCAL_MACHINE, and if K2 is missing
								// the script is skipped even though K1 exists.
								strSplit = xmlNodeListRegKey[intLoopCnt].Value.Split(';');
								for (intRegLoopCnt = 0; intRegLoopCnt < strSplit.Length; intRegLoopCnt++)
								{
									Microsoft.Win32.RegistryKey key;

									key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strSplit[intRegLoopCnt]);
									if (key == null)
									{
										boolExecute = false;
									}
									else
									{
										// The value test runs only when both RegistryValueToCheck
										// and RegistryValueToCompare are present, and it is
										// repeated against each key in the list.
										if (!string.IsNullOrEmpty(xmlNodeListRegValue[intLoopCnt].Value)
											&& !string.IsNullOrEmpty(xmlNodeListRegValueToComp[intLoopCnt].Value))
										{
											// GetValue returns null for an absent value, which
											// Convert.ToString turns into an empty string, so an
											// absent value never matches the non-empty compare
											// text. A match skips the script: compare text "1"
											// against a stored 1 gives "1" == "1", so the script
											// is not run.
											if (xmlNodeListRegValueToComp[intLoopCnt].Value == Convert.ToString(key.GetValue(xmlNodeListRegValue[intLoopCnt].Value)))
											{
												boolExecute = false;
											}

										}
										key.Close();
									}
								}
							}
							// The file name is taken unchanged from the Name attribute and
							// resolved under Execute_Bat\Bat_Install beside the executable.
							FileInfo fileInfoBatFile = new FileInfo(Constants.PATH_UPTO_EXE + "Execute_Bat\\Bat_Install\\" + xmlNodeList[intLoopCnt].Value);
							if (boolExecute)
							{
								if (fileInfoBatFile.Exists)
								{
									// With intProgressCnt at 3, the scripts at indexes 0, 3 and 6
									// pass 3 to the progress bar and the others pass 0.
									if (intLoopCnt % intProgressCnt == 0)
										ProgressBar.Increament_ProgressBar(intProgressCnt, fileInfoBatFile.Name, "Executing Batch file");
									else
										ProgressBar.Increament_ProgressBar(0, fileInfoBatFile.Name, "Executing Batch file");

									// Parameters is null when the attribute is absent. The return
									// value replaces intRet, so a 0 here stops the loop at the
									// next iteration.
									intRet = patchMisc.Shell_Execute(fileInfoBatFile.FullName, xmlNodeListParameters[intLoopCnt].Value, "");
									Patch_LogFile.Write("\t\t Executed Batch file - " + fileInfoBatFile.Name);
									// Lets the window process pending messages, such as repainting
									// the progress bar, between scripts.
									Application.DoEvents();
								}
								else
								{
									Patch_LogFile.Write("\t\t" + fileInfoBatFile.ToString() + " not exists");
									// A missing install script is shown to the user and counted as
									// a failure, which ends the run of the remaining install
									// scripts.
									MessageBox.Show(fileInfoBatFile.ToString() + " not exists",
										Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
									intRet = 0;
								}
							}
							else
							{
								Patch_LogFile.Write("\t\t Not executed the Batch file - " + fileInfoBatFile.Name + " as the condition doesn't met.");
							}
						}
					}
					else
					{
						Patch_LogFile.Write("\t\t" + Constants.ACTIONS_FILE_PATH + " doesn't contain install batch scripts");
					}
				}
			}
			catch (Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "BatFiles_Execution", "Int32 Install_Bat_Execute()");
			}
			return intRet;
		}

		/// <summary>
		/// Follows the same flow as Install_Bat_Execute, but over BatchUnInstallScripts and the
		/// Execute_Bat\Bat_UnInstall folder. Only a 0 from Shell_Execute stops the loop here.
		/// </summary>
		public static int UnInstall_Bat_Execute()
		{
			int intRet = 1;
			int intProgressCnt = 0;
			int intLoopCnt = 0;
			int intRegLoopCnt = 0;
			bool boolExecute = true;
			FileInfo fileInfoXmlFile = null;
			XmlDocument xmlDoc = new XmlDocument();
			XmlNodeList xmlNodeList = null;
			XmlNodeList xmlNodeListRegKey = null;
			XmlNodeList xmlNodeListRegValue = null;
			XmlNodeList xmlNodeListRegValueToComp = null;
			XmlNodeList xmlNodeListParameters = null;
			Patch_Misc patchMisc = new Patch_Misc();

			Patch_LogFile.Write("");
			Patch_LogFile.Write("\tBatFiles_Execution -> UnInstall_Bat_Execute()");
			try
			{
				Patch_LogFile.Write("\t\tOpening Actions.xml File - " + Constants.ACTIONS_FILE_PATH);
				fileInfoXmlFile = new FileInfo(Constants.ACTIONS_FILE_PATH);
				if (fileInfoXmlFile.Exists)
				{
					xmlDoc.Load(fileInfoXmlFile.FullName);
					// The shared index lines up with the other lists only while every BatchFile
					// under BatchUnInstallScripts has a Name attribute.
					xmlNodeList = xmlDoc.SelectNodes("/MMPatchInstallation/BatchUnInstallScripts/BatchFile/@Name");
					// one node per BatchFile: its attribute, or the BatchFile itself (Value null) where the attribute is left out
					xmlNodeListRegKey = xmlDoc.SelectNodes("/MMPatchInstallation/BatchUnInstallScripts/BatchFile/@RegistryKeyToCheck | /MMPatchInstallation/BatchUnInstallScripts/BatchFile[not(@RegistryKeyToCheck)]");
					xmlNodeListRegValue = xmlDoc.SelectNodes("/MMPatchInstallation/BatchUnInstallScripts/BatchFile/@RegistryValueToCheck | /MMPatchInstallation/BatchUnInstallScripts/BatchFile[not(@RegistryValueToCheck)]");
					xmlNodeListRegValueToComp = xmlDoc.SelectNodes("/MMPatchInstallation/BatchUnInstallScripts/BatchFile/@RegistryValueToCompare | /MMPatchInstallation/BatchUnInstallScripts/BatchFile[not(@RegistryValueToCompare)]");
					xmlNodeListParameters = xmlDoc.SelectNodes("/MMPatchInstallation/BatchUnInstallScripts/BatchFile/@Parameters | /MMPatchInstallation/BatchUnInstallScripts/BatchFile[not(@Parameters)]");
					string[] strSplit;
					if (xmlNodeList != null && xmlNodeList.Count > 0)
					{
                        ProgressBar.ProgressBar_Tab(ref intProgressCnt, xmlNodeList.Count);
						ProgressBar.Initialize_ProgressBar(xmlNodeList.Count);
						for (intLoopCnt = 0; intLoopCnt < xmlNodeList.Count; intLoopCnt++)
						{
							boolExecute = true;
							if (intRet == 0) break;
							if (!string.IsNullOrEmpty(xmlNodeListRegKey[intLoopCnt].Value))
							{
								strSplit = xmlNodeListRegKey[intLoopCnt].Value.Split(';');
								for (intRegLoopCnt = 0; intRegLoopCnt < strSplit.Length; intRegLoopCnt++)
								{
									Microsoft.Win32.RegistryKey key;
										
									key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strSplit[intRegLoopCnt]);
									if (key == null)
									{
										boolExecute = false;
									}
									else
									{
										if(!string.IsNullOrEmpty(xmlNodeListRegValue[intLoopCnt].Value) 
											&& !string.IsNullOrEmpty(xmlNodeListRegValueToComp[intLoopCnt].Value))
										{
											// A match with the stored registry value skips the
											// script, and an absent value, which reads as an empty
											// string, never matches.
											if (xmlNodeListRegValueToComp[intLoopCnt].Value == Convert.ToString(key.GetValue(xmlNodeListRegValue[intLoopCnt].Value)))
											{
												boolExecute = false;
											}

										}
										key.Close();
									}
								}
							}
							FileInfo fileInfoBatFile = new FileInfo(Constants.PATH_UPTO_EXE + "Execute_Bat\\Bat_UnInstall\\" + xmlNodeList[intLoopCnt].Value);
							if (boolExecute)
							{
                                if(fileInfoBatFile.Exists)
                                {
									if (intLoopCnt % intProgressCnt == 0)
										ProgressBar.Increament_ProgressBar(intProgressCnt, fileInfoBatFile.Name, "Executing Batch file");
									else
										ProgressBar.Increament_ProgressBar(0, fileInfoBatFile.Name, "Executing Batch file");

									intRet = patchMisc.Shell_Execute(fileInfoBatFile.FullName, xmlNodeListParameters[intLoopCnt].Value, "");										
									Patch_LogFile.Write("\t\t Executed Batch file - " + fileInfoBatFile.Name);
									Application.DoEvents();
								}
                                else
                                {
									// A missing uninstall script is only logged and leaves intRet
									// unchanged, so the later scripts still run.
									Patch_LogFile.Write("\t\t" + fileInfoBatFile.ToString() + " not exists");
								}
							}
							else
							{
								Patch_LogFile.Write("\t\t Not executed the Batch file - " + fileInfoBatFile.Name + " as the condition doesn't met.");
							}
						}
					}
					else
					{
						Patch_LogFile.Write("\t\t" + Constants.ACTIONS_FILE_PATH + " doesn't contain uninstall batch scripts");
					}
				}
			}
			catch (Exception Ex)
			{
				intRet = Patch_Misc.Error_Handling(Ex, "BatFiles_Execution", "Int32 UnInstall_Bat_Execute()");
			}
			return intRet;
		}
	}
}
