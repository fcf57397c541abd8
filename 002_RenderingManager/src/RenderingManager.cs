/*
 * Hands out and tracks stream-device sessions and clip managers for callers, with most list work
 * done under one lock. GetStreamDevice checks the connection XML and loads a device adapter by
 * reflection, or the simulator named in the static settings. It wraps the adapter in a native or
 * Trinity device object, chosen by the type the adapter reports, and records that object in a
 * shared list. In single-connection mode it first reuses a device with the same address and type.
 * Release calls lower a client count and clean up at zero, and Cleanup tears down everything.
 * Caught failures are stored as the last error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Trinity.Common;
using Trinity.Common.Types.ErrorTypes;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Types;
using Trinity.Utilities;

namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// Read through the static RenderingManager.simulationModeSettings; when bUseSimulatorDevice is
    /// true, GetStreamDeviceType loads the assembly path and class name held here instead of the
    /// ones the caller passes.
    /// </summary>
    public class SimulationModeSettings
    {
        public bool bUseSimulatorDevice;
        public string strSimulatorAssemblyInfo = "";
        public string strSimulatorClassName = "";
        public string strSimulatorProgID = "";
    }

    public class RenderingManager : IRenderingManager
    {
        /// <summary>
        /// Starts as an empty error object; the catch blocks of ChangeLogType, Cleanup and the
        /// device and clip-manager methods reassign it through ExceptionFormatter.Format, so it
        /// reflects the most recent of those failures.
        /// </summary>
        TrinityErrorInfo m_xmlObjLastErrorInfo = new TrinityErrorInfo();
        /// <summary>
        /// Filled by GetClipManager and set to null by Cleanup, after which GetClipManager refuses
        /// new managers.
        /// </summary>
        List<IRMClipManager> m_ClipManagerList;
        /// <summary>
        /// Filled by GetStreamDevice and emptied by the release calls; set to null by Cleanup,
        /// after which new devices are created but no longer recorded.
        /// </summary>
        List<IRMStreamDevice> m_DeviceList;
        ITrinityLogger m_Logger;
        /// <summary>
        /// Held by Cleanup, GetStreamDevice, both device releases and the clip-manager get and
        /// release; the throttling methods do not take it.
        /// </summary>
        object lockThis = new object();
        RenderingLoadManager m_objRenderingLoadManager;
        /// <summary>
        /// Static, so IDs are unique across every RenderingManager in the process;
        /// Interlocked.Increment makes the first ID 1.
        /// </summary>
        static int m_DeviceID = 0;
        static int m_ClipMgrID = 0;
        /// <summary>
        /// When true, GetStreamDevice reuses an existing connection with the same address and
        /// device type; false when the parameterless constructor is used.
        /// </summary>
        bool m_bUseSigleDeviceConnection;
        /// <summary>
        /// Static and shared by every instance, so switching simulation on affects device loading
        /// for all managers at once.
        /// </summary>
        public static SimulationModeSettings simulationModeSettings = new SimulationModeSettings();
        public event RenderingManagerEvent OnRenderingManagerEvent;

        /// <summary>
        /// Write-once through the ConfigService setter; each RMTrinityStreamDevice receives the
        /// value it has at the moment that device is built.
        /// </summary>
        IViewerSDKFactory m_ConfigService;

        public RenderingManager()
        {
            m_ClipManagerList = new List<IRMClipManager>();
            m_DeviceList = new List<IRMStreamDevice>();
            m_Logger = new TrinityLogger();
            m_Logger.Initialize(this.ToString());
   
        }

        /// <summary>
        /// Same setup as the default constructor, plus the choice of single-connection reuse in
        /// GetStreamDevice.
        /// </summary>
        public RenderingManager(bool bUseSigleDeviceConnection)
        {
            m_ClipManagerList = new List<IRMClipManager>();
            m_DeviceList = new List<IRMStreamDevice>();
            m_Logger = new TrinityLogger();
            m_Logger.Initialize(this.ToString());          
            m_bUseSigleDeviceConnection = bUseSigleDeviceConnection;
        }

        /// <summary>
        /// Runs Cleanup at finalization; if Cleanup already ran, the nulled fields make every
        /// teardown step in this second pass skip.
        /// </summary>
        ~RenderingManager()
        {
            Cleanup();
        }

        /// <summary>
        /// Does nothing once Cleanup has nulled the logger, so logging after teardown does not
        /// throw.
        /// </summary>
        internal void Log(string strFunName, TRINITY_LOG_TYPE sLogType, string strLogMsg)
        {
            if (m_Logger != null)
            {
                m_Logger.Log(strFunName, sLogType, strLogMsg); 

            }
        }
        /// <summary>
        /// Writes the stored error object as XML into LastErrorInfo and returns the serializer's
        /// success flag, or false when no error object is held.
        /// </summary>
        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            bool rtrn = true;
            if (m_xmlObjLastErrorInfo != null)
            {
                rtrn = TrinityXmlSerializeHelper.SerializeToXmlString(m_xmlObjLastErrorInfo, out LastErrorInfo);
            }
            else
            {
                rtrn = false;
            }
            return rtrn;
        }

        /// <summary>
        /// Returns the stored object itself; a later caught failure reassigns the field rather than
        /// changing the object already handed out.
        /// </summary>
        public TrinityErrorInfo GetLastErrorInfo()
        {
            if (m_xmlObjLastErrorInfo != null)
            {
                return m_xmlObjLastErrorInfo;
            }
            return null;
        }

        public TRESULT ChangeLogType(TRINITY_LOG_TYPE RenderingManagerLogType)
        {
            TRESULT rtrn = TRESULT.TRESULT_OK;
            try
            {
                return rtrn;
            }
            catch (Exception ex)
            {
                ExceptionFormatter.Format(out m_xmlObjLastErrorInfo, this.ToString(),
                                "ChangeLogType",
                                (int)TRESULT.TRESULT_UNEXPECTED,
                                ex.Message,
                                1, RenderingManagerLogType);
                m_Logger.Log("ChangeLogType", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, ex.Message);

                return TRESULT.TRESULT_UNEXPECTED;
            }
        }


        /// <summary>
        /// This function will disconnect with the engines and releases all the allocated memory.
        /// </summary>
        /// <returns>bool -> returns true upon success and false upon failure of cleanup operation.</returns>
        public bool Cleanup()
        {
            // The lock covers the whole try/catch, so teardown cannot interleave with device or
            // clip-manager calls from other threads.
            bool rtrn = true;
            lock (lockThis)
            try
            {
                if (m_ClipManagerList != null)
                {
                    IEnumerator rLIter = null;
                    rLIter = m_ClipManagerList.GetEnumerator();

                    if (rLIter != null)
                    {
                        // Walks the enumerator by count instead of foreach; every entry is cast to
                        // ClipManager, so each item in the list must be that class.
                        for (int iLoop = m_ClipManagerList.Count; iLoop > 0; iLoop--)
                        {
                            rLIter.MoveNext();
                            ClipManager clipManager = (ClipManager)(rLIter.Current);
                            clipManager.Cleanup();
                            clipManager = null;
                        }
                    }
                    m_ClipManagerList.Clear();
                    // Nulling the list makes a second Cleanup skip this block and makes
                    // GetClipManager return TRESULT_FAIL afterwards.
                    m_ClipManagerList = null;
                }
                if (m_DeviceList != null)
                {
                    IEnumerator rLIter = null;
                    rLIter = m_DeviceList.GetEnumerator();

                    if (rLIter != null)
                    {
                        // Devices are cleaned with Cleanup(true) whatever their client reference
                        // counts; anything that is not an RMStreamDevice is cast to
                        // RMTrinityStreamDevice.
                        for (int iLoop = m_DeviceList.Count; iLoop > 0; iLoop--)
                        {
                            rLIter.MoveNext();
                            object streamDevice = rLIter.Current;
                            if (streamDevice is RMStreamDevice) ((RMStreamDevice)streamDevice).Cleanup(true); else ((RMTrinityStreamDevice)streamDevice).Cleanup(true);
                            streamDevice = null;
                        }
                    }
                    m_DeviceList.Clear();
                    m_DeviceList = null;
                }
                if (m_objRenderingLoadManager != null)
                {
                    m_objRenderingLoadManager.Cleanup();
                    m_objRenderingLoadManager = null;
                }
                // Torn down last; from here on Log becomes a no-op.
                if (m_Logger != null)
                {
                    m_Logger.Cleanup();
                    m_Logger = null;
                }
                return rtrn;
            }
            catch (Exception ex)
            {
                // An exception stops teardown at that point, so fields not yet reached keep their
                // objects; the finalizer's later Cleanup call picks up from what remains.
                rtrn = false;
                ExceptionFormatter.Format(out m_xmlObjLastErrorInfo, this.ToString(),
                                "Cleanup",
                                (int)TRESULT.TRESULT_UNEXPECTED,
                                ex.Message);

                return rtrn;
            }
        }

        public TRESULT Initialize(string initParameters)
        {
            TRESULT tr_rtrn = TRESULT.TRESULT_OK;
            m_Logger.Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_INFO,
                        "Param1: " + initParameters);
            return tr_rtrn;
        }

        /// <summary>
        /// This function will return the capabilities of the Rendering Manager.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT GetCapabilities(ref string strCapabilities)
        {
            TRESULT tr_rtrn = TRESULT.TRESULT_OK;

            return tr_rtrn;
        }

        /// <summary>
        /// This function will return the Graphics Adapter Information.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT GetGraphicsAdapterInfo(ref string strGraphicAdapterInfo)
        {
            TRESULT rtrn = TRESULT.TRESULT_OK;


            return rtrn;
        }

        /// <summary>
        /// This function will return the Monitor Information.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT GetMonitorInfo(ref string strMonitorInfo)
        {

            TRESULT rtrn = TRESULT.TRESULT_OK;





            return rtrn;
        }

        /// <summary>
        /// This function will return the DirectX related Information
        /// for the DirectX support.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT GetDirectXInfo(ref string strDirectXInfo)
        {

            TRESULT rtrn = TRESULT.TRESULT_OK;





            return rtrn;
        }

        /// <summary>
        /// This function will load the respective device adapter and connect to the device.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT GetStreamDevice(bool bUseExistingSession, string deviceType, string deviceConnParameters,
                                       string adapterAssemblyInfo, string progID, string className, ref IRMStreamDevice streamDevice)
        {
            // New devices are created only while streamDevice is still null after the reuse
            // search, so callers should pass null; a non-null incoming value that finds no match
            // comes back unchanged with TRESULT_OK.
            TRESULT rtrn = TRESULT.TRESULT_OK;

            try
            {
                lock (lockThis)
                {

                    // The parsed object serves only to validate the XML and to supply the address
                    // for reuse; InitDevice receives the raw XML string.
                    streamDeviceConnectionParameters connParams = (streamDeviceConnectionParameters)TrinityXmlSerializeHelper.DeserializeXmlString(deviceConnParameters, typeof(streamDeviceConnectionParameters));

                    if (connParams == null)
                    {
                        Log("GetStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, "Invalid Device Connection Param XML");
                        return TRESULT.TRESULT_INVALIDARG;
                    }


                    if (m_bUseSigleDeviceConnection)
                    {
                        if (m_DeviceList != null)
                        {
                            IEnumerator rLIter = null;
                            rLIter = m_DeviceList.GetEnumerator();

                            if (rLIter != null)
                            {
                                for (int iLoop = m_DeviceList.Count; iLoop > 0; iLoop--)
                                {
                                    rLIter.MoveNext();
                                    IRMStreamDevice rLStreamDevice = (IRMStreamDevice)(rLIter.Current);

                                    // Both address and device type must match; a known address
                                    // with a different device type opens a new connection.
                                    if ((rLStreamDevice.Address == connParams.address) && (rLStreamDevice.DeviceType == deviceType))
                                    {
                                        streamDevice = rLStreamDevice;
                                        rLStreamDevice.AddClientReference();
                                        iLoop = -1; //break of the loop - There might be more device connections, we need to return the first device connection
                                        Log("GetStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Reused Device Connection");
                                    }
                                }
                            }
                        }
                    }
                    if (streamDevice == null)
                    {
                        Log("GetStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Opening a New Device Connection");
                        // The ID is consumed before the adapter is loaded, so a failed load still
                        // advances the shared counter and leaves a gap in IDs.
                        uint deviceID = (uint)System.Threading.Interlocked.Increment(ref m_DeviceID);
                        IVideoDevice vDevice = null;

                        // The adapter's reported type picks the wrapper: TDA_Native builds an
                        // RMStreamDevice and passes the adapter to InitDevice, while any other
                        // known type builds an RMTrinityStreamDevice that gets the adapter and
                        // config service in its constructor.
                        Trinity.Runtime.Rendering.TDA_TYPE tdaType = GetStreamDeviceType(adapterAssemblyInfo, className, ref vDevice);

                        if (tdaType == TDA_TYPE.TDA_Unknown)
                        {
                            return TRESULT.TRESULT_FAIL;
                        }
                        else if (tdaType == TDA_TYPE.TDA_Native)
                        {
                            RMStreamDevice newStreamDevice = new RMStreamDevice(deviceID);
                            if (newStreamDevice == null)
                            {
                                Log("GetStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, "Device session creation failed");
                                return TRESULT.TRESULT_FAIL;
                            }

                            rtrn = newStreamDevice.InitDevice(deviceType, deviceConnParameters, adapterAssemblyInfo, progID, className, TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, vDevice);
                            if (rtrn != TRESULT.TRESULT_OK)
                            {
                                Log("GetStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, "Failed to Initialize Device");
                                // A device that fails to initialize is cleaned up and never added,
                                // so the list holds only initialized devices.
                                newStreamDevice.Cleanup(true);
                                newStreamDevice = null;
                                return rtrn;
                            }

                            streamDevice = newStreamDevice;
                            // The creating caller counts as the first client reference, which a
                            // matching ReleaseStreamDevice later takes back.
                            newStreamDevice.AddClientReference();

                            if (m_DeviceList != null)
                            {
                                m_DeviceList.Add(newStreamDevice);
                            }

                        }
                        else
                        {
                            // Receives m_ConfigService as it stands now; setting ConfigService
                            // afterwards does not reach a device already built.
                            RMTrinityStreamDevice newStreamDevice = new RMTrinityStreamDevice(deviceID, vDevice, m_ConfigService);
                            if (newStreamDevice == null)
                            {
                                Log("GetStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, "Device session creation failed");
                                return TRESULT.TRESULT_FAIL;
                            }

                            rtrn = newStreamDevice.InitDevice(deviceType, deviceConnParameters, adapterAssemblyInfo, progID, className, TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR);
                            if (rtrn != TRESULT.TRESULT_OK)
                            {
                                Log("GetStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, "Failed to Initialize Device");
                                newStreamDevice.Cleanup(true);
                                newStreamDevice = null;
                                return rtrn;
                            }
                            streamDevice = newStreamDevice;
                            newStreamDevice.AddClientReference();

                            if (m_DeviceList != null)
                            {
                                m_DeviceList.Add(newStreamDevice);
                            }                            
                        }
                    }

                    Log("GetStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Leaving GetStreamDevice");
                    }
                    return rtrn;
                }
            
            catch (Exception ex)
            {

                // The raw connection XML is stored with the message in the last-error object;
                // leaving the lock block through the exception releases the lock.
                rtrn = TRESULT.TRESULT_UNEXPECTED;
                ExceptionFormatter.Format(out m_xmlObjLastErrorInfo, this.ToString(),
                                "GetStreamDevice",
                                (int)rtrn,
                                ex.Message,
                                1, deviceConnParameters);
                Log("GetStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, ex.Message);
                return rtrn;
            }
        }

        /// <summary>
        /// Loads the adapter assembly from a path, creates the named class through its
        /// parameterless constructor and reads its TDA_TYPE through ITrinityCustomTDA. A missing
        /// file, an unknown class name (GetType returns null and CreateInstance then throws), or a
        /// class lacking IVideoDevice or ITrinityCustomTDA all throw and end in the catch, which
        /// logs the stack trace and returns TDA_Unknown.
        /// </summary>
        private TDA_TYPE GetStreamDeviceType(string adapterAssemblyInfo, string className, ref IVideoDevice vDevice)
        {
            try
            {
                Assembly loadedVDeviceAssembly = null;
                Type vDeviceType = null;

                // The flag is static, so simulation replaces the caller's adapter path and class
                // name for every manager.
                if (simulationModeSettings.bUseSimulatorDevice == true)
                {

                    loadedVDeviceAssembly = Assembly.LoadFrom(simulationModeSettings.strSimulatorAssemblyInfo);
                    if (loadedVDeviceAssembly == null)
                    {
                        Log("GetStreamDeviceType", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, "Failed to Load Device Adapter Assembly");
                        return TDA_TYPE.TDA_Unknown;
                    }
                    vDeviceType = loadedVDeviceAssembly.GetType(simulationModeSettings.strSimulatorClassName, false);

                    vDevice = (IVideoDevice)(Activator.CreateInstance(vDeviceType));
                    if (vDevice == null)
                    {
                        Log("GetStreamDeviceType", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, "Not able to find Device Adapter object");
                        return TDA_TYPE.TDA_Unknown;
                    }


                }
                else
                {
                    loadedVDeviceAssembly = Assembly.LoadFrom(adapterAssemblyInfo);
                    if (loadedVDeviceAssembly == null)
                    {
                        Log("GetStreamDeviceType", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, "Failed to Load Device Adapter Assembly");
                        return TDA_TYPE.TDA_Unknown;
                    }
                    vDeviceType = loadedVDeviceAssembly.GetType(className, false);

                    vDevice = (IVideoDevice)(Activator.CreateInstance(vDeviceType));
                    if (vDevice == null)
                    {
                        Log("GetStreamDeviceType", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR, "Not able to find Device Adapter object");
                        return TDA_TYPE.TDA_Unknown;
                    }


                }
                // vDevice is already set here; if this cast throws, the catch returns TDA_Unknown
                // and GetStreamDevice fails without using the instance.
                ITrinityCustomTDA customTDA = (ITrinityCustomTDA)vDevice;

                return customTDA.RenderingTDAType;
            }
            catch (Exception ex)
            {
                Log("GetStreamDeviceType", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, "[Message]" + ex.Message + "::[Stacktrace]" + ex.StackTrace);
                return TDA_TYPE.TDA_Unknown;
            }
        }
        /// <summary>
        /// This function will release the stream device session.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT ReleaseStreamDevice(ref IRMStreamDevice streamDevice)
        {
            // Each call removes one client reference; the device is cleaned up and removed from
            // the list only when the count reaches zero. Example: a device reused once holds 2;
            // the first release leaves 1 and only clears the caller's ref, the second drops to 0,
            // cleans up and unlists it. A null ref returns TRESULT_OK with nothing done.
            TRESULT rtrn = TRESULT.TRESULT_OK;
            Log("ReleaseStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Releasing Device");
            try
            {
                lock (lockThis)
                {
                    if (streamDevice != null)
                    {
                        if (streamDevice is RMStreamDevice)
                        {
                            RMStreamDevice rLStreamDevice = (RMStreamDevice)streamDevice;
                            rLStreamDevice.RemoveClientReference();
                            if (rLStreamDevice.ClientReferences > 0)
                            {
                                rLStreamDevice = null;
                                streamDevice = null;
                            }
                            else
                            {
                                // A cleanup failure is only logged, so the device is still removed
                                // from the list and the call still returns TRESULT_OK.
                                try
                                {
                                    rLStreamDevice.Cleanup(true);
                                }
                                catch (Exception innerExc)
                                {
                                    Log("ReleaseStreamDevice StreamDevice.Cleaup", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, innerExc.Message);
                                }
                                if (m_DeviceList != null)
                                {
                                    m_DeviceList.Remove(rLStreamDevice);
                                }
                                rLStreamDevice = null;
                                streamDevice = null;
                            }
                        }
                        else
                        {
                            // Any device that is not an RMStreamDevice is cast to
                            // RMTrinityStreamDevice; another IRMStreamDevice implementation fails
                            // the cast and returns TRESULT_UNEXPECTED.
                            RMTrinityStreamDevice rLStreamDevice = (RMTrinityStreamDevice)streamDevice;
                            rLStreamDevice.RemoveClientReference();
                            if (rLStreamDevice.ClientReferences > 0)
                            {
                                rLStreamDevice = null;
                                streamDevice = null;
                            }
                            else
                            {
                                try
                                {
                                    rLStreamDevice.Cleanup(true);
                                }
                                catch (Exception innerExc)
                                {
                                    Log("ReleaseStreamDevice StreamDevice.Cleaup", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, innerExc.Message);
                                }
                                if (m_DeviceList != null)
                                {
                                    m_DeviceList.Remove(rLStreamDevice);
                                }
                                rLStreamDevice = null;
                                streamDevice = null;
                            }
                        }
                    }
                    Log("ReleaseStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Leaving ReleaseStreamDevice");
                    return rtrn;
                }
            }
            catch (Exception ex)
            {
                rtrn = TRESULT.TRESULT_UNEXPECTED;
                ExceptionFormatter.Format(out m_xmlObjLastErrorInfo, this.ToString(),
                                "ReleaseStreamDevice",
                                (int)rtrn,
                                ex.Message);
                Log("ReleaseStreamDevice", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, ex.Message);
                return rtrn;
            }
        }

        /// <summary>
        /// This function will release the stream device session.
        /// It is released irrespective of multiple connections.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT ReleaseStreamDeviceFinal(ref IRMStreamDevice streamDevice)
        {
            // Ignores client references: the device is unlisted and cleaned up at once, and other
            // clients that got it through reuse keep references to the cleaned-up object. Cleanup
            // runs only when Remove finds the device, so a device already released or not from
            // this manager is just cleared from the caller's ref. A cleanup exception here goes to
            // the outer catch.
            TRESULT rtrn = TRESULT.TRESULT_OK;
            Log("ReleaseStreamDeviceFinal", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Releasing Device");
            try
            {
                lock (lockThis)
                {
                    if (streamDevice != null)
                    {
                        IRMStreamDevice rLStreamDevice = streamDevice;

                        //remove the reference from the Device List
                        if ((m_DeviceList != null) && (m_DeviceList.Remove(rLStreamDevice)))
                        {
                            if (rLStreamDevice is RMStreamDevice) ((RMStreamDevice)rLStreamDevice).Cleanup(true); else ((RMTrinityStreamDevice)rLStreamDevice).Cleanup(true);
                        }
                        rLStreamDevice = null;
                        streamDevice = null;
                    }
                    Log("ReleaseStreamDeviceFinal", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Leaving ReleaseStreamDeviceFinal");
                    return rtrn;
                }
            }
            catch (Exception ex)
            {
                rtrn = TRESULT.TRESULT_UNEXPECTED;
                ExceptionFormatter.Format(out m_xmlObjLastErrorInfo, this.ToString(),
                                "ReleaseStreamDeviceFinal",
                                (int)rtrn,
                                ex.Message);
                Log("ReleaseStreamDeviceFinal", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, ex.Message);
                return rtrn;
            }
        }

        /// <summary>
        /// This function will return a handle to the namespace of ClipManager
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT GetClipManager(ref IRMClipManager clipManager)
        {
            // Each call builds a fresh ClipManager with an ID from the static counter and hands it
            // this manager through Initialize; the caller's ref is set only after the new manager
            // is in the list.
            TRESULT rtrn = TRESULT.TRESULT_OK;
            try
            {
                lock (lockThis)
                {
                    Log("GetClipManager", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Entered GetClipManager");
                    uint clipMgrID = (uint)System.Threading.Interlocked.Increment(ref m_ClipMgrID);
                    ClipManager newClipManager = new ClipManager(clipMgrID);
                    if (newClipManager == null)
                    {
                        return TRESULT.TRESULT_FAIL;
                    }
                    IRenderingManager rLRenderingManager = this;
                    // The log level reaches Initialize as the enum's name converted to a string.
                    rtrn = newClipManager.Initialize(Convert.ToString(TRINITY_LOG_TYPE.TRINITY_LOGTYPE_ERROR), ref rLRenderingManager);
                    if (rtrn != TRESULT.TRESULT_OK)
                    {
                        newClipManager.Cleanup();
                        newClipManager = null;
                        clipManager = null;
                        return rtrn;
                    }

                    // After Cleanup the list is null, so the new manager is cleaned up again and
                    // the call returns TRESULT_FAIL, leaving the caller's ref as it was.
                    if (m_ClipManagerList == null)
                    {
                        newClipManager.Cleanup();
                        newClipManager = null;
                        return TRESULT.TRESULT_FAIL;
                    }
                    m_ClipManagerList.Add(newClipManager);
                    clipManager = newClipManager;
                    Log("GetClipManager", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Leaving GetClipManager");
                    return rtrn;
                }
            }
            catch (Exception ex)
            {
                // Cleans up and unlists whatever object the ref holds when the exception is
                // caught.
                if (clipManager != null)
                {
                    ClipManager rLClipManager = (ClipManager)clipManager;
                    rLClipManager.Cleanup();
                    m_ClipManagerList.Remove(clipManager);
                    rLClipManager = null;
                    clipManager = null;
                }
                rtrn = TRESULT.TRESULT_UNEXPECTED;
                ExceptionFormatter.Format(out m_xmlObjLastErrorInfo, this.ToString(),
                                "GetClipManager",
                                (int)rtrn,
                                ex.Message);

                return rtrn;
            }
        }

        /// <summary>
        /// This function will release the Clip Manager object.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT ReleaseClipManager(ref IRMClipManager clipManager)
        {
            // Cleans up before unlisting; if the cleanup throws, the manager stays in the list and
            // the caller's ref is left as it was. The ref is cast to ClipManager, so other
            // implementations return TRESULT_UNEXPECTED; a null ref returns TRESULT_OK.
            TRESULT rtrn = TRESULT.TRESULT_OK;
            try
            {
                lock (lockThis)
                {
                    Log("ReleaseClipManager", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Entered ReleaseClipManager");
                    if (clipManager != null)
                    {
                        ClipManager rLClipManager = (ClipManager)clipManager;
                        rLClipManager.Cleanup();
                        if (m_ClipManagerList != null)
                        {
                            m_ClipManagerList.Remove(clipManager);
                        }
                        rLClipManager = null;
                        clipManager = null;
                    }
                    Log("ReleaseClipManager", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "Leaving ReleaseClipManager");
                    return rtrn;
                }
            }
            catch (Exception ex)
            {
                rtrn = TRESULT.TRESULT_UNEXPECTED;
                ExceptionFormatter.Format(out m_xmlObjLastErrorInfo, this.ToString(),
                                "ReleaseStreamDevice",
                                (int)rtrn,
                                ex.Message);

                return rtrn;
            }
        }

        /// <summary>
        /// This function can be used to enable the RM auto throttling feature for disabling lazy rendering
        /// on slave nodes based on the CPU load.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT EnableAutoThrottling()
        {
            // Creates the load manager on the first call and reuses it afterwards, so a repeated
            // call starts polling again on the same object. DisableAutoThrottling and
            // SetAutoThrottlingParams return TRESULT_ENGINE_IS_NOT_AVAILBLE until this has run
            // once.
            TRESULT rtrn = TRESULT.TRESULT_OK;
            try
            {
                if (m_objRenderingLoadManager == null)
                {
                    m_objRenderingLoadManager = new RenderingLoadManager();
                }
                m_objRenderingLoadManager.startPollingCpuLoad();
                return rtrn;
            }
            catch (Exception ex)
            {
                rtrn = TRESULT.TRESULT_UNEXPECTED;
                Log("EnableAutoThrottling", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, ex.Message);
                return rtrn;
            }
        }

        /// <summary>
        /// This function can be used to disable the RM auto throttling feature.
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT DisableAutoThrottling()
        {
            // Stops polling but keeps the load manager, so a later EnableAutoThrottling restarts
            // the same instance.
            TRESULT rtrn = TRESULT.TRESULT_OK;
            try
            {
                if (m_objRenderingLoadManager == null)
                {
                    Log("DisableAutoThrottling", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "m_objRenderingLoadManager = null");
                    return TRESULT.TRESULT_ENGINE_IS_NOT_AVAILBLE;
                }
                m_objRenderingLoadManager.endPollingCpuLoad();
                return rtrn;
            }
            catch (Exception ex)
            {
                rtrn = TRESULT.TRESULT_UNEXPECTED;
                Log("DisableAutoThrottling", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, ex.Message);
                return rtrn;
            }
        }

        /// <summary>
        /// This function can be used to set the parameters for the auto throttling mechanism
        /// </summary>
        /// <returns>TRESULT</returns>
        public TRESULT SetAutoThrottlingParams(int CpuThreshold, int SeedFps, int SamplingDelay)
        {
            // The three values are forwarded unchanged, with no range checks here.
            TRESULT rtrn = TRESULT.TRESULT_OK;
            try
            {
                if (m_objRenderingLoadManager == null)
                {
                    Log("SetAutoThrottlingParams", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_TRACE, "m_objRenderingLoadManager = null");
                    return TRESULT.TRESULT_ENGINE_IS_NOT_AVAILBLE;
                }
                m_objRenderingLoadManager.SetAutoThrottlingParams(CpuThreshold, SeedFps, SamplingDelay);
                return rtrn;
            }
            catch (Exception ex)
            {
                rtrn = TRESULT.TRESULT_UNEXPECTED;
                Log("SetAutoThrottlingParams", TRINITY_LOG_TYPE.TRINITY_LOGTYPE_EXCEPTION, ex.Message);
                return rtrn;
            }
        }



        /// <summary>
        /// This function returns config service.
        /// </summary>
        /// <returns>IViewerSDK service</returns>
        public IViewerSDKFactory ConfigService
        {
            get
            {
                return m_ConfigService;
            }
            set
            {
                // Accepts a value only while the field is null. Example: setting A and then B
                // keeps A; setting null and then A keeps A.
                if (m_ConfigService == null)
                {
                    m_ConfigService = value;
                }
            }
        }

    }


}
