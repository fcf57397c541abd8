using System;
using System.IO;
using System.Xml;

namespace Patch_Setup
{
    /// <summary>
    /// Registers and unregisters the files listed in Actions.xml through the GAC, regasm and
    /// regsvr32, and gathers the file lists from the product INI files. Each method returns a
    /// status code, and exceptions are passed to Patch_Misc.Error_Handling.
    /// </summary>
    public class Patch_File_Handling
    {
        public static string strINIPath;
        /// <summary>
        /// Shared by all callers and only ever appended to here, so reading the INI files twice
        /// repeats their lines.
        /// </summary>
        public static string strININewFileList = "";

        private Patch_Misc objPatchMisc = new Patch_Misc();

        /// <summary>
        /// For each File marked Gac=1, looks up RelativePath\Name first in OldFilesList, then in
        /// NewFilesList. On install, a new file is added to the GAC and an existing one is removed
        /// and added again. Any other InstallType re-registers old files and removes new ones.
        /// </summary>
        public int Get_GacInfo(string[] OldFilesList, string[] NewFilesList, string InstallType)
        {

            int retVal = Constants.STATE_SUCCESS;
            int nCounter = 0;
            int nFileCount = 0;
            int nBarValue = 0;
            string currFileName = null;
            string strFullPath = null;
            bool bIfNewFile = false;
            bool bIfFileMatches = false;
            FileInfo objFileInfo = null;
            XmlDocument objXmlDoc = new XmlDocument();
            XmlNodeList nodeGacfiles = null;
            XmlNodeList nodeGacRelPath = null;
            XmlNodeList nodeGacfileVer = null;

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\t\t Patch_File_Handling -> Get_GacInfo()");

            try
            {
                if (retVal == Constants.STATE_SUCCESS)
                // check file exists
                {
                    Patch_LogFile.Write("\t\tOpening Actions.xml File - " + Constants.ACTIONS_FILE_PATH);
                    objFileInfo = new FileInfo(Constants.ACTIONS_FILE_PATH);
                    // A missing Actions.xml is only logged, and the method still returns success.
                    if (objFileInfo.Exists)
                    {
                        objXmlDoc.Load(objFileInfo.FullName);

                        // The three lists are read in step by the same index, so every File with
                        // Gac=1 needs Name, RelativePath and DotNetVersion. A File lacking one
                        // shifts later entries onto other Files or runs past the end. The XPath
                        // test is numeric, so Gac="1" and Gac="1.0" both match.
                        nodeGacfiles = objXmlDoc.SelectNodes("/MMPatchInstallation/FileHandling/File[@Gac=1]/@Name");
                        nodeGacRelPath = objXmlDoc.SelectNodes("/MMPatchInstallation/FileHandling/File[@Gac=1]/@RelativePath");
                        nodeGacfileVer = objXmlDoc.SelectNodes("/MMPatchInstallation/FileHandling/File[@Gac=1]/@DotNetVersion");

                        Patch_LogFile.Write("\t\tNo of GAC entries :" + nodeGacfiles.Count.ToString());
                        if (nodeGacfiles.Count > 0)
                        {
                            // nFileCount is used as a divisor below, so it must come back nonzero.
                            // A zero would throw and end the run through the catch.
                            ProgressBar.ProgressBar_Tab(ref nFileCount, nodeGacfiles.Count);
                            ProgressBar.Initialize_ProgressBar(nodeGacfiles.Count);

                            // The loop stops as soon as one step fails, and later files are left
                            // untouched.
                            for (nCounter = 0; nCounter < nodeGacfiles.Count && retVal == Constants.STATE_SUCCESS; nCounter++)
                            {
                                // The bar advances by nFileCount only on every nFileCount-th file.
                                // With nFileCount 3, files 0, 3 and 6 move it and the rest pass 0.
                                if ((nCounter % nFileCount) == 0)
                                    ProgressBar.Increament_ProgressBar(nFileCount, nodeGacfiles[nCounter].Value, "Registering to GAC");
                                else
                                    ProgressBar.Increament_ProgressBar(0, nodeGacfiles[nCounter].Value, "Registering to GAC");

                                Patch_LogFile.Write("\t\tFile name :" + nodeGacfiles[nCounter].Value);
                                Patch_LogFile.Write("\t\tDotNet Version :" + nodeGacfileVer[nCounter].Value);
                                Patch_LogFile.Write("\t\tRelative Path :" + nodeGacRelPath[nCounter].Value);

                                // Reset for each file so that a match from the previous file
                                // cannot carry over.
                                bIfFileMatches = false;
                                // Builds the key compared against the lists: RelativePath "bin"
                                // and Name "a.dll" give "bin\a.dll". The comparison is exact and
                                // case-sensitive. Each list must hold a null after its last entry.
                                // The scan stops there, and an array without one runs past its end
                                // and throws.
                                for (nBarValue = 0, currFileName = nodeGacRelPath[nCounter].Value + "\\" + nodeGacfiles[nCounter].Value;
                                OldFilesList[nBarValue] != null; nBarValue++)
                                {
                                    if (OldFilesList[nBarValue] == currFileName)
                                    {
                                        // Both branches pass a string equal to currFileName, since
                                        // the match has just compared the two.
                                        if (nodeGacRelPath[nCounter].Value == null)
                                            Patch_Misc.Replace_Dir_PlaceHolders(OldFilesList[nBarValue], ref strFullPath);
                                        else
                                            Patch_Misc.Replace_Dir_PlaceHolders(currFileName, ref strFullPath);
                                        Patch_LogFile.Write("\t\tFull Path :" + strFullPath);
                                        bIfNewFile = false;
                                        bIfFileMatches = true;
                                        break;
                                    }
                                    continue;
                                }
                                // The new list is searched only when the old list gave no match,
                                // so a name found in both lists counts as an old file.
                                for (nBarValue = 0; bIfFileMatches != true && NewFilesList[nBarValue] != null; nBarValue++)
                                {
                                    if (NewFilesList[nBarValue] == currFileName)
                                    {
                                        if (nodeGacRelPath[nCounter].Value == null)
                                            Patch_Misc.Replace_Dir_PlaceHolders(NewFilesList[nBarValue], ref strFullPath);
                                        else
                                            Patch_Misc.Replace_Dir_PlaceHolders(currFileName, ref strFullPath);
                                        Patch_LogFile.Write("\t\tFull Path :" + strFullPath);
                                        bIfNewFile = true;
                                        bIfFileMatches = true;
                                        break;
                                    }
                                    continue;
                                }
                                if (bIfFileMatches)
                                {
                                    if (System.IO.File.Exists(strFullPath))
                                    {
                                        // Only the exact string "install" takes this branch. Any
                                        // other value, including null, takes the uninstall path.
                                        if (InstallType == "install")
                                        {
                                            if (bIfNewFile)
                                            {

                                                retVal = GAC_Install.AddAssemblyToGAC(strFullPath);   //AddAssemblyToGAC				

                                            }
                                            else
                                            {
                                                // For a file that already existed, the old assembly
                                                // is removed before the new one is added. Only the
                                                // add's result is kept, so the step succeeds or
                                                // fails on the add alone.
                                                retVal = GAC_Install.RemoveAssemblyFromGAC(strFullPath, nodeGacfileVer[nCounter].Value);
                                                retVal = GAC_Install.AddAssemblyToGAC(strFullPath);   //AddAssemblyToGAC
                                            }
                                            if (retVal == Constants.STATE_SUCCESS)
                                                Patch_LogFile.Write("\t\tGAC - Registration finished for " + strFullPath);
                                            else
                                                break;
                                        }
                                        else
                                        {
                                            // A file that existed before the patch is registered
                                            // again; a file the patch added is only removed.
                                            if (!bIfNewFile)
                                            {
                                                retVal = GAC_Install.RemoveAssemblyFromGAC(strFullPath, nodeGacfileVer[nCounter].Value);
                                                retVal = GAC_Install.AddAssemblyToGAC(strFullPath);   //AddAssemblyToGAC
                                                if (retVal == Constants.STATE_SUCCESS)
                                                    Patch_LogFile.Write("\t\tGAC - Registration finished for restored file" + strFullPath);
                                                else
                                                    break;
                                            }
                                            else
                                            {
                                                retVal = GAC_Install.RemoveAssemblyFromGAC(strFullPath, nodeGacfileVer[nCounter].Value);
                                                if (retVal == Constants.STATE_SUCCESS)
                                                    Patch_LogFile.Write("\t\tGAC - UnRegistration finished for " + strFullPath);
                                                else
                                                    break;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // A matched file that is not on disk stops the whole run
                                        // with a failure, after a modal message box.
                                        retVal = Constants.STATE_FAILURE;
                                        System.Windows.Forms.MessageBox.Show(strFullPath + " file not exists", Patch_Setup.MSG_CAPTION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                        break;
                                    }
                                }
                                else
                                {
                                    // A file in neither list is skipped and does not change the
                                    // status.
                                    Patch_LogFile.Write("\t\t" + nodeGacfiles[nCounter].Value + " not present in new and old files list");
                                }
                            }
                        }
                        else
                        {
                            Patch_LogFile.Write("\t\tNo GAC files");
                        }

                    }
                    else
                    {
                        Patch_LogFile.Write("\t\tFile Not Exists - " + Constants.ACTIONS_FILE_PATH);
                    }
                }
            }

            catch (Exception e)
            {
                // Error Handling
                retVal = Patch_Misc.Error_Handling(e, "Patch_File_Handling", "Get_GacInfo()");
            }
            return retVal;
        }

        /// <summary>
        /// Uses the same matching and flow as Get_GacInfo, but each matched file is passed to the
        /// regasm.exe in the framework folder named by its DotNetVersion.
        /// </summary>
        public int Get_RegasmInfo(string[] OldFilesList, string[] NewFilesList, string InstallType)
        {
            int retVal = Constants.STATE_SUCCESS;
            int nCounter = 0;
            int nFileCount = 0;
            int nBarValue = 0;
            string strWinDir = null;
            string strRegasmPara = null;
            string strFullPath = null;
            string currFileName = null;
            bool bIfNewFile = false;
            bool bIfFileMatches = false;
            FileInfo objFileInfo = null;
            XmlDocument objXmlDoc = new XmlDocument();
            XmlNodeList nodeRegfiles = null;
            XmlNodeList nodeRegRelPath = null;
            XmlNodeList nodeRegfileVer = null;
            XmlNodeList nodeRegasmPara = null;


            Patch_LogFile.Write("");
            Patch_LogFile.Write("\t\t Patch_File_Handling -> Get_RegasmInfo()");

            try
            {
                if (retVal == Constants.STATE_SUCCESS)
                // check file exists
                {
                    Patch_LogFile.Write("\t\tOpening Actions.xml File - " + Constants.ACTIONS_FILE_PATH);
                    objFileInfo = new FileInfo(Constants.ACTIONS_FILE_PATH);
                    if (objFileInfo.Exists)
                    {
                        objXmlDoc.Load(objFileInfo.FullName);

                        // Name, RelativePath, DotNetVersion and the parameter list are indexed
                        // together, so each File with Regasm=1 needs the first three attributes.
                        nodeRegfiles = objXmlDoc.SelectNodes("/MMPatchInstallation/FileHandling/File[@Regasm=1]/@Name");
                        nodeRegRelPath = objXmlDoc.SelectNodes("/MMPatchInstallation/FileHandling/File[@Regasm=1]/@RelativePath");
                        nodeRegfileVer = objXmlDoc.SelectNodes("/MMPatchInstallation/FileHandling/File[@Regasm=1]/@DotNetVersion");
                        // one node per File: its RegasmParameters, or the File itself (Value null) where they are left out
                        nodeRegasmPara = objXmlDoc.SelectNodes("/MMPatchInstallation/FileHandling/File[@Regasm=1]/@RegasmParameters | /MMPatchInstallation/FileHandling/File[@Regasm=1][not(@RegasmParameters)]");

                        Patch_LogFile.Write("\t\tNo of REGASM entries  :" + nodeRegfiles.Count.ToString());
                        if (nodeRegfiles.Count > 0)
                        {
                            ProgressBar.ProgressBar_Tab(ref nFileCount, nodeRegfiles.Count);
                            ProgressBar.Initialize_ProgressBar(nodeRegfiles.Count);

                            for (nCounter = 0; nCounter < nodeRegfiles.Count && retVal == Constants.STATE_SUCCESS; nCounter++)
                            {

                                if ((nCounter % nFileCount) == 0)
                                    ProgressBar.Increament_ProgressBar(nFileCount, nodeRegfiles[nCounter].Value, "REGASM Registration");
                                else
                                    ProgressBar.Increament_ProgressBar(0, nodeRegfiles[nCounter].Value, "REGASM Registration");

                                Patch_LogFile.Write("\t\tFile name :" + nodeRegfiles[nCounter].Value);
                                Patch_LogFile.Write("\t\tDotNet Version :" + nodeRegfileVer[nCounter].Value);
                                Patch_LogFile.Write("\t\tRelative Path :" + nodeRegRelPath[nCounter].Value);
                                // For a File without RegasmParameters the node is the element
                                // itself, whose Value is null. Concatenating null gives "", so the
                                // arguments start with " /s". With "/codebase" they become
                                // /codebase /s followed by the quoted path.
                                strRegasmPara = nodeRegasmPara[nCounter].Value;
                                if (nodeRegasmPara[nCounter].Value != null)
                                {
                                    Patch_LogFile.Write("\t\tRegasm Parameters :" + nodeRegasmPara[nCounter].Value);
                                }

                                bIfFileMatches = false;
                                for (nBarValue = 0, currFileName = nodeRegRelPath[nCounter].Value + "\\" + nodeRegfiles[nCounter].Value;
                                OldFilesList[nBarValue] != null; nBarValue++)
                                {
                                    if (OldFilesList[nBarValue] == currFileName)
                                    {
                                        if (nodeRegRelPath[nCounter].Value == null)
                                            Patch_Misc.Replace_Dir_PlaceHolders(OldFilesList[nBarValue], ref strFullPath);
                                        else
                                            Patch_Misc.Replace_Dir_PlaceHolders(currFileName, ref strFullPath);
                                        Patch_LogFile.Write("\t\tFull Path : " + strFullPath);
                                        bIfNewFile = false;
                                        bIfFileMatches = true;
                                        break;
                                    }
                                    continue;
                                }
                                for (nBarValue = 0; bIfFileMatches != true && NewFilesList[nBarValue] != null; nBarValue++)
                                {
                                    if (NewFilesList[nBarValue] == currFileName)
                                    {
                                        if (nodeRegRelPath[nCounter].Value == null)
                                            Patch_Misc.Replace_Dir_PlaceHolders(NewFilesList[nBarValue], ref strFullPath);
                                        else
                                            Patch_Misc.Replace_Dir_PlaceHolders(currFileName, ref strFullPath);
                                        Patch_LogFile.Write("\t\tFullPath : " + strFullPath);
                                        bIfNewFile = true;
                                        bIfFileMatches = true;
                                        break;
                                    }
                                    continue;
                                }
                                if (bIfFileMatches)
                                {
                                    // Check file exists
                                    if (System.IO.File.Exists(strFullPath))
                                    {
                                        strWinDir = Environment.GetEnvironmentVariable("windir");

                                        if (InstallType == "install")
                                        {
                                            // The tool path is built from windir and
                                            // DotNetVersion: windir C:\Windows and DotNetVersion
                                            // v4.0.30319 give
                                            // C:\Windows\Microsoft.NET\Framework\v4.0.30319\regasm.exe.
                                            // On install, every matched file is registered,
                                            // whether old or new.
                                            retVal = objPatchMisc.Shell_Execute(strWinDir + "\\Microsoft.NET\\Framework\\" + nodeRegfileVer[nCounter].Value + "\\regasm.exe", strRegasmPara + " /s " + "\"" + strFullPath + "\"", "");
                                            if (retVal == Constants.STATE_SUCCESS)
                                                Patch_LogFile.Write("\t\tREGASM - Registration finished for " + strFullPath);
                                            else
                                                break;
                                        }
                                        else
                                        {
                                            if (!bIfNewFile)
                                            {
                                                retVal = objPatchMisc.Shell_Execute(strWinDir + "\\Microsoft.NET\\Framework\\" + nodeRegfileVer[nCounter].Value + "\\regasm.exe", strRegasmPara + " /s " + "\"" + strFullPath + "\"", "");
                                                if (retVal == Constants.STATE_SUCCESS)
                                                    Patch_LogFile.Write("\t\tREGASM - Registration finished for restored file" + strFullPath);
                                                else
                                                    break;
                                            }
                                            else
                                            {
                                                // Unregistering a file the patch added passes only
                                                // /u and /s, without the file's RegasmParameters.
                                                retVal = objPatchMisc.Shell_Execute(strWinDir + "\\Microsoft.NET\\Framework\\" + nodeRegfileVer[nCounter].Value + "\\regasm.exe", "/u /s " + "\"" + strFullPath + "\"", "");
                                                if (retVal == Constants.STATE_SUCCESS)
                                                    Patch_LogFile.Write("\t\tREGASM - UnRegistration finished for " + strFullPath);
                                                else
                                                    break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        retVal = Constants.STATE_FAILURE;
                                        System.Windows.Forms.MessageBox.Show(strFullPath + " file not exists", Patch_Setup.MSG_CAPTION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                        break;
                                    }
                                }
                                else
                                {
                                    Patch_LogFile.Write("\t\t" + nodeRegfiles[nCounter].Value + " not present in new and old files list");
                                }
                            }
                        }
                        else
                        {
                            Patch_LogFile.Write("\t\tNo Regasm files ");
                        }
                    }
                    else
                    {
                        Patch_LogFile.Write("\t\tFile Not Exists - " + Constants.ACTIONS_FILE_PATH);
                    }
                }
            }

            catch (Exception e)
            {
                // Error Handling
                retVal = Patch_Misc.Error_Handling(e, "Patch_File_Handling", "Get_RegasmInfo()");
            }

            return retVal;
        }
        /// <summary>
        /// Uses the same matching as Get_GacInfo. Matched files go through regsvr32 with /s, so it
        /// shows no dialog. Only Name and RelativePath are read, so DotNetVersion is not needed
        /// here.
        /// </summary>
        public int Get_Regsvr32Info(string[] OldFilesList, string[] NewFilesList, string InstallType)
        {
            int retVal = Constants.STATE_SUCCESS;
            int nCounter = 0;
            int nFileCount = 0;
            int nBarValue = 0;
            string strFullPath = null;
            string currFileName = null;
            bool bIfNewFile = false;
            bool bIfFileMatches = false;
            FileInfo objFileInfo = null;
            XmlDocument objXmlDoc = new XmlDocument();
            XmlNodeList nodeRegsvr = null;
            XmlNodeList nodeRegsvrRelPath = null;

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\t\t Patch_File_Handling -> Get_Regsvr32Info()");

            try
            {
                if (retVal == Constants.STATE_SUCCESS)
                // check file exists
                {
                    Patch_LogFile.Write("\t\tOpening Actions.xml File - " + Constants.ACTIONS_FILE_PATH);
                    objFileInfo = new FileInfo(Constants.ACTIONS_FILE_PATH);
                    if (objFileInfo.Exists)
                    {
                        objXmlDoc.Load(objFileInfo.FullName);

                        // Name and RelativePath are indexed together, so each File with Regsvr32=1
                        // needs both attributes.
                        nodeRegsvr = objXmlDoc.SelectNodes("/MMPatchInstallation/FileHandling/File[@Regsvr32=1]/@Name");
                        nodeRegsvrRelPath = objXmlDoc.SelectNodes("/MMPatchInstallation/FileHandling/File[@Regsvr32=1]/@RelativePath");

                        Patch_LogFile.Write("\t\tNo of REGSVR32 entries  :" + nodeRegsvr.Count.ToString());
                        if (nodeRegsvr.Count > 0)
                        {
                            ProgressBar.ProgressBar_Tab(ref nFileCount, nodeRegsvr.Count);
                            ProgressBar.Initialize_ProgressBar(nodeRegsvr.Count);

                            for (nCounter = 0; nCounter < nodeRegsvr.Count && retVal == Constants.STATE_SUCCESS; nCounter++)
                            {
                                if ((nCounter % nFileCount) == 0)
                                    ProgressBar.Increament_ProgressBar(nFileCount, nodeRegsvr[nCounter].Value, "REGSVR32 registration");
                                else
                                    ProgressBar.Increament_ProgressBar(0, nodeRegsvr[nCounter].Value, "REGSVR32 registration");

                                Patch_LogFile.Write("\t\tFile Name : " + nodeRegsvr[nCounter].Value);
                                Patch_LogFile.Write("\t\tRelative Path :" + nodeRegsvrRelPath[nCounter].Value);

                                bIfFileMatches = false;
                                for (nBarValue = 0, currFileName = nodeRegsvrRelPath[nCounter].Value + "\\" + nodeRegsvr[nCounter].Value;
                                OldFilesList[nBarValue] != null; nBarValue++)
                                {
                                    if (OldFilesList[nBarValue] == currFileName)
                                    {
                                        if (nodeRegsvrRelPath[nCounter].Value == null)
                                            Patch_Misc.Replace_Dir_PlaceHolders(OldFilesList[nBarValue], ref strFullPath);
                                        else
                                            Patch_Misc.Replace_Dir_PlaceHolders(currFileName, ref strFullPath);
                                        Patch_LogFile.Write("\t\tFullPath : " + strFullPath);
                                        bIfNewFile = false;
                                        bIfFileMatches = true;
                                        break;
                                    }
                                    continue;
                                }
                                for (nBarValue = 0; bIfFileMatches != true && NewFilesList[nBarValue] != null; nBarValue++)
                                {
                                    if (NewFilesList[nBarValue] == currFileName)
                                    {
                                        if (nodeRegsvrRelPath[nCounter].Value == null)
                                            Patch_Misc.Replace_Dir_PlaceHolders(NewFilesList[nBarValue], ref strFullPath);
                                        else
                                            Patch_Misc.Replace_Dir_PlaceHolders(currFileName, ref strFullPath);
                                        Patch_LogFile.Write("\t\tFull Path : " + strFullPath);
                                        bIfNewFile = true;
                                        bIfFileMatches = true;
                                        break;
                                    }
                                    continue;
                                }
                                if (bIfFileMatches)
                                {
                                    // Check file exists
                                    if (System.IO.File.Exists(strFullPath))
                                    {
                                        if (InstallType == "install")
                                        {
                                            retVal = objPatchMisc.Shell_Execute("regsvr32.exe", "/s " + "\"" + strFullPath + "\"", "");
                                            if (retVal == Constants.STATE_SUCCESS)
                                                Patch_LogFile.Write("\t\tREGSVR32 - Registration finished for " + strFullPath);
                                            else
                                                break;
                                        }
                                        else
                                        {
                                            // Files that existed before the patch are registered
                                            // again, and files the patch added are unregistered
                                            // with /u.
                                            if (!bIfNewFile)
                                            {
                                                retVal = objPatchMisc.Shell_Execute("regsvr32.exe", "/s " + "\"" + strFullPath + "\"", "");
                                                if (retVal == Constants.STATE_SUCCESS)
                                                    Patch_LogFile.Write("\t\tREGSVR32 - Registration finished for " + strFullPath);
                                                else
                                                    break;
                                            }
                                            else
                                            {

                                                retVal = objPatchMisc.Shell_Execute("regsvr32.exe", " /u /s " + "\"" + strFullPath + "\"", "");
                                                if (retVal == Constants.STATE_SUCCESS)
                                                    Patch_LogFile.Write("\t\tREGSVR32 - Unregistration finished for " + strFullPath);
                                                else
                                                    break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        retVal = Constants.STATE_FAILURE;
                                        System.Windows.Forms.MessageBox.Show(strFullPath + " file not exists", Patch_Setup.MSG_CAPTION, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                        break;
                                    }
                                }
                                else
                                {
                                    Patch_LogFile.Write("\t\t" + nodeRegsvr[nCounter].Value + " not present in new and old files list");
                                }
                            }
                        }
                        else
                        {
                            Patch_LogFile.Write("\t\tNo Regsvr32 files ");
                        }
                    }
                    else
                    {
                        Patch_LogFile.Write("\t\tFile Not Exists - " + Constants.ACTIONS_FILE_PATH);
                    }
                }
            }

            catch (Exception e)
            {
                // Error Handling
                retVal = Patch_Misc.Error_Handling(e, "Patch_File_Handling", "Get_Regsvr32Info()");
            }

            return retVal;
        }

        /// <summary>
        /// Appends the lines of Server.INI and/or Shell.INI to strININewFileList, depending on the
        /// product key in the registry and on the products the patch applies to. A missing INI file
        /// is logged and is not an error.
        /// </summary>
        public int Get_INI_ProductInfo()
        {

            int retVal = Constants.STATE_SUCCESS;


            Patch_LogFile.Write("");
            Patch_LogFile.Write("\tPatch_INI_Handling -> Get_INI_ProductInfo()");
            try
            {

                if (retVal == Constants.STATE_SUCCESS)
                {
                    Patch_LogFile.Write(Patch_RegistryEntries.strReg_ProdKey);
                    Patch_LogFile.Write(Patch_INI_ProdInfo.strINIProductsApplicable);

                    // Both sides must agree. The key must be "ALL" or "Server", and the applicable
                    // list must be "ALL" or contain "Server" as a case-sensitive substring. If
                    // that list is null, Contains throws and the catch sets the status.
                    if ((Patch_RegistryEntries.strReg_ProdKey == "ALL" || Patch_RegistryEntries.strReg_ProdKey == "Server") && (Patch_INI_ProdInfo.strINIProductsApplicable == "ALL" || Patch_INI_ProdInfo.strINIProductsApplicable.Contains("Server")))
                    {
                        Patch_LogFile.Write("\t\tReading Server.INI");
                        // strINIPath is overwritten by the Shell block, so after both blocks run
                        // it holds the Shell.INI path.
                        strINIPath = Patch_INI_Info.GetINI_Path("Server.INI");
                        if (File.Exists(strINIPath))
                        {
                            string thisLine;
                            Patch_LogFile.Write("\t\t" + strINIPath + " - Exists");
                            StreamReader sr = File.OpenText(strINIPath);
                            while ((thisLine = sr.ReadLine()) != null)
                            {
                                // Each line is added with a leading space, so lines "a.dll" and
                                // "b.dll" turn an empty list into " a.dll b.dll".
                                Patch_File_Handling.strININewFileList = Patch_File_Handling.strININewFileList + " " + thisLine;
                                // Lets the form process pending messages while a long file is
                                // read.
                                System.Windows.Forms.Application.DoEvents();
                            }
                            sr.Close();
                            Patch_LogFile.Write("\t\tCompleted reading the file - " + strINIPath);
                        }
                        else
                        {
                            Patch_LogFile.Write("\t\tFile Not Exists - " + strINIPath);
                        }
                    }
                    // Checked independently of the Server block. With key "ALL" and applicable
                    // list "Server,Shell", both files are read, Server.INI first.
                    if ((Patch_RegistryEntries.strReg_ProdKey == "ALL" || Patch_RegistryEntries.strReg_ProdKey == "Shell") && (Patch_INI_ProdInfo.strINIProductsApplicable == "ALL" || Patch_INI_ProdInfo.strINIProductsApplicable.Contains("Shell")))
                    {
                        Patch_LogFile.Write("\t\tReading Shell.INI");
                        strINIPath = Patch_INI_Info.GetINI_Path("Shell.INI");
                        if (File.Exists(strINIPath))
                        {
                            string thisLine;
                            Patch_LogFile.Write("\t\t" + strINIPath + " - Exists");
                            StreamReader sr = File.OpenText(strINIPath);
                            while ((thisLine = sr.ReadLine()) != null)
                            {
                                Patch_File_Handling.strININewFileList = Patch_File_Handling.strININewFileList + " " + thisLine;
                                System.Windows.Forms.Application.DoEvents();
                            }
                            sr.Close();
                            Patch_LogFile.Write("\t\tCompleted reading the file - " + strINIPath);
                        }
                        else
                        {
                            Patch_LogFile.Write("\t\tFile Not Exists - " + strINIPath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Error Handling
                retVal = Patch_Misc.Error_Handling(e, "Patch_INI_Handling", "Get_INI_ProductInfo()");
            }
            return retVal;
        }
    }
}
