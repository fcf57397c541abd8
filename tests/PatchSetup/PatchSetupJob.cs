/*
 * Builds a throwaway folder under the temp path for each test, holding a product installed by
 * product.sh and any number of patch folders, then runs Patch_Setup.exe from such a folder under
 * Mono and reads back what it left. The constructor must come first: it creates Root/C and runs
 * product.sh with the registry key and the product folder. Patch lays out a patch folder with its
 * own copy of the exe, the ini, Actions.xml, payload files, a gacutil.exe and install.bat. Setup
 * runs that exe, and Read, Backup and ToolCalls inspect files under Root afterwards. Every child
 * process gets the environment set in Run, so SystemDrive, the Mono registry and PATH all point
 * inside Root or the Stubs folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

// A patch folder and an installed product of a test's own, in a fresh folder, and the runs of
// Patch_Setup.exe on them with the settings that stand in for Windows (see README).
class PatchSetupJob
{
    /// <summary>
    /// This is the folder of the test assembly; Patch copies Patch_Setup.exe from here, so the exe
    /// has to be built beside the tests.
    /// </summary>
    public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
    /// <summary>
    /// Four levels up from Bin, then stubs/PatchSetup; it holds product.sh, tool.sh and the bin and
    /// windir folders that Run puts on PATH and in windir.
    /// </summary>
    static readonly string Stubs = Path.GetFullPath(Path.Combine(Bin, "../../../../stubs/PatchSetup"));
    public readonly string Root = Path.Combine(Path.GetTempPath(), "patch_setup_" + Guid.NewGuid().ToString("N"));
    public string Product { get { return Path.Combine(Root, "product"); } }
    /// <summary>
    /// Root/C is what Run passes as SystemDrive, so this is where the tests expect the exe's NPDF
    /// folder with its logs, backups and PatchInfo.xml.
    /// </summary>
    public string Npdf { get { return Path.Combine(Root, "C/MaxproVMSLogs/NPDF"); } }

    /// <summary>
    /// These actions are shared with the tests: product.dll is overwritten whatever its version
    /// (Overwrite=1), patch.dll under [SERVER]\bin goes to the GAC for the given runtime, and
    /// install.bat runs with empty registry-check attributes.
    /// </summary>
    public const string Actions = "<MMPatchInstallation><FileHandling><File Name=\"product.dll\" Overwrite=\"1\" />" +
        "<File Name=\"patch.dll\" RelativePath=\"[SERVER]\\bin\" Gac=\"1\" DotNetVersion=\"v4.0.30319\" /></FileHandling>" +
        "<BatchInstallScripts><BatchFile Name=\"install.bat\" RegistryKeyToCheck=\"\" RegistryValueToCheck=\"\" RegistryValueToCompare=\"\" Parameters=\"\" />" +
        "</BatchInstallScripts></MMPatchInstallation>";

    public PatchSetupJob()
    {
        // Root/C must exist before product.sh runs, because Run points SystemDrive at it.
        Directory.CreateDirectory(Path.Combine(Root, "C"));
        Run("/bin/sh", Stubs + "/product.sh 'SOFTWARE\\Example\\Product' " + Product);
    }

    // A patch beside its own copy of Patch_Setup.exe: product.dll changed, bin/patch.dll and lib/ new
    public string Patch(string name, string productName, string updateNo, string installBat)
    {
        // Builds the folders the tests expect Patch_Setup.exe to read beside itself:
        // Patch_Contents with the ini, Actions.xml and the [SERVER] payload, Gacutil, and
        // Execute_Bat/Bat_Install.
        string setup = Path.Combine(Root, name);
        string contents = Path.Combine(setup, "Patch_Contents");
        Directory.CreateDirectory(Path.Combine(contents, "[SERVER]/bin"));
        Directory.CreateDirectory(Path.Combine(contents, "[SERVER]/lib"));
        Directory.CreateDirectory(Path.Combine(setup, "Gacutil"));
        Directory.CreateDirectory(Path.Combine(setup, "Execute_Bat/Bat_Install"));
        File.Copy(Path.Combine(Bin, "Patch_Setup.exe"), Path.Combine(setup, "Patch_Setup.exe"));
        // tool.sh is copied in as gacutil.exe, so the GAC step runs a script whose calls ToolCalls
        // reads back later.
        File.Copy(Stubs + "/tool.sh", Path.Combine(setup, "Gacutil/gacutil.exe"));
        // Starts from the tests' ProductInfo and swaps in the name and update number. For example,
        // "Test_Patch" with "4" leaves it unchanged, and that update number also names the backup
        // folder R9_4.
        File.WriteAllText(Path.Combine(contents, "Patch_Install.ini"), PatchSetupTests.Ini(PatchSetupTests.ProductInfo
            .Replace("Test_Patch", productName).Replace("UpdateNo=4", "UpdateNo=" + updateNo)));
        File.WriteAllText(Path.Combine(contents, "Actions.xml"), Actions);
        File.WriteAllText(Path.Combine(contents, "[SERVER]/bin/product.dll"), "patched by " + productName);
        File.WriteAllText(Path.Combine(contents, "[SERVER]/bin/patch.dll"), "new of " + productName);
        string bat = Path.Combine(setup, "Execute_Bat/Bat_Install/install.bat");
        // The shebang lets the .bat run directly on this system, and the chmod below makes it and
        // gacutil.exe executable.
        File.WriteAllText(bat, "#!/bin/sh\n" + installBat + "\n");
        Run("/bin/chmod", "+x " + bat + " " + Path.Combine(setup, "Gacutil/gacutil.exe"));
        return setup;
    }

    public string Backup(string updateNo) { return Path.Combine(Npdf, "Backup/R9_" + updateNo); }

    // Runs Patch_Setup.exe with the argument; a run that does not end within a minute fails the test
    public void Setup(string folder, string argument)
    {
        // The argument is a switch such as /is or /us, as the tests pass it.
        Run("mono", Path.Combine(folder, "Patch_Setup.exe") + " " + argument);
    }

    void Run(string file, string args)
    {
        // UseShellExecute has to be false for EnvironmentVariables to reach the child.
        ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false };
        // MONO_IOMAP=all makes Mono accept backslashes and ignore case in paths, so Windows-style
        // paths in the exe resolve.
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        info.EnvironmentVariables["SystemDrive"] = Path.Combine(Root, "C");
        // Mono keeps its registry as files under this folder, which is why the tests read
        // registry/LocalMachine/.../values.xml under Root.
        info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
        info.EnvironmentVariables["windir"] = Stubs + "/windir";
        // The Stubs bin folder is put first, so its commands are found before any of the system's.
        info.EnvironmentVariables["PATH"] = Stubs + "/bin:" + Environment.GetEnvironmentVariable("PATH");
        using (Process process = Process.Start(info))
        {
            // The wait is 60000 ms, and the exe is killed before the throw so a hung run does not
            // outlive the test.
            if (!process.WaitForExit(60000))
            {
                process.Kill();
                throw new TimeoutException(file + " " + args + " did not end (a dialog?)");
            }
        }
    }

    public string Read(string relative) { return File.ReadAllText(Path.Combine(Root, relative)); }

    public string[] ToolCalls()
    {
        string log = Path.Combine(Root, "C/tool_calls.log");
        // Lines starting with sc.exe are dropped, leaving gacutil, regasm and batch calls to
        // compare; with no log, the result is an empty array.
        return File.Exists(log) ? File.ReadAllLines(log).Where(l => !l.StartsWith("sc.exe")).ToArray() : new string[0];
    }
}
