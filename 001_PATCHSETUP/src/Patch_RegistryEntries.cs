/*
 * Works out where the base product is installed, which version it is and which parts are present,
 * and stores the results in public static fields that other code reads after Read returns. Read
 * takes one of three paths: an absolute install path from Patch_INI_ProdInfo, registry lookups
 * under subkeys of Constants.REGKEY_MAXPRO in HKLM for non-IDM products, or build and path values
 * from that root key for IDM. Problems are reported with a message box and a STATE_FAILURE result,
 * and exceptions become a return code through Patch_Misc.Error_Handling. Log_Registry_Entries only
 * writes the fields to the log, so it is useful only after Read.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;

namespace Patch_Setup
{
	public class Patch_RegistryEntries
	{
		/// <summary>
		/// Keeps "NONE" unless Read reaches its product-key step, which sets "ALL", "Server",
		/// "Shell" or "Client".
		/// </summary>
		public static string strReg_ProdKey = "NONE";
		public static string strReg_InstDrive, strReg_ProdVersion, strDestinationPath;
		public static string strReg_ServerInstDir, strReg_ClientInstDir, strReg_FrameworkInstDir, strReg_PlayerInstDir;
		public static string strReg_DBServer, strReg_CameraServer, strReg_MarketReleaseNumber, strReg_ClientBuild, strReg_ServerBuild;
		
		/// <summary>
		/// Returns STATE_SUCCESS, STATE_FAILURE, or Error_Handling's code for an exception; fields
		/// filled before a failure keep their values.
		/// </summary>
		public static int Read()
		{
			int iRetVal = Constants.STATE_SUCCESS;

			try
			{
				string sInstallHistory = null, sInstallPath = null;
				int i;

				// Absolute Install Patch 
				if (!Patch_INI_ProdInfo.strINIAbsoluteInstallPath.ToUpper().Equals("NONE"))
				{
					strDestinationPath = Patch_INI_ProdInfo.strINIAbsoluteInstallPath;
					// The drive is the first two characters, so "D:\Apps" gives "D:"; a path
					// shorter than two characters throws and ends in the catch.
					strReg_InstDrive = strDestinationPath.Substring(0, 2);

					strReg_ServerInstDir = Patch_INI_ProdInfo.strINIAbsoluteInstallPath;
					strReg_ClientInstDir = Patch_INI_ProdInfo.strINIAbsoluteInstallPath;
					strReg_FrameworkInstDir = Patch_INI_ProdInfo.strINIAbsoluteInstallPath;
					strReg_PlayerInstDir = Patch_INI_ProdInfo.strINIAbsoluteInstallPath;
				}
				// Relative Install Patch
				else
				{
					// Check whether the Registry Key exists
					RegistryKey RegKey_MaxPro = Registry.LocalMachine.OpenSubKey(Constants.REGKEY_MAXPRO);
					// A missing root key records failure but does not return; every later step
					// that reads values is guarded by iRetVal, so none of them runs.
					if (RegKey_MaxPro == null)
					{
						iRetVal = Constants.STATE_FAILURE;
						MessageBox.Show("Failed to get the registry key - " + Constants.REGKEY_MAXPRO,
							Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}

					// For Non - IDM Product
					if (Patch_INI_ProdInfo.strINIProductType != "IDM")
					{
						// Check whether the Registry Key exists for the Server & Client for specific Product
						RegistryKey RegKey_Server_MaxPro, RegKey_Shell_MaxPro, 
							RegKey_Client_MaxPro;
						RegKey_Server_MaxPro = Registry.LocalMachine.OpenSubKey(Constants.REGKEY_MAXPRO + 
							"\\Server");

						// For DVM the shell handle opens the same \Client subkey as the client
						// handle, so both read the same values.
						if (Patch_INI_ProdInfo.strINIProductType == "DVM")
							RegKey_Shell_MaxPro = Registry.LocalMachine.OpenSubKey(Constants.REGKEY_MAXPRO + "\\Client");
						else
							RegKey_Shell_MaxPro = Registry.LocalMachine.OpenSubKey(Constants.REGKEY_MAXPRO + "\\Shell");

						RegKey_Client_MaxPro = Registry.LocalMachine.OpenSubKey(Constants.REGKEY_MAXPRO + "\\Client");

						// InstallDir
						if (iRetVal == Constants.STATE_SUCCESS)
						{
							// A REGKEY_INSTALLDIR of "NONE", in any case, skips the registry and
							// falls back to the system drive below.
							if (Constants.REGKEY_INSTALLDIR.ToUpper() != "NONE")
							{
								if (RegKey_Server_MaxPro != null)
								{
									strReg_ServerInstDir = (string) RegKey_Server_MaxPro.GetValue(Constants.REGKEY_INSTALLDIR,
												"@@REGISTRYFail@@");

									// A trailing backslash is dropped so later code can append
									// parts, e.g. "D:\Prod\" becomes "D:\Prod"; the fail marker
									// has none and passes through unchanged.
									if (strReg_ServerInstDir.EndsWith("\\"))
										strReg_ServerInstDir = strReg_ServerInstDir.Substring(0, 
											strReg_ServerInstDir.Length - 1);

									// Each of the three blocks overwrites strReg_InstDrive, so the
									// drive comes from the last key with a real value, in the
									// order Server, Shell, Client; GetPathRoot gives e.g. "D:\".
									if (strReg_ServerInstDir != "@@REGISTRYFail@@")
										strReg_InstDrive = Path.GetPathRoot(strReg_ServerInstDir);
								}

								if (RegKey_Shell_MaxPro != null)
								{
									strReg_ClientInstDir = (string)RegKey_Shell_MaxPro.GetValue(Constants.REGKEY_INSTALLDIR,
												"@@REGISTRYFail@@");

									if (strReg_ClientInstDir.EndsWith("\\"))
										strReg_ClientInstDir = strReg_ClientInstDir.Substring(0, 
											strReg_ClientInstDir.Length - 1);

									if (strReg_ClientInstDir != "@@REGISTRYFail@@")
										strReg_InstDrive = Path.GetPathRoot(strReg_ClientInstDir);
								}

								if (RegKey_Client_MaxPro != null)
								{
									strReg_FrameworkInstDir = (string) RegKey_Client_MaxPro.GetValue(Constants.REGKEY_INSTALLDIR,
												"@@REGISTRYFail@@");

									if (strReg_FrameworkInstDir.EndsWith("\\"))
										strReg_FrameworkInstDir = strReg_FrameworkInstDir.Substring(0, 
											strReg_FrameworkInstDir.Length - 1);

									if (strReg_FrameworkInstDir != "@@REGISTRYFail@@")
										strReg_InstDrive = Path.GetPathRoot(strReg_FrameworkInstDir);
								}

								// Fails only when none of the three directories was found, whether
								// its key was absent (null) or its value missing (the marker).
								if ((strReg_ServerInstDir == null || strReg_ServerInstDir == "@@REGISTRYFail@@") && 
									(strReg_ClientInstDir == null || strReg_ClientInstDir == "@@REGISTRYFail@@") &&
									(strReg_FrameworkInstDir == null || strReg_FrameworkInstDir == "@@REGISTRYFail@@"))
								{
									iRetVal = Constants.STATE_FAILURE;
									MessageBox.Show("Failed to get the base application's information." + 
										"Please install the base application before installing the patch.",
										Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
								else
								{
									// The root "D:\" is trimmed to "D:", and the destination
									// becomes just that drive, not the full directory.
									strReg_InstDrive = strReg_InstDrive.TrimEnd('\\');
									strDestinationPath = strReg_InstDrive;
								}
							}
							// Otherwise default to the System Drive
							else
							{
								// If SystemDrive is unset, "C:" is used; the three directories
								// then become e.g. "C:\NPDF", and the player directory is left as
								// it was.
								strReg_InstDrive = System.Environment.GetEnvironmentVariable(
									"SystemDrive");

								if (strReg_InstDrive == null)
								{
									strReg_InstDrive = "C:";
								}

								strReg_ServerInstDir = strReg_InstDrive + "\\NPDF";
								strReg_ClientInstDir = strReg_InstDrive + "\\NPDF";
								strReg_FrameworkInstDir = strReg_InstDrive + "\\NPDF";

								strDestinationPath = strReg_InstDrive;
							}
						}

						// Product Version
						if (iRetVal == Constants.STATE_SUCCESS)
						{
							// Read from Server, then Shell, then Client, each later read using the
							// earlier result as its default, so the last key holding the value
							// wins; e.g. Server "5.0" and a Client without the value leave "5.0".
							// If none of the keys opened, the field keeps its prior value and the
							// marker check does not trip.
							if (Constants.REGKEY_PRODUCTVERSION.ToUpper() != "NONE")
							{
								// read server version
								if (RegKey_Server_MaxPro != null)
									strReg_ProdVersion = (string)RegKey_Server_MaxPro.GetValue(Constants.REGKEY_PRODUCTVERSION,
											"@@REGISTRYFail@@");

								// read shell version
								if (RegKey_Shell_MaxPro != null)
									strReg_ProdVersion = (string)RegKey_Shell_MaxPro.GetValue(Constants.REGKEY_PRODUCTVERSION,
											strReg_ProdVersion ?? "@@REGISTRYFail@@");

								// read client version
								if (RegKey_Client_MaxPro != null)
									strReg_ProdVersion = (string)RegKey_Client_MaxPro.GetValue(Constants.REGKEY_PRODUCTVERSION,
											strReg_ProdVersion ?? "@@REGISTRYFail@@");

								// If Key is not found, show error message
								if (strReg_ProdVersion == "@@REGISTRYFail@@")
								{
									iRetVal = Constants.STATE_FAILURE;
									MessageBox.Show("Failed to read the registry entry - " + Constants.REGKEY_PRODUCTVERSION,
										Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
							}

							// For DVM, Read Market-Release Number
							if (Patch_INI_ProdInfo.strINIProductType == "DVM")
							{
								// Only the Server key is consulted; if it is absent or lacks the
								// value, the product version read above is used instead.
								if (RegKey_Server_MaxPro != null)
									strReg_MarketReleaseNumber = (string)RegKey_Server_MaxPro.GetValue(Constants.REGKEY_MARKETRELEASENO,
										"@@REGISTRYFail@@");

								// If Market-Release is not found, value read from "Version"
								if (strReg_MarketReleaseNumber == null || strReg_MarketReleaseNumber == "@@REGISTRYFail@@")
									strReg_MarketReleaseNumber = strReg_ProdVersion;
							}
						}

						// Determine whether it is server, client or shell
						if (iRetVal == Constants.STATE_SUCCESS)
						{
							// Server plus Shell counts as "ALL" (for DVM the shell handle is the
							// Client key); if no key opened, strReg_ProdKey keeps its earlier
							// value.
							if (RegKey_Server_MaxPro != null && RegKey_Shell_MaxPro != null)
								strReg_ProdKey = "ALL";
							else if (RegKey_Server_MaxPro != null)
								strReg_ProdKey = "Server";
							else if (RegKey_Shell_MaxPro != null)
								strReg_ProdKey = "Shell";
							else if (RegKey_Client_MaxPro != null)
								strReg_ProdKey = "Client";
						}

						// DataBase Server & Camera Server Installation
						if (iRetVal == Constants.STATE_SUCCESS)
						{
							// Check for DVM only
							if (RegKey_Server_MaxPro != null && Patch_INI_ProdInfo.strINIProductType == "DVM")
							{
								// Both flags are read and checked separately, so each missing one
								// shows its own message even when the other already failed.
								strReg_DBServer = (string)RegKey_Server_MaxPro.GetValue("Install_DatabaseServer",
									"@@REGISTRYFail@@");

								if (strReg_DBServer == "@@REGISTRYFail@@")
								{
									iRetVal = Constants.STATE_FAILURE;
									MessageBox.Show("Failed to read the registry entry - Install_DatabaseServer",
										Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
							
								strReg_CameraServer = (string)RegKey_Server_MaxPro.GetValue("Install_CameraServer",
									"@@REGISTRYFail@@");

								if (strReg_CameraServer == "@@REGISTRYFail@@")
								{
									iRetVal = Constants.STATE_FAILURE;
									MessageBox.Show("Failed to read the registry entry - Install_CameraServer",
										Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
								}
							}
						}
					}
					// For IDM Product
					else
					{
						// For IDM Product
						if (Patch_INI_ProdInfo.strINIProductType == "IDM" && iRetVal == Constants.STATE_SUCCESS)
						{
							// Reading IDM Version
							strReg_ClientBuild = (string)RegKey_MaxPro.GetValue("Client Build");
							// GetValue without a default returns null for a missing value, which
							// the null checks below rely on.
							strReg_ServerBuild = (string)RegKey_MaxPro.GetValue("Server Build");							
							sInstallHistory = (string)RegKey_MaxPro.GetValue("InstallHistory");
							sInstallPath = (string)RegKey_MaxPro.GetValue(Constants.REGKEY_INSTALLDIR);

							// Without an install-dir value, the path is cut before "IDM Client"
							// and its separator: "D:\Prog\IDM Client" gives index 8 and "D:\Prog".
							// A missing value, or one without "IDM Client", throws and ends in the
							// catch.
							if (sInstallPath == null)
							{
								sInstallPath = (string)RegKey_MaxPro.GetValue("Client Install Path");
								i = sInstallPath.IndexOf("IDM Client");
								sInstallPath = sInstallPath.Substring(0, i - 1);
							}

							// The version is overwritten in order client build, server build, then
							// InstallHistory when an "IDM Player" folder exists, so the last of
							// these present wins.
							if (strReg_ClientBuild != null)
							{
								strReg_ClientInstDir = sInstallPath + "\\IDM Client";
								strReg_ProdVersion = strReg_ClientBuild;
							}

							if (strReg_ServerBuild != null)
							{
								strReg_ServerInstDir = sInstallPath + "\\IDM Server";
								strReg_ProdVersion = strReg_ServerBuild;
							}

							if (Directory.Exists(sInstallPath + "\\IDM Player"))
							{
								strReg_PlayerInstDir = sInstallPath + "\\IDM Player";
								strReg_ProdVersion = sInstallHistory;
							}

							// As in the other branch the destination is only the drive, e.g. "D:\"
							// trimmed to "D:", and IDM always counts as "ALL".
							strReg_InstDrive = Path.GetPathRoot(sInstallPath);
							strReg_InstDrive = strReg_InstDrive.TrimEnd('\\');
							strDestinationPath = strReg_InstDrive;
							strReg_ProdKey = "ALL";
						} // end of - if (Patch_INI_ProdInfo.strINIProductType == "IDM")
					} // end of - else - if (Patch_INI_ProdInfo.strINIProductType != "IDM")
				} // end of - if (!Patch_INI_ProdInfo.strINIAbsoluteInstallPath.ToUpper().Equals("NONE"))
			} // end of try
			catch (Exception e)
			{
				// Any exception, including those from the substring and cast steps above, replaces
				// the result with Error_Handling's code.
				iRetVal = Patch_Misc.Error_Handling(e, "Patch_RegistryEntries", "Read()");
			}

			return (iRetVal);
		} // end of method - read ()

		/// <summary>
		/// Logs the current field values; a null field prints as nothing after the dash, since
		/// string concatenation treats null as empty.
		/// </summary>
		public static int Log_Registry_Entries()
		{
			int iRetVal = Constants.STATE_SUCCESS;

			try
			{
				Patch_LogFile.Write("");
				Patch_LogFile.Write("\tPatch_RegistryEntries -> Log_Registry_Entries()");
				Patch_LogFile.Write("\t\tInstall Drive\t\t\t\t- " + strReg_InstDrive);
				Patch_LogFile.Write("\t\tClient Install Dir\t\t\t- " + strReg_ClientInstDir);
				Patch_LogFile.Write("\t\tServer Install Dir\t\t\t- " + strReg_ServerInstDir);
				Patch_LogFile.Write("\t\tFramework Install Dir\t\t- " + strReg_FrameworkInstDir);
				Patch_LogFile.Write("\t\tPlayer Install Dir\t\t    - " + strReg_PlayerInstDir);
				Patch_LogFile.Write("\t\tProduct Version\t\t\t- " + strReg_ProdVersion);
				Patch_LogFile.Write("\t\tProduct Key\t\t\t    - " + strReg_ProdKey);
				Patch_LogFile.Write("\t\tDVM DB Server Installed    - " + strReg_DBServer);
				Patch_LogFile.Write("\t\tDVM Camera Server Installed- " + strReg_CameraServer);
			}
			catch (Exception e)
			{
				iRetVal = Patch_Misc.Error_Handling(e, "Patch_RegistryEntries", "Log_Registry_Entries()");
			}

			return (iRetVal);
		}
	}
}
