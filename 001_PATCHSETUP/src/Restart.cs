/*
 * Keeps two HKLM keys that record the state of a patch install and uninstall, and offers
 * single-value reads and writes under any HKLM subkey. The two create methods seed their key with
 * product details from Patch_INI_ProdInfo and zero for phase, flag and file counts; the Get and
 * Set overloads then read or change single entries. Phase and the installed flags are stored as
 * strings and the file counts as integers, so each must be read with the matching overload. Every
 * method logs through Patch_LogFile and turns an exception into a return code with
 * Patch_Misc.Error_Handling.
 */
using System;
using Microsoft.Win32;

namespace Patch_Setup
{
	class Restart 
	{
		#region Create Restart Registry
		// This function creates the Install & UnInstall Registry
		public static int CreateRestart_InstallRegistry() 
		{
			int iRetVal = Constants.STATE_SUCCESS;
			RegistryKey RegKey_CreateRestart = null;

			Patch_LogFile.Write("");
			Patch_LogFile.Write("\tRestart -> CreateRestart_InstallRegistry()");

			try 
			{
				// CreateSubKey opens the key if it exists or creates it, writable either way, so a
				// repeat call resets Installed, Phase and both counts to zero.
				RegKey_CreateRestart = Registry.LocalMachine.CreateSubKey(Constants.REGKEY_RESTART_INST);
				Patch_LogFile.Write("\t\tCreated Registry Key - " + Constants.REGKEY_RESTART_INST);

				// Writing the Registry Key Entries
				RegKey_CreateRestart.SetValue("DisplayName", Patch_INI_ProdInfo.strINIProductName);
				Patch_LogFile.Write("\t\tCreating Registry Entry - Installed with value - 0");

				// Installed and Phase are stored as the string "0", not a number; reading them
				// with the int overload of GetRegistryValue fails its cast.
				RegKey_CreateRestart.SetValue("Installed", "0");
				Patch_LogFile.Write("\t\tCreating Registry Entry - Installed with value - 0");

				RegKey_CreateRestart.SetValue("Phase", "0");
				Patch_LogFile.Write("\t\tCreating Registry Entry - Phase with value - 0");

				RegKey_CreateRestart.SetValue("UninstallString", Patch_INI_ProdInfo.strINIUnInstallExeName);
				Patch_LogFile.Write("\t\tCreating Registry Entry - Phase with value - 0");

				RegKey_CreateRestart.SetValue("Revision", Patch_INI_ProdInfo.strINIRevision);
				Patch_LogFile.Write("\t\tCreating Registry Entry - Revision with value - " + Patch_INI_ProdInfo.strINIRevision);

				RegKey_CreateRestart.SetValue("Version", Patch_INI_ProdInfo.strINIVersion);
				Patch_LogFile.Write("\t\tCreating Registry Entry - Version with value - " + Patch_INI_ProdInfo.strINIVersion);

				// The counts are stored as integers (REG_DWORD), matching the int overloads below.
				RegKey_CreateRestart.SetValue("OldFileCount", 0);
				Patch_LogFile.Write("\t\tCreating Registry Entry - OldFileCount with value - 0");

				RegKey_CreateRestart.SetValue("NewFileCount", 0);
				Patch_LogFile.Write("\t\tCreating Registry Entry - NewFileCount with value - 0");
			} 
			catch (Exception e) 
			{
				// Returns Error_Handling's code in place of STATE_SUCCESS; values written before
				// the exception stay in the key.
				iRetVal = Patch_Misc.Error_Handling(e, "Restart ", "CreateRestartRegistry()");
			}
			finally
			{
				// After writing the Reg  keys, close & dispose the reg key
				if (RegKey_CreateRestart != null)
					RegKey_CreateRestart.Close();
			}

			return (iRetVal);
		}

		// Creates the Uninstall Registry Keys
		public static int CreateRestart_UnInstallRegistry() 
		{
			int iRetVal = Constants.STATE_SUCCESS;
			RegistryKey RegKey_CreateRestart = null;

			Patch_LogFile.Write("");
			Patch_LogFile.Write("\tRestart -> CreateRestart_UnInstallRegistry()");

			try 
			{
				// Same pattern as the install key, with UnInstalled in place of Installed and an
				// empty Version; no DisplayName or UninstallString is written here.
				RegKey_CreateRestart = Registry.LocalMachine.CreateSubKey(Constants.REGKEY_RESTART_UNINST);
				Patch_LogFile.Write("\t\tCreated Registry Key- " + Constants.REGKEY_RESTART_UNINST);

				// Writing the Registry Key Entries
				RegKey_CreateRestart.SetValue("UnInstalled", "0");
				Patch_LogFile.Write("\t\tCreated Registry Entry - Installed with value - 1");

				RegKey_CreateRestart.SetValue("Phase", "0");
				Patch_LogFile.Write("\t\tCreated Registry Entry - Phase with value - 0");

				RegKey_CreateRestart.SetValue("Revision", Patch_INI_ProdInfo.strINIRevision);
				Patch_LogFile.Write("\t\tCreated Registry Entry - Revision with value - " + Patch_INI_ProdInfo.strINIRevision);

				RegKey_CreateRestart.SetValue("Version", "");
				Patch_LogFile.Write("\t\tCreated Registry Entry - Version with value - ");

				RegKey_CreateRestart.SetValue("OldFileCount", 0);
				Patch_LogFile.Write("\t\tCreated Registry Entry - OldFileCount with value - 0");

				RegKey_CreateRestart.SetValue("NewFileCount", 0);
				Patch_LogFile.Write("\t\tCreated Registry Entry - NewFileCount with value - 0");
			} 
			catch (Exception e) 
			{
				iRetVal = Patch_Misc.Error_Handling(e, "Restart ", "CreateRestart_UnInstallRegistry()");
			}
			finally
			{
				if (RegKey_CreateRestart != null)
					RegKey_CreateRestart.Close();
			}

			return (iRetVal);
		}
		#endregion

