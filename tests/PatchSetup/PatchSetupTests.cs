/*
 * xUnit tests of Patch_Setup (aliased as Setup). Some tests call its static members directly after
 * filling the static fields those members read; others run the whole exe through PatchSetupJob and
 * check the files, registry values and tool calls it leaves. Since the code under test keeps
 * static state, each direct test sets the fields it depends on, and the collection runs the tests
 * one at a time. The static constructor gives the in-process Mono registry a folder of its own,
 * and each instance selects silent mode. Where the code still opens a modal dialog, Close_Dialogs
 * shuts it so the call can return.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Setup = Patch_Setup;

// Patch_Setup keeps its state in static fields: its tests run one after another.
[Collection("Patch_Setup")]
public class PatchSetupTests
{
    // where Patch_INI_Info looks: beside the running exe, here the test host
    static readonly string PatchContents = Path.Combine(Application.StartupPath, "Patch_Contents");

    /// <summary>
    /// This runs before the first test instance, so keys the direct tests create under LocalMachine
    /// go to a fresh temp folder and not to any job's Root/registry.
    /// </summary>
    static PatchSetupTests()
    {
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "patch_setup_registry_" + Guid.NewGuid().ToString("N")));
    }

    /// <summary>
    /// xUnit makes a new instance for every test, so silent mode is set again before each one,
    /// whatever a previous test left.
    /// </summary>
    public PatchSetupTests()
    {
        // silent mode: errors are logged, not shown
        Setup.Patch_Setup.strSetup_InstTypeArg = Setup.Constants.INST_SILENT_ARG;
    }

    /// <summary>
    /// Joins a [ProductInfo] section with a fixed [RegistryEntries] section. Its key path and value
    /// names are what Get_INI_ProdInfo is expected to copy into Constants.REGKEY_MAXPRO and
    /// REGKEY_INSTALLDIR.
    /// </summary>
    public static string Ini(string productInfo)
    {
        return "[ProductInfo]\n" + productInfo +
            "\n[RegistryEntries]\nRegistryKeyPath=SOFTWARE\\Example\\Product\nInstallDirValueName=InstallDir\nInstalledVersion=Version\n";
    }

    /// <summary>
    /// A full set of keys with Test_Patch and UpdateNo=4, the two values PatchSetupJob.Patch
    /// replaces. Lines end in \n, so dropping a key means removing "Key=value\n", as the
    /// missing-key test does.
    /// </summary>
    public const string ProductInfo = "ProductName=Test_Patch\nProductsApplicable=ALL\nRelease=R9\nVersion=2.0.0.0\nRevision=3\nUpdateNo=4\n" +
        "UnInstallExeName=Patch_Setup\nGUICaption=Test Caption\nTimeRequires=1\nAddRemoveDisplayName=Test Patch\nAbsoluteInstallPath=NONE\n" +
        "MediaValidationFileType=TEXT\nRebootRequired=NO\nRebootRequiredDuringUninstall=NO\nDatabaseBackupPromptRequired=NO\n" +
        "AddReleaseTableEntry=NO\nProductType=VMS\nUninstallPreviousPatches=NO\nTakeBackupOfAboutBoxXmlFiles=NO\nPatchesRequired=NONE\n" +
        "ShowWarningMsgForWinUpdates=NO";

    [Fact]
    public void Get_INI_ProdInfo_reads_the_patch_ini_and_fails_on_a_missing_key()
    {
        // Get_INI_ProdInfo reads from Application.StartupPath, so the ini is written there and the
        // folder is removed at the end.
        Directory.CreateDirectory(PatchContents);
        string ini = Path.Combine(PatchContents, "Patch_Install.ini");

        File.WriteAllText(ini, Ini(ProductInfo));
        Assert.Equal(1, Setup.Patch_INI_ProdInfo.Get_INI_ProdInfo());
        Assert.Equal("Test_Patch", Setup.Patch_INI_ProdInfo.strINIProductName);
        Assert.Equal("Test Caption", Setup.Patch_INI_ProdInfo.strINIGUICaption);
        Assert.Equal("2.0.0.0", Setup.Patch_INI_ProdInfo.strINIVersion);
        Assert.Equal("SOFTWARE\\Example\\Product", Setup.Constants.REGKEY_MAXPRO);
        Assert.Equal("InstallDir", Setup.Constants.REGKEY_INSTALLDIR);

        // With UpdateNo gone, the read is expected to return 0.
        File.WriteAllText(ini, Ini(ProductInfo.Replace("UpdateNo=4\n", "")));
        Assert.Equal(0, Setup.Patch_INI_ProdInfo.Get_INI_ProdInfo());
        Directory.Delete(PatchContents, true);
    }

    [Fact]
    public void Replace_Dir_PlaceHolders_gives_the_install_folder_or_nothing()
    {
        // The client folder is set to Constants.FAIL_REG, for which an empty result is expected.
        Setup.Patch_RegistryEntries.strReg_ServerInstDir = "/opt/product";
        Setup.Patch_RegistryEntries.strReg_ClientInstDir = Setup.Constants.FAIL_REG;
        string result = null;

        Setup.Patch_Misc.Replace_Dir_PlaceHolders("[SERVER]\\bin\\a.dll", ref result);
        // Only the placeholder is swapped and the backslashes stay: [SERVER]\bin\a.dll becomes
        // /opt/product\bin\a.dll.
        Assert.Equal("/opt/product\\bin\\a.dll", result);

        // result comes in holding the previous path and is expected to be overwritten with "", not
        // left unchanged.
        Setup.Patch_Misc.Replace_Dir_PlaceHolders("[CLIENT]\\bin\\a.dll", ref result);
        Assert.Equal("", result);
    }

    // Closes the dialogs that the code itself shows while the test waits in them
    static Timer Close_Dialogs()
    {
        // A WinForms Timer ticks through the thread's message loop, which a modal dialog keeps
        // running. Every 300 ms it can close whatever modal form is open, and the caller's using
        // disposes it, stopping it.
        Timer timer = new Timer { Interval = 300 };
        timer.Tick += (s, e) =>
        {
            // ToArray takes a copy first, because closing a form removes it from OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                form.Close();
        };
        timer.Start();
        return timer;
    }

    [Fact]
    public void Install_job_replaces_backs_up_copies_registers_and_records_the_patch()
    {
        PatchSetupJob job = new PatchSetupJob();
        // The batch appends its name to tool_calls.log in Root/C, the run's SystemDrive, so
        // ToolCalls shows that it ran.
        string setup = job.Patch("setup", "Test_Patch", "4", "echo install.bat >> \"$SystemDrive/tool_calls.log\"");

        job.Setup(setup, "/is");

        Assert.Equal("patched by Test_Patch", job.Read("product/bin/product.dll"));
        // The backup is expected to hold the product.dll text from product.sh under its [SERVER]
        // path, in the R9_4 folder named by update number 4.
        Assert.Equal("product.dll 1.0.0.0\n", File.ReadAllText(Path.Combine(job.Backup("4"), "[SERVER]/bin/product.dll")));
        Assert.Equal("new of Test_Patch", job.Read("product/bin/patch.dll"));
        Assert.True(Directory.Exists(Path.Combine(job.Product, "lib")));
        Assert.Contains("<File1 FilePath=\"[SERVER]/bin/product.dll\"", File.ReadAllText(Path.Combine(job.Backup("4"), "XML_Old.xml")));
        Assert.Contains("<New_File_Count>2</New_File_Count>", File.ReadAllText(Path.Combine(job.Backup("4"), "XML_New.xml")));
        // The exe and ini are expected in the backup too, which is what lets the uninstall tests
        // run Patch_Setup.exe from Backup("4").
        Assert.True(File.Exists(Path.Combine(job.Backup("4"), "Patch_Setup.exe")));
        Assert.True(File.Exists(Path.Combine(job.Backup("4"), "Patch_Contents/Patch_Install.ini")));
        Assert.Contains("PatchName=\"Test_Patch\"", File.ReadAllText(Path.Combine(job.Npdf, "PatchInfo.xml")));
        // The patch name is expected among the values Mono's file registry keeps for the product
        // key.
        Assert.Contains("<string>Test_Patch</string>", job.Read("registry/LocalMachine/software/example/product/values.xml"));
        // The GAC call is expected to join the install folder and the Actions.xml relative path
        // with a backslash.
        Assert.Contains("gacutil.exe /if " + job.Product + "\\bin\\patch.dll", job.ToolCalls());
        Assert.Contains("install.bat", job.ToolCalls());
    }

    [Fact]
    public void CheckWhetherFileHastobeReplaced_by_overwrite_version_or_date()
    {
        string dir = Path.Combine(Path.GetTempPath(), "patch_setup_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string actions = Path.Combine(dir, "Actions.xml"), existing = Path.Combine(dir, "existing.dll"), text = Path.Combine(dir, "new.txt");
        File.WriteAllText(actions, PatchSetupJob.Actions);
        // This path is static and is read by the method, so it is set before any call.
        Setup.Constants.ACTIONS_FILE_PATH = actions;
        File.WriteAllText(existing, "old");
        File.WriteAllText(text, "new");
        bool replace = false;

        // Overwrite="1" in Actions.xml, whatever the versions and dates
        File.Copy(text, Path.Combine(dir, "product.dll"));
        File.SetLastWriteTime(Path.Combine(dir, "product.dll"), DateTime.Now.AddDays(-1));
        // The new file is named product.dll so that it matches the Overwrite="1" entry in
        // Actions.xml. The method returns 1 and reports its decision through replace.
        Assert.Equal(1, Setup.Patch_Install.CheckWhetherFileHastobeReplaced(existing, Path.Combine(dir, "product.dll"), ref replace));
        Assert.True(replace);

        // a higher file version (xunit.assert.dll 2.x against an unversioned file)
        Setup.Patch_Install.CheckWhetherFileHastobeReplaced(existing, Path.Combine(PatchSetupJob.Bin, "xunit.assert.dll"), ref replace);
        Assert.True(replace);

        // the same version, newer date
        File.SetLastWriteTime(text, DateTime.Now.AddDays(1));
        Setup.Patch_Install.CheckWhetherFileHastobeReplaced(existing, text, ref replace);
        Assert.True(replace);

        // none: the same version, older date
        File.SetLastWriteTime(text, DateTime.Now.AddDays(-2));
        Setup.Patch_Install.CheckWhetherFileHastobeReplaced(existing, text, ref replace);
        Assert.False(replace);
    }

    [Fact]
    public void Create_Old_New_FNC_FileLists_sorts_the_patch_files()
    {
        string dir = Path.Combine(Path.GetTempPath(), "patch_setup_" + Guid.NewGuid().ToString("N"));
        string contents = Path.Combine(dir, "setup/Patch_Contents"), product = Path.Combine(dir, "product");
        Directory.CreateDirectory(Path.Combine(contents, "[SERVER]/bin"));
        Directory.CreateDirectory(Path.Combine(contents, "[CLIENT]"));
        Directory.CreateDirectory(Path.Combine(product, "bin"));
        File.WriteAllText(Path.Combine(contents, "Actions.xml"), PatchSetupJob.Actions);
        File.WriteAllText(Path.Combine(contents, "[SERVER]/bin/product.dll"), "patched");
        File.WriteAllText(Path.Combine(contents, "[SERVER]/bin/patch.dll"), "new");
        // old.txt is also installed but is a day older here, so it is expected in the FNC list and
        // not in Old.
        File.WriteAllText(Path.Combine(contents, "[SERVER]/bin/old.txt"), "older than installed");
        File.SetLastWriteTime(Path.Combine(contents, "[SERVER]/bin/old.txt"), DateTime.Now.AddDays(-1));
        // ClientInstDir is null below, so this [CLIENT] file is expected in none of the lists.
        File.WriteAllText(Path.Combine(contents, "[CLIENT]/shell.dll"), "client not installed");
        File.WriteAllText(Path.Combine(product, "bin/product.dll"), "installed");
        File.WriteAllText(Path.Combine(product, "bin/old.txt"), "installed");
        // Every static path and name the method uses is set here, since earlier tests may have
        // left other values.
        Setup.Constants.PATH_UPTO_EXE = Path.Combine(dir, "setup") + "/";
        Setup.Constants.ACTIONS_FILE_PATH = Path.Combine(contents, "Actions.xml");
        Setup.Constants.PATCH_LOG_PATH = Path.Combine(dir, "logs");
        Setup.Constants.PATCH_OLDFILE_TXT = "Old.txt";
        Setup.Constants.PATCH_NEWFILE_TXT = "New.txt";
        Setup.Constants.PATCH_FNCFILE_TXT = "FNC.txt";
        Setup.Patch_INI_ProdInfo.strINIProductsApplicable = "ALL";
        Setup.Patch_RegistryEntries.strDestinationPath = "/";
        Setup.Patch_RegistryEntries.strReg_ServerInstDir = product;
        Setup.Patch_RegistryEntries.strReg_ClientInstDir = null;
        Setup.Patch_Setup.objTemplate = new Setup.Patch_Template();

        Assert.Equal(1, new Setup.Patch_Install().Create_Old_New_FNC_FileLists());

        // Expected sorting: a file the product has and that gets replaced goes in Old, a file it
        // lacks goes in New, and a file present but not replaced goes in FNC; the paths keep the
        // [SERVER] placeholder.
        Assert.Equal(new[] { "[SERVER]/bin/product.dll" }, File.ReadAllLines(Path.Combine(dir, "logs/Old.txt")));
        Assert.Equal(new[] { "[SERVER]/bin/patch.dll" }, File.ReadAllLines(Path.Combine(dir, "logs/New.txt")));
        Assert.Equal(new[] { "[SERVER]/bin/old.txt" }, File.ReadAllLines(Path.Combine(dir, "logs/FNC.txt")));
    }

    [Fact]
    public void CheckWhetherReqPatchesInstalled_refuses_while_a_required_patch_is_missing()
    {
        Setup.Constants.REGKEY_MAXPRO = "SOFTWARE\\Example\\Required";
        // Both names, separated by ';', have to be found in PatchesInstalled.
        Setup.Patch_INI_ProdInfo.strINIPatchesRequired = "Patch_A;Patch_B";
        RegistryKey key = Registry.LocalMachine.CreateSubKey(Setup.Constants.REGKEY_MAXPRO);

        key.SetValue("PatchesInstalled", new[] { "Patch_A" }, RegistryValueKind.MultiString);
        // With only Patch_A, 0 is expected, and any dialog it opens is closed by Close_Dialogs.
        using (Close_Dialogs())
            Assert.Equal(0, Setup.Patch_Install.CheckWhetherReqPatchesInstalled());

        // Mono's registry ends every writable handle of a key when the method closes its own
        key = Registry.LocalMachine.CreateSubKey(Setup.Constants.REGKEY_MAXPRO);
        key.SetValue("PatchesInstalled", new[] { "Patch_A", "Patch_B" }, RegistryValueKind.MultiString);
        // With both names present, 1 is expected.
        Assert.Equal(1, Setup.Patch_Install.CheckWhetherReqPatchesInstalled());
    }

    static void Assert_Product_As_Before(PatchSetupJob job)
    {
        Assert.Equal("product.dll 1.0.0.0\n", job.Read("product/bin/product.dll"));
        Assert.False(File.Exists(Path.Combine(job.Product, "bin/patch.dll")));
        Assert.False(Directory.Exists(Path.Combine(job.Product, "lib")));
    }

    [Fact]
    public void Uninstall_job_puts_the_product_back_after_a_silent_install()
    {
        PatchSetupJob job = new PatchSetupJob();
        // exit 0 lets install.bat succeed, so the install completes before the uninstall.
        job.Setup(job.Patch("setup", "Test_Patch", "4", "exit 0"), "/is");

        // The uninstall runs from the backup folder, using the Patch_Setup.exe and ini the install
        // copied there.
        job.Setup(job.Backup("4"), "/us");

        Assert_Product_As_Before(job);
        Assert.DoesNotContain("Test_Patch", File.ReadAllText(Path.Combine(job.Npdf, "PatchInfo.xml")));
        Assert.DoesNotContain("<string>Test_Patch</string>", job.Read("registry/LocalMachine/software/example/product/values.xml"));
        Assert.False(File.Exists(Path.Combine(job.Backup("4"), "XML_Old.xml")));
    }

    [Fact]
    public void Failed_install_is_rolled_back()
    {
        PatchSetupJob job = new PatchSetupJob();

        // exit 1 makes install.bat fail, after which the files should be back as before and no
        // PatchInfo.xml should be written.
        job.Setup(job.Patch("setup", "Test_Patch", "4", "exit 1"), "/is");

        Assert_Product_As_Before(job);
        Assert.False(File.Exists(Path.Combine(job.Npdf, "PatchInfo.xml")));
    }

    [Fact]
    public void Failed_copy_of_a_busy_file_is_rolled_back_and_the_services_started_again()
    {
        PatchSetupJob job = new PatchSetupJob();
        string setup = job.Patch("setup", "Test_Patch", "4", "exit 0");
        // a program of the product, running while the patch replaces it (after product.dll): its copy fails
        Directory.CreateDirectory(Path.Combine(job.Product, "bin/sub"));
        // /bin/sleep copied in and started with 60 keeps this file executing through the run. On
        // Linux, writing over a running executable fails as busy, so the patch's copy onto it is
        // expected to fail.
        File.Copy("/bin/sleep", Path.Combine(job.Product, "bin/sub/tool"));
        Directory.CreateDirectory(Path.Combine(setup, "Patch_Contents/[SERVER]/bin/sub"));
        File.WriteAllText(Path.Combine(setup, "Patch_Contents/[SERVER]/bin/sub/tool"), "patched tool");

        using (System.Diagnostics.Process tool = System.Diagnostics.Process.Start(Path.Combine(job.Product, "bin/sub/tool"), "60"))
        {
            job.Setup(setup, "/is");
            // The tool is killed after the run so the sleep does not outlast the test.
            tool.Kill();
        }

        Assert_Product_As_Before(job);
        // The R9_4 install log is expected to show that Start_Services ran during the rollback.
        Assert.Contains("Patch_Services -> Start_Services()", job.Read("C/MaxproVMSLogs/NPDF/Logs/R9_4/R9_4_Install.log"));
    }

    [Fact]
    public void Failed_uninstall_starts_the_services_again()
    {
        PatchSetupJob job = new PatchSetupJob();
        string setup = job.Patch("setup", "Test_Patch", "4", "exit 0");
        // Adds an uninstall batch section to this patch's Actions.xml; the batch below exits 1, so
        // the uninstall fails.
        File.WriteAllText(Path.Combine(setup, "Patch_Contents/Actions.xml"), PatchSetupJob.Actions.Replace("</MMPatchInstallation>", "<BatchUnInstallScripts>" +
            "<BatchFile Name=\"uninstall.bat\" RegistryKeyToCheck=\"\" RegistryValueToCheck=\"\" RegistryValueToCompare=\"\" Parameters=\"\" /></BatchUnInstallScripts></MMPatchInstallation>"));
        Directory.CreateDirectory(Path.Combine(setup, "Execute_Bat/Bat_UnInstall"));
        File.WriteAllText(Path.Combine(setup, "Execute_Bat/Bat_UnInstall/uninstall.bat"), "#!/bin/sh\nexit 1\n");
        // This is waited on so the file is executable before the install runs.
        System.Diagnostics.Process.Start("/bin/chmod", "+x " + Path.Combine(setup, "Execute_Bat/Bat_UnInstall/uninstall.bat")).WaitForExit();
        job.Setup(setup, "/is");

        job.Setup(job.Backup("4"), "/us");

        Assert.Contains("Patch_Services -> Start_Services()", job.Read("C/MaxproVMSLogs/NPDF/Logs/R9_4/R9_4_UnInstall.log"));
    }

    [Fact]
    public void Create_Old_New_FNC_FileLists_fails_without_its_log_folder()
    {
        // This is a fresh name that is never created, so the log folder is absent and 0 is
        // expected.
        Setup.Constants.PATCH_LOG_PATH = Path.Combine(Path.GetTempPath(), "patch_setup_" + Guid.NewGuid().ToString("N"));
        Setup.Patch_RegistryEntries.strDestinationPath = "/";

        Assert.Equal(0, new Setup.Patch_Install().Create_Old_New_FNC_FileLists());
    }

    [Fact]
    public void Read_puts_the_install_folders_under_the_system_drive_when_no_install_dir_value_is_named()
    {
        Setup.Constants.REGKEY_MAXPRO = "SOFTWARE\\Example\\SystemDrive";
        Registry.LocalMachine.CreateSubKey(Setup.Constants.REGKEY_MAXPRO).Close();
        // NONE for the install-dir value, the version and the absolute path, with product type
        // VMS, selects the case the test name describes.
        Setup.Constants.REGKEY_INSTALLDIR = "NONE";
        Setup.Constants.REGKEY_PRODUCTVERSION = "NONE";
        Setup.Patch_INI_ProdInfo.strINIAbsoluteInstallPath = "NONE";
        Setup.Patch_INI_ProdInfo.strINIProductType = "VMS";

        Assert.Equal(1, Setup.Patch_RegistryEntries.Read());
        // The expected value is SystemDrive, or C: when it is unset, followed by \NPDF; for
        // example, C:\NPDF.
        Assert.Equal((Environment.GetEnvironmentVariable("SystemDrive") ?? "C:") + "\\NPDF", Setup.Patch_RegistryEntries.strReg_ServerInstDir);
    }

    [Fact]
    public void CheckWhetherlatestPatchisUninstalling_refuses_an_older_patch()
    {
        string dir = Path.Combine(Path.GetTempPath(), "patch_setup_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // Patch_2 is the latest by InstalledOn, one hour after Patch_1.
        File.WriteAllText(Path.Combine(dir, "PatchInfo.xml"), "<Patch_Info><Patches>" +
            "<Patch PatchName=\"Patch_1\" InstalledOn=\"" + DateTime.Now.AddHours(-1) + "\" />" +
            "<Patch PatchName=\"Patch_2\" InstalledOn=\"" + DateTime.Now + "\" /></Patches></Patch_Info>");
        Setup.Constants.NPDF_LOG_PATH = dir;
        Setup.Constants.MODULA_VERSION = Setup.Constants.VERSION_PATCH;

        Setup.Patch_INI_ProdInfo.strINIProductName = "Patch_1";
        // Uninstalling Patch_1 while the later Patch_2 is recorded is expected to be refused with
        // 0.
        using (Close_Dialogs())
            Assert.Equal(0, new Setup.Patch_Uninstall().CheckWhetherlatestPatchisUninstalling());

        Setup.Patch_INI_ProdInfo.strINIProductName = "Patch_2";
        // The latest patch may be uninstalled, so 1 is expected.
        Assert.Equal(1, new Setup.Patch_Uninstall().CheckWhetherlatestPatchisUninstalling());
    }

    [Fact]
    public void Install_job_runs_each_batch_and_regasm_entry_with_its_own_attributes()
    {
        PatchSetupJob job = new PatchSetupJob();
        // "$@" adds each entry's Parameters to its log line, so the batch runs can be told apart.
        string setup = job.Patch("setup", "Test_Patch", "4", "echo install.bat \"$@\" >> \"$SystemDrive/tool_calls.log\"");
        // entries that leave out an optional attribute, and a check of a DWORD value: the OldFileCount 0 of the install's restart key
        File.WriteAllText(Path.Combine(setup, "Patch_Contents/Actions.xml"), "<MMPatchInstallation><FileHandling>" +
            "<File Name=\"product.dll\" RelativePath=\"[SERVER]\\bin\" Regasm=\"1\" DotNetVersion=\"v4.0.30319\" />" +
            "<File Name=\"patch.dll\" RelativePath=\"[SERVER]\\bin\" Regasm=\"1\" DotNetVersion=\"v4.0.30319\" RegasmParameters=\"/codebase\" />" +
            "</FileHandling><BatchInstallScripts><BatchFile Name=\"install.bat\" />" +
            "<BatchFile Name=\"install.bat\" RegistryKeyToCheck=\"SOFTWARE\\Example\\Product\\Patch\\Install\\R9_4\" RegistryValueToCheck=\"OldFileCount\" RegistryValueToCompare=\"0\" Parameters=\"skipped\" />" +
            "<BatchFile Name=\"install.bat\" Parameters=\"last\" /></BatchInstallScripts></MMPatchInstallation>");

        job.Setup(setup, "/is");

        // regasm is expected to get /s after any RegasmParameters and before the path. The first
        // and last batch entries run, and the entry whose check compares OldFileCount with 0 is
        // expected not to run.
        Assert.Equal(new[] { "regasm.exe /s " + job.Product + "\\bin\\product.dll", "regasm.exe /codebase /s " + job.Product + "\\bin\\patch.dll",
            "install.bat", "install.bat last" }, job.ToolCalls());
    }

    [Fact]
    public void Shell_Execute_runs_the_program_in_the_given_folder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "patch_setup_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);

        // 1 is expected, and the pwd written to the file shows that the working folder was dir.
        Assert.Equal(1, new Setup.Patch_Misc().Shell_Execute("/bin/sh", "-c \"pwd > pwd.txt\"", dir));

        Assert.Equal(dir + "\n", File.ReadAllText(Path.Combine(dir, "pwd.txt")));
    }
}
