using System.IO;
using System.Windows.Forms;
using Xunit;
using Setup = Patch_Setup;

// Patch_Setup keeps its state in static fields: its tests run one after another.
[Collection("Patch_Setup")]
public class PatchSetupTests
{
    static readonly string PatchContents = Path.Combine(Application.StartupPath, "Patch_Contents");

    public PatchSetupTests()
    {
        // silent mode: errors are logged, not shown
        Setup.Patch_Setup.strSetup_InstTypeArg = Setup.Constants.INST_SILENT_ARG;
    }

    static string Ini(string productInfo)
    {
        return "[ProductInfo]\n" + productInfo +
            "\n[RegistryEntries]\nRegistryKeyPath=SOFTWARE\\Example\\Product\nInstallDirValueName=InstallDir\nInstalledVersion=Version\n";
    }

    const string ProductInfo = "ProductName=Test_Patch\nProductsApplicable=ALL\nRelease=R9\nVersion=2.0.0.0\nRevision=3\nUpdateNo=4\n" +
        "UnInstallExeName=Patch_Setup\nGUICaption=Test Caption\nTimeRequires=1\nAddRemoveDisplayName=Test Patch\nAbsoluteInstallPath=NONE\n" +
        "MediaValidationFileType=TEXT\nRebootRequired=NO\nRebootRequiredDuringUninstall=NO\nDatabaseBackupPromptRequired=NO\n" +
        "AddReleaseTableEntry=NO\nProductType=VMS\nUninstallPreviousPatches=NO\nTakeBackupOfAboutBoxXmlFiles=NO\nPatchesRequired=NONE\n" +
        "ShowWarningMsgForWinUpdates=NO";

    [Fact]
    public void Get_INI_ProdInfo_reads_the_patch_ini_and_fails_on_a_missing_key()
    {
        Directory.CreateDirectory(PatchContents);
        string ini = Path.Combine(PatchContents, "Patch_Install.ini");

        File.WriteAllText(ini, Ini(ProductInfo));
        Assert.Equal(1, Setup.Patch_INI_ProdInfo.Get_INI_ProdInfo());
        Assert.Equal("Test_Patch", Setup.Patch_INI_ProdInfo.strINIProductName);
        Assert.Equal("Test Caption", Setup.Patch_INI_ProdInfo.strINIGUICaption);
        Assert.Equal("2.0.0.0", Setup.Patch_INI_ProdInfo.strINIVersion);
        Assert.Equal("SOFTWARE\\Example\\Product", Setup.Constants.REGKEY_MAXPRO);
        Assert.Equal("InstallDir", Setup.Constants.REGKEY_INSTALLDIR);

        File.WriteAllText(ini, Ini(ProductInfo.Replace("UpdateNo=4\n", "")));
        Assert.Equal(0, Setup.Patch_INI_ProdInfo.Get_INI_ProdInfo());
    }

    [Fact]
    public void Replace_Dir_PlaceHolders_gives_the_install_folder_or_nothing()
    {
        Setup.Patch_RegistryEntries.strReg_ServerInstDir = "/opt/product";
        Setup.Patch_RegistryEntries.strReg_ClientInstDir = Setup.Constants.FAIL_REG;
        string result = null;

        Setup.Patch_Misc.Replace_Dir_PlaceHolders("[SERVER]\\bin\\a.dll", ref result);
        Assert.Equal("/opt/product\\bin\\a.dll", result);

        Setup.Patch_Misc.Replace_Dir_PlaceHolders("[CLIENT]\\bin\\a.dll", ref result);
        Assert.Equal("", result);
    }
}