		#region Read and Write Registry
		// ---------------------- Read Registry ------------------//
		// This method Reads the values from Registry
		public static int GetRegistryValue(string RegKey, string RegEntry, ref string Value) 
		{
			int iRetVal = Constants.STATE_SUCCESS;
			RegistryKey RegKey_Restart = null;

			try 
			{
				Patch_LogFile.Write("");
				Patch_LogFile.Write("\t\tRestart -> GetRegistryValue()");
				Patch_LogFile.Write("\t\t\tOpening Registry - " + RegKey);
 
				// OpenSubKey opens read-only and returns null for a missing key; the GetValue call
				// then throws, so Value is left unchanged and the result comes from
				// Error_Handling.
				RegKey_Restart = Registry.LocalMachine.OpenSubKey(RegKey);

				// A missing entry yields an empty string; an entry stored as a number fails the
				// string cast and also goes to the catch.
				Value = (string) RegKey_Restart.GetValue(RegEntry, "");

				Patch_LogFile.Write("\t\t\t" + RegEntry + " value is - " + Value);
			} 
			catch (Exception e) 
			{
				iRetVal = Patch_Misc.Error_Handling(e, "Restart ", "GetRegistryValue()");
			}
			finally
			{
				if (RegKey_Restart != null)
					RegKey_Restart.Close();
			}

			return(iRetVal);
		}

		/// <summary>
		/// Int counterpart of the reader above, with the same handling of a missing key.
		/// </summary>
		public static int GetRegistryValue(string RegKey, string RegEntry, ref int Value) 
		{
			int iRetVal = Constants.STATE_SUCCESS;
			RegistryKey RegKey_Restart = null;

			try 
			{
				Patch_LogFile.Write("");
				Patch_LogFile.Write("\t\tRestart -> GetRegistryValue()");
				Patch_LogFile.Write("\t\t\tOpening Registry - " + RegKey);
 
				RegKey_Restart = Registry.LocalMachine.OpenSubKey(RegKey);
				// A missing entry yields 0; an entry written as a string, such as Phase, fails the
				// int cast and goes to the catch.
				Value = (int) RegKey_Restart.GetValue(RegEntry, 0);
				Patch_LogFile.Write("\t\t\tRetreaving Registry key - " + RegEntry + " value is - " + Value);
			} 
			catch (Exception e) 
			{
				iRetVal = Patch_Misc.Error_Handling(e, "Restart ", "GetRegistryValue()");
			}
			finally
			{
				if (RegKey_Restart != null)
					RegKey_Restart.Close();
			}

			return(iRetVal);
		}

		// ---------------------- Write Registry ------------------//
		// This method Sets the value in the Registry
		public static int SetRegistryValue(string RegKey, string RegEntry, string Value) 
		{
			int iRetVal = Constants.STATE_SUCCESS;
			RegistryKey RegKey_Restart = null;

			try 
			{
				Patch_LogFile.Write("");
				Patch_LogFile.Write("\tRestart -> SetRegistryValue()");
				Patch_LogFile.Write("\t\tOpening Registry - " + RegKey);

				// opens the registry key
				RegKey_Restart = Registry.LocalMachine.CreateSubKey(RegKey);

				if (RegKey_Restart != null) 
				{
					// A string is stored as REG_SZ, so read it back with the string overload.
					RegKey_Restart.SetValue(RegEntry, Value);
					Patch_LogFile.Write("\t\tSetting Registry key - " + RegEntry + " with value - " + Value);
				}
				else 
				{
					Patch_LogFile.Write("\t\t" + RegKey + " - Not Exists");
				}
				RegKey_Restart.Close();
			} 
			catch (Exception e) 
			{
				iRetVal = Patch_Misc.Error_Handling(e, "Restart ", "SetRegistryValue()");
			}

			return(iRetVal);
		}

		/// <summary>
		/// Int counterpart of the writer above, opening or creating the key the same way.
		/// </summary>
		public static int SetRegistryValue(string RegKey, string RegEntry, int Value) 
		{
			int iRetVal = Constants.STATE_SUCCESS;
			RegistryKey RegKey_Restart = null;

			try 
			{
				Patch_LogFile.Write("");
				Patch_LogFile.Write("\tRestart -> SetRegistryValue()");
				Patch_LogFile.Write("\t\tOpening Registry - " + RegKey);

				// opens the registry key
				RegKey_Restart = Registry.LocalMachine.CreateSubKey(RegKey);

				if (RegKey_Restart != null) 
				{
					// An int is stored as REG_DWORD, which the int overload of GetRegistryValue
					// reads back.
					RegKey_Restart.SetValue(RegEntry, Value);
					Patch_LogFile.Write("\t\tSetting Registry key - " + RegEntry + " with value - " + Value);
				}
				else 
				{
					Patch_LogFile.Write("\t\t" + RegKey + " - Not Exists");
				}
				RegKey_Restart.Close();
			} 
			catch (Exception e) 
			{
				iRetVal = Patch_Misc.Error_Handling(e, "Restart ", "SetRegistryValue()");
			}

			return(iRetVal);
		}
		#endregion

	}
}
