/*
 * Holds the setup program's shared names, keys, messages and paths. Most members are compile-time
 * constants for INI keys, registry value names, XML node and attribute names, folder names and
 * command-line switches; the static fields are filled at run time.
 * Init_StaticVariables_DependsOn_INI_And_RegValues derives the per-update file names, registry
 * restart keys, log and backup folders, progress messages, patch or hotfix mode and the
 * executable-relative base path from values already loaded into Patch_INI_ProdInfo and from
 * REGKEY_MAXPRO. It must run after those are set and before any code reads the derived fields,
 * which stay null until then. Other static fields, such as REGKEY_INSTALLDIR, are not assigned
 * here.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Diagnostics;
using System.IO;

namespace Patch_Setup
{
    public class Constants
    {
        #region User-defined Constants

        // Patch_Contents Directory
        public const String PATCH_PROD_INI = "Patch_Install.ini";
        /// <summary>
        /// Combined with Application.StartupPath and DIR_PC in the initializer to form
        /// ACTIONS_FILE_PATH.
        /// </summary>
        public const String PATCH_ACTIONS_XML = "Actions.xml";

        public const String PATCH_VALIDATE_FILE = "ValidateMedia.gpdf";
        
        public const String PATCH_VALIDATE_TEXT_TYPE = "TEXT";
        public const String PATCH_VALIDATE_XLS_TYPE = "XLS";
        public const String PATCH_VALIDATE_XML_TYPE = "XML";
        
        // INI File Keys
        public const String INI_PRODUCTINFO = "ProductInfo";
        /// <summary>
        /// From here through INI_RELEASE_DATE, these are names matched against the text of the INI
        /// file named by PATCH_PROD_INI, so changing a value here means changing every shipped INI
        /// to match.
        /// </summary>
        public const String INI_PRODUCTNAME = "ProductName";
        /// <summary>
        /// The constant name and its value differ here (ProductsApplicable), so search by the value
        /// when tracing what the INI holds.
        /// </summary>
        public const String INI_PRODUCTKEY = "ProductsApplicable";
        public const String INI_RELEASE = "Release";
        public const String INI_REVISION = "Revision";
        public const String INI_UPDATENO = "UpdateNo";
        public const String INI_VERSION = "Version";
        public const String INI_UNINSTALL_EXE = "UnInstallExeName";
        public const String INI_GUI_CAPTION = "GUICaption";
        public const String INI_TIME_REQUIRES = "TimeRequires";
        public const String INI_ADD_REMOVE_DISPLAY_NAME = "AddRemoveDisplayName";
        public const String INI_ABSOLUTE_INSTALL_PATH = "AbsoluteInstallPath";
        public const String INI_MEDIA_VALIDATION_FILE_TYPE = "MediaValidationFileType";
        public const String INI_REBOOT_REQ="RebootRequired";
        public const String INI_REBOOT_REQ_UNINSTALL ="RebootRequiredDuringUninstall";
        public const String INI_DATABASE_BACKUP_PROMPT_REQ = "DatabaseBackupPromptRequired";
        /// <summary>
        /// The value is AddReleaseTableEntry, not the wording of the constant name, and only that
        /// exact text is matched.
        /// </summary>
        public const String INI_UPDATE_RELEASE_TABLE = "AddReleaseTableEntry";
        public const String INI_MEDIA_VERSION = "MediaVersion";
        public const String INI_PRODUCT_TYPE = "ProductType";
        public const String INI_UNINSTALL_PREV_PATCHES = "UninstallPreviousPatches";
        public const String INI_BACKUP_ABOUTBOX_XML_FILES = "TakeBackupOfAboutBoxXmlFiles";
        public const String INI_PATCHES_REQUIRED = "PatchesRequired";
        public const String INI_SHOW_WARNING_MSG_FOR_WINUPDATES = "ShowWarningMsgForWinUpdates";
        public const String INI_REGISTRY_ENTRIES = "RegistryEntries";
        public const String INI_REGPATH_KEY = "RegistryKeyPath";
        public const String INI_INSTALLDIRPATH_ENTRY = "InstallDirValueName";
        /// <summary>
        /// Holds InstalledVersion, not ProductVersion, despite the constant name.
        /// </summary>
        public const String INI_PRODUCTVERSION = "InstalledVersion";
        public const String INI_RELEASE_TABLE_ENTRIES = "ReleaseTableEntries";
        public const String INI_RELEASE_NUMBER = "ReleaseNumber";
        public const String INI_RELEASE_TYPE = "ReleaseType";
        public const String INI_RELEASE_VERSION = "ReleaseVersion";
        public const String INI_RELEASE_DETAIL = "ReleaseDetail";
        public const String INI_RELEASE_DATE = "ReleaseDate";
        
        /// <summary>
        /// Integer status codes: the initializer and the GAC_Install methods start from
        /// STATE_SUCCESS and change it only inside their catch blocks.
        /// </summary>
        public const int STATE_SUCCESS = 1;
        public const int STATE_FAILURE = 0;

        public const String FAIL_TOREAD = "@@INIFail@@";
        public const String FAIL_REG = "@@REGISTRYFail@@";

        /// <summary>
        /// The ...1 welcome texts end with a space and the ...2 texts begin with one, so pieces
        /// joined around a name need no extra separator.
        /// </summary>
        public const String MSG_WELCOME_INSTALL1 = "Welcome to ";
        public const String MSG_WELCOME_UNINSTALL1 = "Welcome to ";
        public const String MSG_WELCOME_INSTALL2 = " Installation!";
        public const String MSG_WELCOME_UNINSTALL2 = " Un-Installation!";
        /// <summary>
        /// These three progress tails are static, not const: they stay null until the initializer
        /// builds them from the INI time estimate, e.g. a TimeRequires of 30 gives ". This process
        /// might take 30 minutes to complete...".
        /// </summary>
        public static String MSG_PROGRESS_INSTALL2;
        public static String MSG_PROGRESS_ROLLBACK2;
        public static String MSG_PROGRESS_UNINSTALL2;
        
        /// <summary>
        /// Each abort and finish text begins and ends with a space, so it can sit between other
        /// text without running words together.
        /// </summary>
        public const String MSG_ABORT_INSTALL = " Installation has been aborted. ";
        public const String MSG_ABORT_UNINSTALL = " Un-Installation has been aborted. ";
        public const String MSG_FINISH_INSTALL = " Installation has been completed successfully. ";
        public const String MSG_FINISH_UNINSTALL = " Un-Installation has been completed successfully. ";
        public const String MSG_FINISH_ROLLBACK = " Rollback operation has been completed successfully. ";

        public const String MSG_PROGRESS_INSTALL1 = "Installing ";
        public const String MSG_PROGRESS_ROLLBACK1 = "Rolling back ";
        public const String MSG_PROGRESS_UNINSTALL1 = "Un-Installing ";

        public const String MSG_NOEPKS = "Maxpro was not Installed on this system";
        public const String MSG_NOPRODUCTKEY = "Product Type does not match";
        public const String MSG_NORELEASE = "Not a Valid Release to install this patch";
        public const String MSG_NOREG = "Failed to read the registry";
        public const String MSG_NOMEM = "Sufficient disk space is not available on the system";
        public const String MSG_NOADMIN = "This Logon Account does not have Administrative Privilages";
        public const String MSG_NOTMATCH = "Could not find M&M installed on this system. Click 'OK' to abort";

        // External File names
        public const String STR_GAC = "GAC";
        public const String STR_NGEN = "NGEN";
        public const String STR_REGASM = "REGASM";
        public const String STR_REGSVR32 = "REGSVR32";
        public const String STR_MERGE = "MERGE";
        /// <summary>
        /// Suffixes that start with an underscore, so a base name X gives X_Install.log or
        /// X_UnInstall.log.
        /// </summary>
        public const String FILE_INSTALL_LOG = "_Install.log";
        public const String FILE_UNINSTALL_LOG = "_UnInstall.log";
                
        // Directory and File Names
        public const String Dir_Install = "Install";
        public const String Patch_Log_Dir = "Patches";
        public const String PSC_StatusFile = "PSC_STATUS.txt";
                                
        //Registry Keys
        public const String REGKEY_TRINITYFRAMEWORK = "TrinityFramework";

        //Registry Keys
        public const String REGKEY_SERVER = "Server";
        public const String REGKEY_CLIENT = "Client";
        public const String REGKEY_DATABASE = "DatabaseDetails";
        public const String REGKEY_PCNAME = "PCNAME";
        public const String REGKEY_INSTANCENAME = "INSTANCENAME";
        public const String REGKEY_SQLMODE = "SQLMODE";
        public const String REGKEY_TRINITYDBPATH = "DATABASEPATH";
        public const String REGKEY_USERNAME = "USER";
        public const String REGKEY_PASSWORD = "PASSWORD";
        public const String REGKEY_PATCHESINSTALLED = "PatchesInstalled";
        public const String NONE = "NONE";
        public const String ALL = "ALL";



        public const String REGKEY_DBSERVER = "Install_DatabaseServer";
        public const String REGKEY_CAMERASERVER = "Install_CameraServer";


        /// <summary>
        /// Static and left null here: these must be set elsewhere before use. REGKEY_MAXPRO is read
        /// by the initializer, and if it is still null the restart keys come out beginning with
        /// \Patch\ instead of under a product key.
        /// </summary>
        public static String REGKEY_MAXPRO;
        public static String REGKEY_INSTALLDIR;
        public static String REGKEY_VERSIONBEINGINSTALLED;
        public static String REGKEY_PRODUCTVERSION;
        public static String REGKEY_DVM;
        public const String REGKEY_SERVERBUILD = "Server Build";
        public const String REGKEY_CLIENTBUILD = "Client Build";
        /// <summary>
        /// REGKEY_MARKETRELEASENO and REGKEY_DVM_SQLPATH are static with initial values, so, unlike
        /// their const neighbours, they can be reassigned at run time.
        /// </summary>
        public static String REGKEY_MARKETRELEASENO = "Marketing Release Number";
        public const String REGKEY_INSTALLHISTORY = "InstallHistory";
        public const String REGKEY_CLIENTINSTALLPATH = "Client Install Path";
        public static String REGKEY_DVM_SQLPATH = "SQL Path";


        // Value for Keys  "Install_DatabaseServer", "Install_CameraServer", etc
        public const String PRODKEY_SERVER = "Server";
        public const String PRODKEY_CLIENT = "Shell";
        public const String PRODKEY_FRAMEWORK = "Client";


        // Attributes for Nodes in XML Files
        public const String UN_INSTALL = "Un Install";

        /// <summary>
        /// XML_OLD, XML_NEW and XML_MSI begin with a backslash, so they are appended straight to a
        /// folder path that has no trailing separator.
        /// </summary>
        public const String XML_OLD = "\\XML_Old.xml";
        public const String XMLNODE_OLD_FILES = "Old_File_Info";
        public const String XMLNODE_OLD_FILECOUNT = "Old_File_Count";

        public const String XML_NEW = "\\XML_New.xml";
        public const String XMLNODE_NEW_FILES = "New_File_Info";
        public const String XMLNODE_NEW_FILECOUNT = "New_File_Count";

        public const String XMLNODE_FILE = "FilePath";
        public const String XMLNODE_FILE_VERSION = "Version";
        public const String XMLNODE_FILE_SIZE = "Size";
        public const String XMLNODE_FILE_MODIFIED_ON = "ModifiedOn";
        public const String XMLNODE_HANDLING = "Handling";

        public const String XMLNODE_ROOT = "MMPatchInstallation";

        public const String XMLNODE_STOPSERVICES = "StopServices";
        public const String XMLNODE_STARTSERVICES = "StartServices";
        public const String XMLNODE_STOPPROCESSES = "StopProcesses";
        public const String XMLNODE_FILEHANDLING = "FileHandling";
        public const String XMLNODE_MSILIST = "MsiList";
        public const String XMLNODE_SQLINSTALLSCRIPTS = "SqlInstallScripts";
        public const String XMLNODE_SQLUNINSTALLSCRIPTS = "SqlUnInstallScripts";
        public const String XMLNODE_BATCHINSTALLSCRIPTS = "BatchInstallScripts";
        public const String XMLNODE_BATCHUNINSTALLSCRIPTS = "BatchUnInstallScripts";


        public const String XMLELE_SERVICE = "Service";
        public const String XMLELE_PROCESS = "Process";
        public const String XMLELE_FILE = "File";
        public const String XMLELE_SQLFILE = "SqlFile";
        public const String XMLELE_BATCHFILE = "BatchFile";
        public const String XMLELE_MSIFILE = "MsiFile";
        
        
        public const String XMLATTRI_NAME = "Name";
        public const String XMLATTRI_RELATIVEPATH = "RelativePath";
        /// <summary>
        /// XMLATTRI_PATH and XMLATTRI_DOTNETVERSION hold the same text, so both read the same
        /// attribute.
        /// </summary>
        public const String XMLATTRI_PATH = "DotNetVersion";
        public const String XMLATTRI_REGSVR32 = "Regsvr32";
        public const String XMLATTRI_REGASM = "Regasm";
        public const String XMLATTRI_REGASMPARAMETERS = "RegasmParameters";
        public const String XMLATTRI_GAC = "Gac";
        public const String XMLATTRI_DOTNETVERSION = "DotNetVersion";
        public const String XMLATTRI_OVEWRWRITE = "Overwrite";
        public const String XMLATTRI_PARAMETERS = "Parameters";
        public const String XMLATTRI_REGKEYTOCHECK = "RegistryKeyToCheck";
        public const String XMLATTRI_REGVALUETOCHECK = "RegistryValueToCheck";
        public const String XMLATTRI_REGVALUETOCOMPARE = "RegistryValueToCompare";
        

        public const String XML_MSI = "\\XML_MSI.xml";
        public const String XMLNODE_MSI_FILES = "Msi_File_Info";
        public const String XMLNODE_MSI_FILENAME = "MsiFileName";
        /// <summary>
        /// The value must match the XML node name character for character, including its spelling
        /// UpgardeType.
        /// </summary>
        public const String XMLNODE_UPGARDETYPE = "UpgardeType";
        public const String XMLNODE_UNINSTALLSTRING = "UninstallString";

        /// <summary>
        /// Set by the initializer to VERSION_HOTFIX (2) when the INI asks to uninstall previous
        /// patches, otherwise to VERSION_PATCH (1). As a static int it reads 0 until then.
        /// </summary>
        public static int MODULA_VERSION;


        // Directory Names
        public const String DIR_PC = "Patch_Contents";
        public const String DIR_PPROGRAM_FILES = "\\Progarm Files";
        public const String DIR_DOT_NET_FRAMEWORK = "\\Microsoft.NET\\Framework";
        public const String DIR_NPDF = "NPDF";
        public const String DIR_BACKUP = "Backup";
        public const String DIR_LOGS = "Logs";
        public const String DIR_VMS = "Honeywell\\TrinityFramework\\bin";
        public const String DIR_NVR = "Honeywell\\MaxproNVR\\TrinityFramework\\bin";
        /// <summary>
        /// GAC_Install.AddAssemblyToGAC spells out the same Gacutil\gacutil.exe path as a literal,
        /// so editing these two constants alone does not change where it looks.
        /// </summary>
        public const String DIR_GACUTI = "Gacutil";
        public const String GACUTIL_EXE = "gacutil.exe";

        /// <summary>
        /// Both GAC roots are relative to the Windows folder; RemoveAssemblyFromGAC builds the same
        /// two paths from literals rather than from these constants.
        /// </summary>
        public const String DOTNET2_GAC_DIR = "assembly\\GAC_MSIL";
        public const String DOTNET4_GAC_DIR = "Microsoft.Net\\assembly\\GAC_MSIL";

        /// <summary>
        /// RemoveAssemblyFromGAC uses the .NET 4 GAC root only on an exact match with DOTNET4_VER;
        /// any other value, v3.5 included, falls to the .NET 2 root.
        /// </summary>
        public const String DOTNET2_VER = "v2.0.50727";
        public const String DOTNET3_5_VER = "v3.5";
        public const String DOTNET4_VER = "v4.0.30319";

        /// <summary>
        /// Filled by the initializer. BACKUP_PATH ends with a backslash while NPDF_LOG_PATH and
        /// PATCH_LOG_PATH do not, so callers must append file names differently.
        /// </summary>
        public static String BACKUP_PATH;
        public static String PATCH_LOG_PATH;
        public static String NPDF_LOG_PATH;
        public const string PATCH_ADDREMOVE_REG = "Patch_AddRemoveEntry.reg";

        public static String ACTIONS_FILE_PATH;
        /// <summary>
        /// Per-update file names with no folder part: release 5 and update 2 give 5_2_OldFiles.txt,
        /// 5_2_NewFiles.txt and 5_2_FNCFiles.txt.
        /// </summary>
        public static String PATCH_OLDFILE_TXT;
        public static String PATCH_NEWFILE_TXT;
        public static String PATCH_FNCFILE_TXT;

        /// <summary>
        /// After the initializer runs, this always ends with a backslash; GAC_Install relies on
        /// that when it appends Gacutil\gacutil.exe directly.
        /// </summary>
        public static String PATH_UPTO_EXE; // To use the startup path

        /// <summary>
        /// The executable's bare file name and its .config companion, e.g. Setup.exe and
        /// Setup.exe.config.
        /// </summary>
        public static String PATCHSETUP;
        public static String PATCHSETUPCONFIG;
        public const String UNINSTALL = "\\Uninst";
        public const String STR_PATCH_UNINST = "MAXPRO_Update_";


        // To edit Add/Remove entries of patch
        public static String REGKEY_RESTART_INST;
        /// <summary>
        /// Per-update keys under REGKEY_MAXPRO\Patch\Install\ and \Patch\UnInstall\; release 5 and
        /// update 2 make both end in \5_2.
        /// </summary>
        public static String REGKEY_RESTART_UNINST;
        /// <summary>
        /// Relative to a hive and ending with a backslash, so a product's subkey name can be
        /// appended directly; the value names that follow are standard Add/Remove Programs entries
        /// under such a subkey.
        /// </summary>
        public const String REGKEY_UNINSTALL = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
        public const String REGKEY_UNINSTALLSTRING = "UninstallString";
        public const String REGKEY_DISPLAYICON = "DisplayIcon";
        public const String PATCH_ICON = "UnInstallation.ico";
        public const String REGKEY_DISPLAYVERSION = "DisplayVersion";
        public const String REGKEY_HELPLINK = "HelpLink";
        public const String REGKEY_ESTIMATEDSIZE = "EstimatedSize";
        public const String REGKEY_PRODUCTGUID = "ProductGuid";
        public const String REGKEY_PUBLISHER = "Publisher";
        public const String REGKEY_DISPLAYNAME = "DisplayName";
        public const String HELPLINK = "http://www.honeywell.example/";
        public const String PUBLISHER = "Honeywell";
        public const String UNINSTALL_EXE = "NPDF_UnInstallExe.exe";

        // Patch Info File
        public const int VERSION_PATCH = 1;
        /// <summary>
        /// VERSION_PATCH (1) and VERSION_HOTFIX (2) are the only two values the initializer gives
        /// MODULA_VERSION.
        /// </summary>
        public const int VERSION_HOTFIX = 2;
        public const String XML_PATCH_INFO_FILE = "PatchInfo.xml";
        public const String XMLNODE_PATCH_INFO = "Patch_Info";
        public const String XMLNODE_PATCHES = "Patches";
        public const String XMLNODE_PATCH = "Patch";
        public const String XMLNODE_HOTFIX = "Hotfix";
        public const String XMLATTRI_PATCHNAME = "PatchName";
        public const String XMLATTRI_VERSION = "Version";
        public const String XMLATTRI_PATCHINSTALLDATE = "InstalledOn";
        public const String XMLATTRI_UNINSTALLPATH = "UninstallPath";
        public const String XMLATTRI_UNINSTALLPARAMS = "UninstallParams";
        public const String XMLATTRI_HOTFIXNAME = "HotfixName";
        
	    


        // Important placeholders for building path for INI file entries

         // Corresponding placeholder for server directory
        public static String SERVER_DIR_PLACEHOLDER = "[SERVER]";
        
        // Corresponding placeholder for Client directory
        public static String CLIENT_DIR_PLACEHOLDER = "[CLIENT]";
        
        // Corresponding placeholder for Framework directory
        public static String FRAMEWORK_DIR_PLACEHOLDER = "[FRAMEWORK]";

        // Corresponding placeholder for Database Server directory
        public static String DBSERVER_DIR_PLACEHOLDER = "[DATABASESERVER]";

        // Corresponding placeholder for Camera Server directory
        public static String CAMERASERVER_DIR_PLACEHOLDER = "[CAMERASERVER]";

        // Corresponding placeholder for Player directory
        public static String PLAYER_DIR_PLACEHOLDER = "[PLAYER]";



        /// <summary>
        /// Ten phase markers, "0" through "9", held as strings, so a phase read back as text is
        /// matched with string equality rather than numeric comparison.
        /// </summary>
        public const String PHASE_0 = "0";
        public const String PHASE_1 = "1";
        public const String PHASE_2 = "2";
        public const String PHASE_3 = "3";
        public const String PHASE_4 = "4";
        public const String PHASE_5 = "5";
        public const String PHASE_6 = "6";
        public const String PHASE_7 = "7";
        public const String PHASE_8 = "8";
        public const String PHASE_9 = "9";
        public const String REGKEY_INSTALLED = "Installed";
        public const String REGKEY_UNINSTALLED = "UnInstalled";
        public const String REGKEY_PHASE = "Phase";
        public const String REGKEY_REVISION = "Revision";

        public const String REGKEY_VERSION = "Version";
        
        public const String REGKEY_OLDFILECOUNT = "OldFileCount";
        public const String REGKEY_NEWFILECOUNT = "NewFileCount";

        /// <summary>
        /// One member for each of the three PATCH_VALIDATE_*_TYPE tags above: Text, Xml and Xls.
        /// </summary>
        public enum FileTypeForIntegrityCheck {
            Text,
            Xml,
            Xls
        }



        public const String PATCH_INSTALLED = "1";
        public const String PATCH_UNINSTALLED = "1";


        public const String BAT_EXECUTION_DIR = "Execute_Bat";
        public const String BAT_INSTALL_DIR = "Bat_Install";
        public const String BAT_UNINSTALL_DIR = "Bat_UnInstall";
        public const String BAT_INSTALL_FILE = "Bat_Install.bat";
        public const String BAT_UNINSTALL_FILE = "Bat_UnInstall.bat";

        public const String SQL_EXECUTION_DIR = "Execute_Sql";
        public const String SQL_INSTALL_DIR = "Sql_Install";
        public const String SQL_UNINSTALL_DIR = "Sql_UnInstall";

        public const String MSI_EXECUTION_DIR = "Execute_Msi";
        public const String MSI_UPGRADE_CHECK_FILE = "CheckforProductUpgrade.vbs";
        public const String MSI_GET_PRODUCTCODE_FILE = "GetProductCode.vbs";
        public const String REG_MAXPRO_PRODUCTS = "Software\\Honeywell\\M&M\\MasterInstallation\\Products";
        public const String REG_PORD_INSTALLSTATE = "InstallState";
        public const String REG_PORD_UPGRADESTATE = "UpgradeState";
        public const String REG_PORD_UPGRADETYPE = "UpgradeType";

        // Registry Key for Services
        public const String REGKEY_SERVICES = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services";
        
        //Parameters for the Update
        public const String UNINSTALL_ARG = "/u";
        public const String INSTALL_ARG = "/i";
        public const String INST_SILENT_ARG = "/is";
        public const String UNINST_SILENT_ARG = "/us";
                     
        public const String STATUS_FILE = "_Status.txt";

        /// <summary>
        /// SUCCESS_REBOOT holds NOREBOOT and SUCCESS_RECALL holds NORECALL, so status text must be
        /// matched against the values, not the constant names.
        /// </summary>
        public const String SUCCESS = "SUCCESS";
        public const String SUCCESS_REBOOT = "NOREBOOT";
        public const String SUCCESS_RECALL = "NORECALL";
        public const String FAILURE = "FAILURE";
        
        
        
        // Cancel Close Button Constants
        public const int SLEEP_TIME = 2000;
        public const int SLEEP_TIME1 = 20000;
        /// <summary>
        /// 0xF060 is the Win32 SC_CLOSE system command, which identifies the Close item in a
        /// window's system menu.
        /// </summary>
        public const int ID_CLOSEBUTTON = 0xF060;
        public const int DISABLE_CLOSEBUTTON = 1;
        public const int ENABLE_CLOSEBUTTON = 0;

        // Uninstall Consts
        public const String UNINST_CONFIG_INFO = "[UnInstall_Config_Info]";
        /// <summary>
        /// A section header plus key prefixes that end in '=', so a value can be appended straight
        /// after each prefix to form a line.
        /// </summary>
        public const String UNINST_PATCH_FOLDER = "UnInstallPatchFolder=";
        public const String UNINST_EXE_PATH = "UnInstallExePath=";
        public const String UNINST_EXE_ARG = "UnInstallExeArg=";


        public const String EXE_EXTENSION = ".exe";
        public const String CONFIG_EXTENSION = ".config";

        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE: the system-wide environment key, whose Path value
        /// ENV_PATH_VARIABLE names.
        /// </summary>
        public const String REGKEY_ENVIRON = "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment";
        public const String ENV_PATH_VARIABLE = "Path";
        public const String SET_ENVIRON_EXE = "SetEnvironmentVariable.exe";
        /// <summary>
        /// Same value as the Win32 MoveFileEx flag of this name, which defers a file move until the
        /// next restart.
        /// </summary>
        public const int MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004;

        public const String EMPTY_STRING = "";
        public const String BACK_SLASH = "\\";
        public const String SINGLE_QUOTE = "\"";
        public const String SINGLE_SPACE = " ";


        #endregion User-defined Constants

        // <summary>
        // This function assigns values to static variables of constants class whose values depends on
        // variables initialised in INI and registry
        // </summary>
        // <returns>result is success or failure</returns>
        public static int Init_StaticVariables_DependsOn_INI_And_RegValues()
        {
            // Starts as success; only the catch block can replace it.
            int result = STATE_SUCCESS;
            try
            {
                PATCHSETUP = Path.GetFileName(Application.ExecutablePath);
                PATCHSETUPCONFIG = Path.GetFileName(Application.ExecutablePath) + CONFIG_EXTENSION;

                // Reads Patch_INI_ProdInfo, so the INI must already be loaded. Null fields
                // concatenate as empty text, giving __OldFiles.txt rather than an exception.
                PATCH_OLDFILE_TXT = Patch_INI_ProdInfo.strINIRelease + "_" + Patch_INI_ProdInfo.strINIUpdateNo + "_OldFiles.txt";
                PATCH_NEWFILE_TXT = Patch_INI_ProdInfo.strINIRelease + "_" + Patch_INI_ProdInfo.strINIUpdateNo + "_NewFiles.txt";
                PATCH_FNCFILE_TXT = Patch_INI_ProdInfo.strINIRelease + "_" + Patch_INI_ProdInfo.strINIUpdateNo + "_FNCFiles.txt";

                MSG_PROGRESS_INSTALL2 = ". This process might take " + Patch_INI_ProdInfo.strINITimeRequires + " minutes to complete...";
                MSG_PROGRESS_ROLLBACK2 = ". This process might take " + Patch_INI_ProdInfo.strINITimeRequires + " minutes to complete...";
                MSG_PROGRESS_UNINSTALL2 = ". This process might take " + Patch_INI_ProdInfo.strINITimeRequires + " minutes to complete...";
                
                // Needs REGKEY_MAXPRO assigned before this call; otherwise both keys lose their
                // product prefix.
                REGKEY_RESTART_INST = Constants.REGKEY_MAXPRO + @"\Patch\Install\" + Patch_INI_ProdInfo.strINIRelease + "_" + Patch_INI_ProdInfo.strINIUpdateNo ;
                REGKEY_RESTART_UNINST = Constants.REGKEY_MAXPRO + @"\Patch\UnInstall\" + Patch_INI_ProdInfo.strINIRelease + "_" + Patch_INI_ProdInfo.strINIUpdateNo ;

                // Normally a bare drive such as C: with no trailing backslash, which is why each
                // suffix below starts with one.
                string SystemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                
               // The log path is changed according to the product type.
               if(Patch_INI_ProdInfo.strINIProductType=="VMS")
               {       
                   // Each of the four checks is a separate, case-sensitive if. An unrecognised or
                   // lower-case product type leaves the bare drive, so backups then go to
                   // C:\NPDF\Backup\5_2\ for release 5, update 2.
                   SystemDrive+="\\MaxproVMSLogs";
               }
               if (Patch_INI_ProdInfo.strINIProductType == "NVR")
               {
                   SystemDrive += "\\MaxproNVRLogs";
               }
               if(Patch_INI_ProdInfo.strINIProductType == "DVM")
               {
                   SystemDrive+="\\DVMLogs";   
               }
               if(Patch_INI_ProdInfo.strINIProductType == "IDM")
               {
                   SystemDrive+="\\IDMLogs";   
               }
                

                // Example: type DVM, drive C:, release 5, update 2 give
                // C:\DVMLogs\NPDF\Backup\5_2\ here, C:\DVMLogs\NPDF for NPDF_LOG_PATH and
                // C:\DVMLogs\NPDF\Logs\5_2 for PATCH_LOG_PATH.
                BACKUP_PATH = SystemDrive + "\\NPDF" + "\\Backup\\" + Patch_INI_ProdInfo.strINIRelease + "_" + Patch_INI_ProdInfo.strINIUpdateNo + "\\";
                NPDF_LOG_PATH = SystemDrive + "\\NPDF";
                PATCH_LOG_PATH = SystemDrive + "\\NPDF" + "\\Logs\\" + Patch_INI_ProdInfo.strINIRelease + "_" + Patch_INI_ProdInfo.strINIUpdateNo;
                // A backslash is always inserted after StartupPath, e.g. C:\Setup gives
                // C:\Setup\Patch_Contents\Actions.xml.
                ACTIONS_FILE_PATH = Application.StartupPath + "\\" + Constants.DIR_PC + @"\" + Constants.PATCH_ACTIONS_XML;

                // Case-insensitive match on YES; any other text selects patch mode. A null value
                // throws into the catch below and leaves PATH_UPTO_EXE unset.
                if (Patch_INI_ProdInfo.strINIUninstPrevPatches.ToUpper() == "YES")
                {
                    MODULA_VERSION = VERSION_HOTFIX;
                }
                else
                {
                    MODULA_VERSION = VERSION_PATCH;
                }

                // A drive-root start-up path such as D:\ already ends in a backslash. Adding one
                // only when it is missing keeps a single separator, e.g. C:\Setup becomes
                // C:\Setup\.
                if (Application.StartupPath.EndsWith(@"\"))
                {
                    PATH_UPTO_EXE = Application.StartupPath;
                    
                }
                else
                {
                    PATH_UPTO_EXE = Application.StartupPath + "\\";
                    
                }
                
                      
            }
            catch (Exception ex)
            {
                // An exception stops the remaining assignments, so fields after the failing line
                // keep their earlier values; the handler's return value becomes the result.
                result = Patch_Misc.Error_Handling(ex, "Constants", "Init_StaticVariables_DependsOn_INI_And_RegValues()");
            }

            return result;
        }

    }
}
