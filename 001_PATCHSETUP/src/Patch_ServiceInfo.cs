/*
 * Reads the actions file at Constants.ACTIONS_FILE_PATH into three public static strings that
 * Patch_Services later splits and acts on. The strings hold the Name attributes of the
 * StartServices/Service, StopServices/Service and StopProcesses/Process elements under the
 * MMPatchInstallation root. Each method loads the file afresh, logs its progress to Patch_LogFile
 * and returns 1, or whatever Patch_Misc.Error_Handling returns when an exception is thrown. A
 * missing file or an empty list is not a failure: the field is set to an empty string and 1 is
 * returned. The matching method here must run before the stop or start method in Patch_Services
 * that reads its field.
 */
using System;
using System.IO;
using System.Xml;
using System.Management ;
using System.Windows.Forms;
using Microsoft.Win32;

//***************************************************************************
//  Class Name     : Patch_ServiceInfo.cs
//  Purpose        : Reads the services to start, the services to stop and
//                   the processes to stop from the actions file
//***************************************************************************

namespace Patch_Setup
{
    /// <summary>
    /// Holds each result as a newline-terminated list; two Service elements named A and B become
    /// "A\nB\n". The fields start as null and are shared by every caller in the process.
    /// </summary>
    public class Patch_ServiceInfo
    {
        //----------------------------------------------------------//
        //VARIABLE DECLERATION - string[s].
        //----------------------------------------------------------//
        public static string strStart_Services;
        /// <summary>
        /// Filled by Get_StopServicesInfo and split by Patch_Services.Stop_Services.
        /// </summary>
        public static string strStop_Services;
        /// <summary>
        /// Filled by Get_StopProcessesInfo and split by Patch_Services.Stop_Processes.
        /// </summary>
        public static string strStop_Processes;

        //State      : 1 - Success , 0 - Failure
        //Objective  : Get StartServices info
        //Parameters : no parameter
        //Return     : integer.

        public static int Get_StartServicesInfo()
        {
            int nStateFlag = 1, nSrvCount = 0;
            FileInfo fi = null;
            XmlDocument xmlDoc = new XmlDocument();
            XmlNodeList xmlNodeList = null;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tReading Start Services info from xml file");
                Patch_LogFile.Write("\tPatch_ServiceInfo -> Get_StartServicesInfo()");

                //-------------------------------------------------//
                //Read StartServices from actions.xml file
                //-------------------------------------------------//
                if (nStateFlag == 1)
                {
                    Patch_LogFile.Write("\t\tOpening Actions.xml File - " + Constants.ACTIONS_FILE_PATH);
                    // FileInfo only describes the path; nothing is read until Load, so existence
                    // is checked first and a missing file counts as an empty list.
                    fi = new FileInfo(Constants.ACTIONS_FILE_PATH);
                    if (fi.Exists)
                    {
                        // Load throws on malformed XML; the catch then takes the error and the
                        // field keeps whatever it held before.
                        xmlDoc.Load(fi.FullName);
                        // The XPath selects attribute nodes, so each node's Value is the service
                        // name itself; Service elements without a Name attribute yield nothing.
                        xmlNodeList = xmlDoc.SelectNodes("/MMPatchInstallation/StartServices/Service/@Name");

                        if (xmlNodeList.Count > 0)
                        {
                            for (nSrvCount = 0; nSrvCount < xmlNodeList.Count; nSrvCount++)
                            {
                                // Appends to the current value instead of replacing it: a null
                                // field acts as empty in concatenation, but a second call adds the
                                // names again after the first set.
                                strStart_Services = strStart_Services + xmlNodeList[nSrvCount].Value + "\n";
                            }
                            Patch_LogFile.Write(strStart_Services);
                        }
                        else
                        {
                            // Set to an empty string rather than left null so that Split in
                            // Patch_Services has a string to work on.
                            strStart_Services = "";
                            Patch_LogFile.Write("\t\t No StartServices are present - ");
                        }
                    }
                    else
                    {
                        strStart_Services = "";
                        Patch_LogFile.Write("\t\t File Not Exists - " + Constants.ACTIONS_FILE_PATH);
                    }
                }
            }
            catch (Exception exc)
            {
                // On failure the returned state is whatever Error_Handling returns for this
                // exception.
                nStateFlag = Patch_Misc.Error_Handling(exc, "Patch_ServiceInfo", "Get_StartServicesInfo()");
            }

            return nStateFlag;
        }

        //State      : 1 - Success , 0 - Failure
        //Objective  : Get StopServices info
        //Parameters : no parameter
        //Return     : integer.

