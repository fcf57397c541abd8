/*
 * Stops and starts Windows services and kills processes named in the lists that Patch_ServiceInfo
 * reads from the actions file. Services_List must run first: it builds service_list, a lowercase
 * string of every installed service name in quotes. Stop_Services and Start_Services act only on
 * names found in that string, so if it was never built they skip every service. Each method splits
 * its list on line breaks, skips empty entries, logs each step to Patch_LogFile and calls
 * Application.DoEvents between items so the form keeps responding. Stop_Services and
 * Stop_Processes return 0 when an exception reaches their handlers, leaving later items untouched;
 * Start_Services always returns 1.
 */
using System;
using System.Diagnostics; 
using System.Windows.Forms;
using System.ServiceProcess;
using System.Threading;



//***************************************************************************
//  Class Name     : Patch_Services.cs
//  Purpose        : To Stop Services ,To Stop Process  and Start Servcices Process
//***************************************************************************

namespace Patch_Setup
{
    /// <summary>
    /// service_list is appended to by each Services_List call and never cleared; Stop_Services and
    /// Start_Services only read it.
    /// </summary>
    public class Patch_Services
    {
        //----------------------------------------------------------//
        //VARIABLE DECLERATION - string.
        //----------------------------------------------------------//
        public static string service_list = "";
        public static string processes_list = "";
    