        public static int Get_StopServicesInfo()
        {
            int nStateFlag = 1, nSrvCount = 0;
            FileInfo fi = null;
            XmlDocument xmlDoc = new XmlDocument();
            XmlNodeList xmlNodeList = null;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tReading Stop Services info from xml file");
                Patch_LogFile.Write("\tPatch_ServiceInfo -> Get_StopServicesInfo()");

                //-------------------------------------------------//
                //Read StopServices from actions.xml file
                //-------------------------------------------------//
                if (nStateFlag == 1)
                {
                    Patch_LogFile.Write("\t\tOpening Actions.xml File - " + Constants.ACTIONS_FILE_PATH);
                    fi = new FileInfo(Constants.ACTIONS_FILE_PATH);
                    if (fi.Exists)
                    {
                        xmlDoc.Load(fi.FullName);
                        // Same flow as Get_StartServicesInfo, reading StopServices instead; the
                        // names land in strStop_Services.
                        xmlNodeList = xmlDoc.SelectNodes("/MMPatchInstallation/StopServices/Service/@Name");

                        if (xmlNodeList.Count > 0)
                        {
                            for (nSrvCount = 0; nSrvCount < xmlNodeList.Count; nSrvCount++)
                            {
                                // Accumulates across calls in the same way as the start list.
                                strStop_Services = strStop_Services + xmlNodeList[nSrvCount].Value + "\n";
                            }
                            Patch_LogFile.Write(strStop_Services);
                        }
                        else
                        {
                            strStop_Services = "";
                            Patch_LogFile.Write("\t\t No StopServices are present - ");
                        }
                    }
                    else
                    {
                        // A missing file is not a failure here: the list is emptied and 1 is
                        // returned, so Stop_Services then stops no service.
                        strStop_Services = "";
                        Patch_LogFile.Write("\t\t File Not Exists - " + Constants.ACTIONS_FILE_PATH);
                    }
                }
            }
            catch (Exception exc)
            {
                nStateFlag = Patch_Misc.Error_Handling(exc, "Patch_ServiceInfo", "Get_StopServicesInfo()");
            }

            return nStateFlag;
        }


        //State      : 1 - Success , 0 - Failure
        //Objective  : Get StopProcesses info
        //Parameters : no parameter
        //Return     : integer.

        public static int Get_StopProcessesInfo()
        {
            int nStateFlag = 1, nPrcsCount = 0;
            FileInfo fi = null;
            XmlDocument xmlDoc = new XmlDocument();
            XmlNodeList xmlNodeList = null;

            try
            {
                Patch_LogFile.Write("");
                Patch_LogFile.Write("\tReading Stop Processes info from xml file");
                Patch_LogFile.Write("\tPatch_ServiceInfo -> Get_StopProcessesInfo()");

                //-------------------------------------------------//
                //Read StopProcesses from actions.xml file
                //-------------------------------------------------//
                if (nStateFlag == 1)
                {
                    Patch_LogFile.Write("\t\tOpening Actions.xml File - " + Constants.ACTIONS_FILE_PATH);
                    fi = new FileInfo(Constants.ACTIONS_FILE_PATH);
                    if (fi.Exists)
                    {
                        xmlDoc.Load(fi.FullName);
                        // Processes come from Process elements under StopProcesses; each Name is
                        // later given to Process.GetProcessesByName, which matches a process name
                        // without its .exe extension.
                        xmlNodeList = xmlDoc.SelectNodes("/MMPatchInstallation/StopProcesses/Process/@Name");

                        if (xmlNodeList.Count > 0)
                        {
                            for (nPrcsCount = 0; nPrcsCount < xmlNodeList.Count; nPrcsCount++)
                            {
                                // Each name is followed by \n, the separator Stop_Processes splits
                                // on.
                                strStop_Processes = strStop_Processes + xmlNodeList[nPrcsCount].Value + "\n";
                            }
                            Patch_LogFile.Write(strStop_Processes);
                        }
                        else
                        {
                            strStop_Processes = "";
                            Patch_LogFile.Write("\t\t No StopProcesses are present - ");
                        }
                    }
                    else
                    {
                        strStop_Processes = "";
                        Patch_LogFile.Write("\t\t File Not Exists - " + Constants.ACTIONS_FILE_PATH);
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception here leaves strStop_Processes unchanged, which is still null if no
                // earlier call set it.
                nStateFlag = Patch_Misc.Error_Handling(exc, "Patch_ServiceInfo", "Get_StopProcessesInfo()");
            }

            return nStateFlag;
        }
    }
}