        //State      : 1 - Success , 0 - Failure
        //Variable   : no variable is required .
        //objective  : to stop servcies.
        //Parameters : no parameter
        //Return     : integer.
        public static int Stop_Services()
        {
            int nStateFlag = 1;
            // Shell_Execute is an instance method, and this same instance is used again in the
            // finally block.
            Patch_Misc oPatch_MiscNeo = new Patch_Misc();
            string strServiceName = null;

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\tPatch_Services -> Stop_Services()");

            try
            {
                string[] srvs;
                //--------------------------------//
                //Stop services
                //------------------------------//
                if (nStateFlag == 1)
                {
                    // Splitting "A\nB\n" gives A, B and an empty string, which the check below
                    // skips; \r is a separator too, so \r\n endings only add more empty entries.
                    // If strStop_Services is still null, this throws before any service is touched
                    // and the general catch returns 0, while the finally block still runs.
                    srvs = Patch_ServiceInfo.strStop_Services.Split('\r', '\n');

                    // Gives the eight named services empty failure actions through sc.exe, so the
                    // service control manager does not restart them while they are being stopped;
                    // the finally block puts restart actions back.
                    Patch_LogFile.Write("\t\tResetting the restart option of NEOStorageServer\\REIPEngine");
                    oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  NEOStorageServer reset= 0 actions= ///", "");
                    oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  REIPEngine reset= 0 actions= ///", "");
                    oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Camera Service\" reset= 0 actions= ///", "");
                    oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Distributed Video Service\" reset= 0 actions= ///", "");
                    oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Event Service\" reset= 0 actions= ///", "");
                    oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Integrity Service\" reset= 0 actions= ///", "");
                    oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Keyboard Service\" reset= 0 actions= ///", "");
                    oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Logger\" reset= 0 actions= ///", "");

                    if (srvs.Length > 0)
                    {
                        foreach (string strSrv in srvs)
                        {
                            if (nStateFlag == 1)
                            {
                                if (strSrv != "")
                                {
                                    strServiceName = strSrv;

                                    // Wrapping the lowercased name in quotes makes this an exact
                                    // match against the lowercase service_list, so "abc" does not
                                    // match "\"abcd\"". A name not installed on the machine is
                                    // skipped without error.
                                    if (service_list.IndexOf("\"" + strSrv.ToLower() + "\"") != -1)
                                    {
                                        ServiceController sc = new ServiceController(strSrv);
                                        // Only a Running service is stopped; one already stopped
                                        // or in a pending state is left as it is.
                                        if (sc.Status == ServiceControllerStatus.Running)
                                        {
                                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                                            // Stop returns once the request is sent, so the loop
                                            // polls every 500 ms, refreshing the cached Status. It
                                            // gives up after two minutes by throwing a
                                            // TimeoutException, which the handlers below turn into
                                            // an error message and a 0 result.
                                            sc.Stop();
                                            DateTime dtStopBy = DateTime.Now.AddMinutes(2);
                                            while (sc.Status != ServiceControllerStatus.Stopped)
                                            {
                                                if (DateTime.Now > dtStopBy)
                                                    throw new System.ServiceProcess.TimeoutException("The service did not stop within 2 minutes.");
                                                Thread.Sleep(500);
                                                sc.Refresh();
                                                Application.DoEvents();
                                                // The stop request is sent again on each poll, and
                                                // any error from it is ignored, since a service
                                                // already stopping can reject a further request.
                                                try { sc.Stop(); }
                                                catch { }
                                            }

                                            // A fixed two-second pause after the service reports
                                            // Stopped, before the next name is handled.
                                            Thread.Sleep(2000);
                                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                                        }
                                        sc.Close();
                                    }
                                    // Logged for every non-empty name, including names not
                                    // installed and services that were not running.
                                    if (nStateFlag == 1) Patch_LogFile.Write("\t\t" + strSrv + " - Service Stopped");
                                }
                            }
                            Application.DoEvents();
                        }
                    }
                }
            }
            catch (InvalidOperationException doe)
            {
                // strServiceName names the service being handled when the error occurred; it is
                // still null if the failure came before the first name, such as a null list.
                string strMessage = "Failed to stop the service \n" + strServiceName + ". " + doe.Message.ToString() + "\nPlease stop the service manually.";
                MessageBox.Show(strMessage, Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                nStateFlag = 0;
                Patch_LogFile.Write("InvalidOperationException occured in Class - Patch_Services Function Stop_Services()");
                Patch_LogFile.Write("StackTrace for the Exception Occured - " + doe.StackTrace.ToString());
            }
            catch (Exception exc)
            {
                string strMessage = "Failed to stop the service\n" + strServiceName + ". " + exc.Message.ToString() + "\nPlease stop the service manually.";
                MessageBox.Show(strMessage, Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                nStateFlag = 0;
                Patch_LogFile.Write("Exception occured in Class - Patch_Services Function Stop_Services()");
                Patch_LogFile.Write("StackTrace for the Exception Occured - " + exc.StackTrace.ToString());

            }
            finally
            {
                //Roll back the actions
                Patch_LogFile.Write("\t\tReverting the restart option of NEOStorageServer\\REIPEngine");
                // Runs on success and failure alike, so the restart settings come back even when a
                // stop throws. With sc syntax, restart/1000 repeated three times means restart
                // after 1000 ms on each of the first three failures. The first two services get a
                // reset period of 1000, the other six a reset period of 0.
                oPatch_MiscNeo.Shell_Execute("sc.exe", "failure NEOStorageServer reset= 1000 actions= restart/1000/restart/1000/restart/1000", "");
                oPatch_MiscNeo.Shell_Execute("sc.exe", "failure REIPEngine reset= 1000 actions= restart/1000/restart/1000/restart/1000", "");
                oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Camera Service\" reset= 0 actions= restart/1000/restart/1000/restart/1000", "");
                oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Distributed Video Service\" reset= 0 actions= restart/1000/restart/1000/restart/1000", "");
                oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Event Service\" reset= 0 actions= restart/1000/restart/1000/restart/1000", "");
                oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Integrity Service\" reset= 0 actions= restart/1000/restart/1000/restart/1000", "");
                oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Keyboard Service\" reset= 0 actions= restart/1000/restart/1000/restart/1000", "");
                oPatch_MiscNeo.Shell_Execute("sc.exe", "failure  \"DVM Logger\" reset= 0 actions= restart/1000/restart/1000/restart/1000", "");
            }

            return nStateFlag;
        }

        //State      : 1 - Success , 0 - Failure
        //Variable   : no variable is required .
        //objective  : to start servcies.
        //Parameters : no parameter
        //Return     : integer.

        public static int Start_Services()
        {
            int nStateFlag = 1;
            // Two-minute limit for WaitForStatus, which throws a TimeoutException if the service
            // is not running by then; the general catch reports it.
            System.TimeSpan timeOut = new System.TimeSpan(0, 2, 0);

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\tPatch_Services -> Start_Services()");
            try
            {
                string[] srvs;
                //--------------------------------//
                //Start Services
                //------------------------------//
                if (nStateFlag == 1)
                {
                    // Same split and empty-entry rule as Stop_Services; a null strStart_Services
                    // throws here and is reported like any other error.
                    srvs = Patch_ServiceInfo.strStart_Services.Split('\r', '\n');

                    if (srvs.Length > 0)
                    {
                        foreach (string strSrv in srvs)
                        {
                            if (strSrv != "")
                            {
                                if (service_list.IndexOf("\"" + strSrv.ToLower() + "\"") != -1)
                                {
                                    ServiceController scSrv = new ServiceController(strSrv);
                                    // Only services in the Stopped state are started; running or
                                    // pending ones are left alone and not logged.
                                    if (scSrv.Status == ServiceControllerStatus.Stopped)
                                    {
                                        scSrv.Start();
                                        scSrv.WaitForStatus(ServiceControllerStatus.Running, timeOut);
                                        // After reaching Running, the code waits two seconds and
                                        // reads the status again, so a service that stops right
                                        // after starting gets a warning instead of a "Started" log
                                        // line.
                                        Thread.Sleep(2000);
                                        scSrv.Refresh();
                                        if (scSrv.Status != ServiceControllerStatus.Running)
                                        {
                                            MessageBox.Show(scSrv.ServiceName + " - service could not be started.Please start the service manually.", Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            Patch_LogFile.Write("\t\t" + scSrv.ServiceName + " - service could not be started.Please start the service manually.");
                                        }
                                        else
                                        {
                                            Patch_LogFile.Write("\t\tService " + strSrv + " Started.");
                                        }
                                    }
                                    scSrv.Close();
                                }

                            }
                            Application.DoEvents();
                        }
                    }
                }
            }
            catch (InvalidOperationException dos)
            {
                MessageBox.Show("Some of the services could not be started.\nPlease start the services manually.\n" + dos.Message.ToString(), Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Start failures are reported to the user but never fail the method: both handlers
                // set 1. The first exception still ends the loop, so later services in the list
                // are not started.
                nStateFlag = 1;
                Patch_LogFile.Write("Exception occured in Class - Patch_Services Function Start_Services()");
                Patch_LogFile.Write("StackTrace for the Exception Occured - " + dos.StackTrace.ToString());
            }
            catch (Exception exc)
            {
                MessageBox.Show("Some of the services could not be started.\nPlease start the services manually.\n" + exc.Message.ToString(), Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                nStateFlag = 1;
                Patch_LogFile.Write(exc.Message.ToString() + "\nTry to strart the service manually");
                Patch_LogFile.Write("Exception occured in Class - Patch_Services Function Start_Services()");
                Patch_LogFile.Write("StackTrace for the Exception Occured - " + exc.StackTrace.ToString());
            }

            return nStateFlag;
        }

        //State      : 1 - Success , 0 - Failure
        //Variable   : no variable is required .
        //objective  : to Get info from services.
        //Parameters : no parameter
        //Return     : integer.

        public static int Services_List()
        {
            int nStateFlag = 1;

            try
            {
                // GetServices returns the installed services; each controller is closed once its
                // name has been read.
                ServiceController[] scServices = ServiceController.GetServices();
                foreach (ServiceController scTemp in scServices)
                {
                    // Builds entries like "\"A\" & " so every name is bounded by quotes, which the
                    // IndexOf checks in Stop_Services and Start_Services rely on.
                    service_list = service_list + "\"" + scTemp.ServiceName + "\" & ";
                    scTemp.Close();
                    Application.DoEvents();
                }

                Patch_LogFile.Write("\nServices present in the target machine - " + service_list + "\n");
                // Lowercased only after logging, so the log shows names in their original case
                // while lookups compare lowercase names.
                service_list = service_list.ToLower();
            }
            catch (Exception exc)
            {
                nStateFlag = Patch_Misc.Error_Handling(exc, "Patch_Services", "Services_List()");
            }

            return nStateFlag;
        }

        //State      : 1 - Success , 0 - Failure
        //Variable   : no variable is required .
        //objective  : to stop the processes.
        //Parameters : no parameter
        //Return     : integer.

        public static int Stop_Processes()
        {
            int nStateFlag = 1;

            Patch_LogFile.Write("");
            Patch_LogFile.Write("\tPatch_Services -> Stop_Processes()");

            try
            {
                string[] prcses;
                //--------------------------------//
                //Stop Processes
                //------------------------------//

                if (nStateFlag == 1)
                {
                    // Same line split as the service lists; each entry is a process name for
                    // GetProcessesByName, which returns every running instance with that name.
                    prcses = Patch_ServiceInfo.strStop_Processes.Split('\r', '\n');

                    if (prcses.Length > 0)
                    {
                        foreach (string strprcs in prcses)
                        {
                            if (strprcs != "")
                            {
                                // An unmatched name gives an empty array, so nothing is killed but
                                // the name is still logged as stopped.
                                foreach (Process objProcess in Process.GetProcessesByName(strprcs))
                                {
                                    try { objProcess.Kill(); }
                                    catch (InvalidOperationException) { } // it has exited since it was listed
                                    // Waits with no time limit for each killed instance to exit,
                                    // so a process that does not end holds the setup here.
                                    objProcess.WaitForExit();
                                }
                                Patch_LogFile.Write("\t\t" + strprcs + " - Process Stopped");
                            }
                            Application.DoEvents();
                        }
                    }
                }
            }
            catch (InvalidOperationException doe)
            {
                MessageBox.Show("Failed to stop the process\n" + doe.Message.ToString(), Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Any exception other than the one ignored around Kill ends the loop, for example
                // Kill being refused access, and the method returns 0.
                nStateFlag = 0;
                Patch_LogFile.Write("Exception occured in Class - Patch_Services Function Stop_Processes()");
                Patch_LogFile.Write("StackTrace for the Exception Occured - " + doe.StackTrace.ToString());
            }
            catch (Exception exc)
            {
                MessageBox.Show("Failed to stop the process\n" + exc.Message.ToString(), Patch_Setup.MSG_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                nStateFlag = 0;
                Patch_LogFile.Write("Exception occured in Class - Patch_Services Function Stop_Processes()");
                Patch_LogFile.Write("StackTrace for the Exception Occured - " + exc.StackTrace.ToString());
            }

            return nStateFlag;
        }
    }
}
