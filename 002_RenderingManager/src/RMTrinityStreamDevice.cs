/*
 * Routes stream-device requests to remote video systems: a map keyed by IP address holds each
 * system's adapter and, per remote master ID, an inner RMStreamDevice that does the rendering,
 * clip, snapshot and timeline work, both created on first use. XML requests resolve to a primary
 * key, which is the RemoteVMSIPAddress feature or else InitDevice's address, plus a master ID.
 * Adapter initialization and queries run on a worker thread: the caller selects an adapter, fills
 * m_OpParams and waits up to a minute for m_Result. Renderers and clip writers carry a
 * StreamDeviceKey that the release methods use to find their entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Text.RegularExpressions;
using System.Reflection;
using Trinity.Runtime.Types;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Device;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Utilities;
using Trinity.Common;

namespace Trinity.Services.RenderingManager
{
    #region RMTrinityStreamDevice
    /// <summary>
    /// Implements all three stream-device interface versions. The IRMStreamDevice members take the
    /// target from each request's own features. The IRMStreamDevice2 members take an extra
    /// TrinityDeviceRendererParams XML to pick the target inner device, and the IRMStreamDevice3
    /// sync-playback members do the same. Explicit implementations keep the versioned overloads
    /// apart from the public methods with similar names.
    /// </summary>
    class RMTrinityStreamDevice : IRMStreamDevice3, IRMStreamDevice2, IRMStreamDevice
    {
        #region Private Members
        /// <summary>
        /// Connection parameters parsed from InitDevice's XML. Only the address is read from it;
        /// that value becomes keyIPAddress and, after a successful init, m_DeviceAddress.
        /// </summary>
        streamDeviceConnectionParameters m_OpenDeviceParams;
        bool m_bCustomRenderingPreference;
        bool m_bTrinityClipWriterPreference = true;
        /// <summary>
        /// Set at the start of InitDevice and copied into every inner RMStreamDevice and
        /// StreamDeviceInfo this object creates, so InitDevice has to run before any renderer or
        /// clip writer request.
        /// </summary>
        string m_DeviceType;
        string m_DeviceAddress;
        /// <summary>
        /// Identifier given to the constructor. DeviceID and GetID return it, and every adapter
        /// receives it through SetDeviceID once it has initialized.
        /// </summary>
        uint m_DeviceID;
        /// <summary>
        /// The adapter currently selected for the worker thread. It starts as the constructor's
        /// device, and SetVideoDevice replaces it with the adapter stored under a primary key. It
        /// keeps the last selection after an operation returns, so it is shared state rather than a
        /// fixed device.
        /// </summary>
        IVideoDevice m_VideoDevice;
        static uint m_nDeviceRendererIDCounter;
        static uint m_ClipWriterID;
        bool m_bCustomClipWriterPreference;

        streamDeviceCapabilities m_streamDeviceCapabilities;
        /// <summary>
        /// Created in the constructor and released by Cleanup. Log checks it for null, so messages
        /// written after Cleanup still reach Trace.
        /// </summary>
        ITrinityLogger m_Logger;
        /// <summary>
        /// Filled by ExceptionFormatter.Format in the catch blocks of the renderer, clip writer and
        /// IRMStreamDevice2/3 methods, and read back by both GetLastErrorInfo overloads.
        /// </summary>
        TrinityErrorInfo m_xmlObjLastErrorInfo = new TrinityErrorInfo();
        IViewerSDKFactory m_ConfigService;
        Trinity.Runtime.Configuration.IPhysicalDeviceTypeList objPhysicalDeviceTypeList;
        Trinity.Runtime.Configuration.IAssemblyList objAssemblyList;
        /// <summary>
        /// Handshake flag between SetVideoDevice and the worker. It is set true when an adapter is
        /// selected and checked by each operation in ProcessGeneralOperation, where false yields
        /// TRESULT_INVALID_PARAM. The worker clears it after the call, so every dispatch needs its
        /// own SetVideoDevice first.
        /// </summary>
        bool bIsVideoDeviceSet;
        /// <summary>
        /// Log level from InitDevice. It is applied to each adapter through ChangeLogType and
        /// passed to every inner stream device.
        /// </summary>
        TRINITY_LOG_TYPE m_DeviceLogType;
        /// <summary>
        /// Counter for inner RMStreamDevice IDs. It is incremented before each creation, so the
        /// first inner device gets 1. CreateStreamDeviceInfo steps it back when that device fails
        /// to initialize.
        /// </summary>
        uint m_rmDeviceID;
        /// <summary>
        /// Count kept by AddClientReference and RemoveClientReference under lockThis.
        /// Cleanup(false) proceeds only while it is 0.
        /// </summary>
        uint m_ClientReferences;
        /// <summary>
        /// Central registry. It maps a primary key (a remote system's IP address) to a
        /// VideoDeviceInfo, which holds that system's adapter and its StreamDeviceInfo entries by
        /// remote master ID. It also answers lookups by (primary key, master ID) pair and by
        /// StreamDeviceKey. Cleanup sets it to null.
        /// </summary>
        VideoDeviceMap m_VideoDeviceMap = new VideoDeviceMap();
        /// <summary>
        /// Address from InitDevice's connection parameters, empty until InitDevice runs. It is the
        /// fallback primary key whenever a request carries no RemoteVMSIPAddress. Its adapter is
        /// also reselected after a remote adapter fails to initialize.
        /// </summary>
        string keyIPAddress = string.Empty;
        /// <summary>
        /// Worker thread for one adapter operation. It is created per dispatch and cleared
        /// afterwards, because a Thread object can be started only once.
        /// </summary>
        Thread m_SyncProcessThread;
        /// <summary>
        /// Out target for the worker's stream-returning adapter calls (OPEN_STREAM,
        /// ADD_CAMERA_SYNCPLAYBACK). The renderer paths reset it to null when they finish.
        /// </summary>
        IVideoStream m_videoStream;
        /// <summary>
        /// Request and response slot shared with the worker. The dispatcher writes the operation
        /// and param1/param2, and adapter calls write their results back into param1 or param2.
        /// </summary>
        OPERATION_DATA m_OpParams;
        /// <summary>
        /// Outcome slot shared with the worker. Each dispatcher presets it to success and the
        /// worker overwrites it with the adapter's result. A timed-out wait forces it to
        /// TRESULT_INVALID_PARAM.
        /// </summary>
        TRESULT m_Result;
        string mUniqueKey;
        bool mUniqueIDSpecified;
        /// <summary>
        /// Monitor object the public entry points take to guard the map, the reference count and
        /// the shared worker fields.
        /// </summary>
        object lockThis = new object();
        /// <summary>
        /// Wait limit for one worker operation, in milliseconds: 60000 ms is one minute.
        /// </summary>
        int ONE_MIN = 60000;
        /// <summary>
        /// Completion signal for the worker. It is a manual-reset event, so each dispatcher calls
        /// Reset before Start, and the worker's final Set releases the WaitOne.
        /// </summary>
        ManualResetEvent m_GeneralOperationEvent = new ManualResetEvent(false);
        #endregion

        #region Public Members
        /// <summary>
        /// Device type string from InitDevice; null until InitDevice runs.
        /// </summary>
        public string DeviceType
        {
            get
            {
                return m_DeviceType;
            }
        }
        /// <summary>
        /// Address of the base device. It is assigned only at the end of a successful InitDevice,
        /// so it stays null when initialization fails.
        /// </summary>
        public string Address
        {
            get
            {
                return m_DeviceAddress;
            }
        }
        public uint DeviceID
        {
            get
            {
                return m_DeviceID;
            }
        }

        /// <summary>
        /// Current count from AddClientReference and RemoveClientReference, read without the lock.
        /// Cleanup(false) uses it to decide whether to tear down.
        /// </summary>
        public uint ClientReferences
        {
            get
            {
                return m_ClientReferences;
            }
        }

        #endregion

        #region Event implementation
        /// <summary>
        /// Raised by OnDeviceEvent with the adapter's message text. It fires for every adapter
        /// whose DeviceEventHandler was wired up, whether the base device or a remote adapter
        /// created later.
        /// </summary>
        public event RenderingManagerEvent OnRMStreamDeviceEvent;

        #endregion

        #region Constructor
        /// <summary>
        /// Stores the ID, the base adapter and the config service, and creates the logger. The base
        /// adapter is not registered in the map until InitDevice runs.
        /// </summary>
        public RMTrinityStreamDevice(uint DeviceID, IVideoDevice videoDevice, IViewerSDKFactory ConfigService)
        {
            m_DeviceID = DeviceID;
            m_VideoDevice = videoDevice;
            m_ConfigService = ConfigService;
            m_Logger = new TrinityLogger();
            m_Logger.Initialize(ToString());
        }
        /// <summary>
        /// Finalizer that tears everything down with Cleanup(true), ignoring outstanding client
        /// references. It takes lockThis on the finalizer thread.
        /// </summary>
        ~RMTrinityStreamDevice()
        {
            Cleanup(true);
        }
        #endregion

        #region IRMStreamDevice implementation
        /// <summary>
        /// Initializes the base adapter given to the constructor. It registers that adapter in the
        /// map under the connection address, selects it, and runs INIT_DEVICE on the worker with
        /// the prog ID and the raw connection XML, waiting at most a minute. On success the adapter
        /// gets the log level, the device ID and event forwarding, and Address is set. On failure
        /// the adapter is cleaned up and dropped; on an exception this also happens and the
        /// exception is rethrown.
        /// </summary>
        public TRESULT InitDevice(string DeviceType, string openDeviceParams, string adapterAssemblyInfo, string progID, string className, TRINITY_LOG_TYPE DeviceLogType)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;
            try
            {
                // If the helper returns null, reading address below throws, and the catch cleans
                // up the adapter.
                m_OpenDeviceParams = (streamDeviceConnectionParameters)TrinityXmlSerializeHelper.DeserializeXmlString(openDeviceParams, typeof(streamDeviceConnectionParameters));

                m_DeviceType = DeviceType;
                m_DeviceLogType = DeviceLogType;

                // keyIPAddress must be set before SetVideoDevice, which looks the adapter up under
                // this key.
                keyIPAddress = m_OpenDeviceParams.address;

                Trace.WriteLine("Kiran: NVR Rendering: Init Device: Before m_VideoDeviceMap.Add. IPAddr:" + keyIPAddress + " Value: "+ m_VideoDevice);
                // The map entry has to exist before SetVideoDevice, because SetVideoDevice reads
                // the adapter back out of the map rather than using m_VideoDevice directly.
                m_VideoDeviceMap.Add(keyIPAddress, m_VideoDevice);
                Trace.WriteLine("Kiran: NVR Rendering: Init Device: After m_VideoDeviceMap.Add. IPAddr: " + keyIPAddress);

                SetVideoDevice(keyIPAddress);

                // For INIT_DEVICE the worker calls Initialize(param1, param2), here with the prog
                // ID and the connection XML exactly as received.
                m_OpParams.param1 = progID;
                m_OpParams.param2 = openDeviceParams;
                m_OpParams.operation = OPERATIONS.INIT_DEVICE;
                m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;

                // Preset to success; the worker overwrites it with the result of Initialize.
                m_Result = TRESULT.TRESULT_SUCCESSFUL;

                // A new Thread is needed for every dispatch, because the field is cleared after
                // each one and a started Thread cannot be restarted.
                if (m_SyncProcessThread == null)
                {
                    m_SyncProcessThread = new Thread(ProcessGeneralOperation);
                }
                // Reset comes before Start so that a Set left over from an earlier operation
                // cannot satisfy this wait.
                m_GeneralOperationEvent.Reset();
                m_SyncProcessThread.Start();

                // Waits up to ONE_MIN (60000 ms). A false return means the worker did not signal
                // in time, and the result is then forced to failure.
                bool bstat = m_GeneralOperationEvent.WaitOne(ONE_MIN);
                if (bstat == false)
                {
                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                    Log("InitDevice", TRINITY_LOG_TYPE.INFO, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                }
                // The worker is aborted and discarded on every path, finished or not, so the next
                // dispatch builds a new thread. If Abort itself throws, the catch still clears the
                // thread field and the pending stream.
                if (m_SyncProcessThread != null)
                {
                    try
                    {
                        m_SyncProcessThread.Abort();
                        m_SyncProcessThread = null;
                    }
                    catch (Exception ex)
                    {
                        m_SyncProcessThread = null;
                        m_videoStream = null;
                    }
                }
                

                // Failure cleans up the base adapter and nulls m_VideoDevice, so Address stays
                // unset.
                if (m_Result != TRESULT.TRESULT_SUCCESSFUL)
                {
                    m_VideoDevice.Cleanup();
                    m_VideoDevice = null;
                    Log("InitDevice", TRINITY_LOG_TYPE.ERROR, "Device Adapter Initialize Failed");
                    return m_Result;
                }
                ((ILocalVideoDeviceBase)m_VideoDevice).ChangeLogType(DeviceLogType);
                ((ILocalVideoDeviceBase)m_VideoDevice).SetDeviceID(m_DeviceID);
                ((ILocalVideoDeviceBase)m_VideoDevice).DeviceEventHandler += new DeviceEvent(OnDeviceEvent);

                // Address is assigned only after the adapter has been wired up with log level,
                // device ID and event forwarding. The casts above throw if the adapter does not
                // implement ILocalVideoDeviceBase, which lands in the catch.
                m_DeviceAddress = m_OpenDeviceParams.address;
            }
            catch (Exception ex)
            {
                // Cleanup and the log entry run only while an adapter is still held. The exception
                // is then rethrown to the caller, whereas most methods here turn exceptions into a
                // TRESULT.
                if (m_VideoDevice != null)
                {
                    m_VideoDevice.Cleanup();
                    m_VideoDevice = null;
                    Log("InitDevice", TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                }
                throw ex;
            }
            return tResult;
        }

        /// <summary>
        /// Loads a device adapter by reflection and instantiates the class through its
        /// parameterless constructor. In simulation mode the simulator assembly and class from
        /// RenderingManager.simulationModeSettings replace the arguments. The result is cast to
        /// IVideoDevice, so a type that does not implement it throws InvalidCastException. A class
        /// name that is not found makes GetType return null (throwOnError is false), and
        /// CreateInstance then throws. Every exception is rethrown.
        /// </summary>
        public TRESULT GetDeviceObject(string adapterAssemblyInfo, string className, ref IVideoDevice device)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;
            Assembly assembly = null;
            try
            {
                // Simulation mode is a process-wide setting read on every call, so it also applies
                // to the remote adapters created by GetRenderer and CreateStreamDeviceInfo.
                if (RenderingManager.simulationModeSettings.bUseSimulatorDevice)
                {
                    assembly = Assembly.LoadFrom(RenderingManager.simulationModeSettings.strSimulatorAssemblyInfo);
                    if (assembly == null)
                    {
                        Log("GetDeviceObject", TRINITY_LOG_TYPE.ERROR, "Failed to Load Device Adapter Assembly");
                        tResult = TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                    }
                    Type type = assembly.GetType(RenderingManager.simulationModeSettings.strSimulatorClassName, false);
                    device = (IVideoDevice)Activator.CreateInstance(type);
                    if (device == null)
                    {
                        tResult = TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                    }
                }
                else
                {
                    assembly = Assembly.LoadFrom(adapterAssemblyInfo);
                    if (assembly == null)
                    {
                        Log("GetDeviceObject", TRINITY_LOG_TYPE.ERROR, "Failed to Load Device Adapter Assembly");
                        tResult = TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                    }
                    Type type = assembly.GetType(className, false);
                    device = (IVideoDevice)Activator.CreateInstance(type);
                    if (device == null)
                    {
                        tResult = TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                    }
                }
                return tResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Tears down the map, the selected adapter and the logger. With bIgnoreReferences false it
        /// returns false and releases nothing while any client reference is outstanding. With true,
        /// or at zero references, it forces the count to 0 and releases everything. Afterwards
        /// m_VideoDeviceMap is null, which the sync-playback methods treat as an empty map.
        /// </summary>
        public bool Cleanup(bool bIgnoreReferences)
        {
            bool bResult = true;

            try
            {
                lock (lockThis)
                {
                    // The decision and the count reset happen inside one lock, so an
                    // AddClientReference cannot land between the check and the reset.
                    if ((bIgnoreReferences) || (ClientReferences == 0))
                    {
                        m_ClientReferences = 0;
                    }
                    else
                    {
                        return false;
                    }
                }

                lock (lockThis)
                {
                    // Each member is released once and then nulled, so a second Cleanup, for
                    // example from the finalizer, finds nothing left to release.
                    if (m_VideoDeviceMap != null)
                    {
                        m_VideoDeviceMap.Cleanup();
                        m_VideoDeviceMap = null;
                    }

                    if (m_VideoDevice != null)
                    {
                        m_VideoDevice.Cleanup();
                        m_VideoDevice = null;
                    }
                    if (m_Logger != null)
                    {
                        m_Logger.Cleanup();
                        m_Logger = null;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// Counts a client of this object and pairs with RemoveClientReference. This count is
        /// separate from the per-inner-device counts that GetRenderer and the release methods
        /// adjust on RMStreamDevice.
        /// </summary>
        public void AddClientReference()
        {
            Log("AddClientReference", TRINITY_LOG_TYPE.INFO, "Stream Device Client Reference Added");
            lock (lockThis)
            {
                m_ClientReferences++;
            }
        }

        /// <summary>
        /// Must follow a matching AddClientReference. The counter is unsigned, so a decrement at 0
        /// wraps it to 4294967295, and Cleanup(false) would then refuse to run.
        /// </summary>
        public void RemoveClientReference()
        {
            Log("RemoveClientReference", TRINITY_LOG_TYPE.INFO, "Stream Device Client Reference Removed ");

            lock (lockThis)
            {
                m_ClientReferences--;
            }
        }

        /// <summary>
        /// Handler wired to each adapter's DeviceEventHandler. It passes the message unchanged to
        /// OnRMStreamDeviceEvent subscribers and does nothing when there are none.
        /// </summary>
        public void OnDeviceEvent(string DevicEventMsg)
        {
            if (OnRMStreamDeviceEvent != null)
            {
                OnRMStreamDeviceEvent(DevicEventMsg);
            }
        }

        /// <summary>
        /// Writes one message to the logger while the logger exists, and always to Trace. Many
        /// callers pass whole request XML as the message, which is why the text is masked first.
        /// </summary>
        internal void Log(string strFunName, TRINITY_LOG_TYPE sLogType, string strLogMsg)
        {
            // The value of a request's RemoteVMSPassword feature is not logged
            strLogMsg = Regex.Replace(strLogMsg, @"(RemoteVMSPassword\s*</Key>\s*<Value>)[^<]*", "$1*****", RegexOptions.IgnoreCase);
            // The replacement keeps the captured key and the opening Value tag and swaps only the
            // text up to the next '<'. For example, <Key>RemoteVMSPassword</Key>
            // <Value>abc</Value> becomes <Key>RemoteVMSPassword</Key> <Value>*****</Value>. Both
            // sinks below receive the masked text.
            if (m_Logger != null)
            {
                m_Logger.Log(strFunName, sLogType, strLogMsg);
            }
            Trace.WriteLine("12345: " + strFunName + " :: " + sLogType + " :: " + strLogMsg);
        }

        /// <summary>
        /// Serializes the last recorded error info to XML into LastErrorInfo and returns the
        /// serializer's result. It returns false when no error object exists, and false after
        /// logging if serialization throws.
        /// </summary>
        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            bool bResult = true;
            try
            {
                if (m_xmlObjLastErrorInfo != null)
                {
                    bResult = TrinityXmlSerializeHelper.SerializeToXmlString(m_xmlObjLastErrorInfo, ref LastErrorInfo);
                }
                else
                {
                    bResult = false;
                }
                return bResult;
            }
            catch (Exception ex)
            {
                Log("GetLastErrorInfo", TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the stored error object, or null when there is none.
        /// </summary>
        public TrinityErrorInfo GetLastErrorInfo()
        {
            if (m_xmlObjLastErrorInfo != null)
            {
                return m_xmlObjLastErrorInfo;
            }
            return null;
        }

        public uint GetID()
        {
            return m_DeviceID;
        }

        /// <summary>
        /// These IRMStreamDevice members are not served at this level and return
        /// TRESULT_FUNCTION_NOT_IMPLEMENTED. The IRMStreamDevice2 overloads further down, which
        /// name a target device, do this work.
        /// </summary>
        public TRESULT GetConfiguration(string selector, ref string configurationResult)
        {
            return TRESULT.TRESULT_FUNCTION_NOT_IMPLEMENTED;
        }
        public TRESULT GetCapabilities(ref string strCapabilities)
        {
            return TRESULT.TRESULT_FUNCTION_NOT_IMPLEMENTED;
        }

        public TRESULT EnumerateClips(string enumerateClipCriteria, ref string clipDataResult)
        {
            return TRESULT.TRESULT_FUNCTION_NOT_IMPLEMENTED;
        }

        public TRESULT GetTimelineData(string timelineDataCriteria, ref string timelineResult)
        {
            return TRESULT.TRESULT_FUNCTION_NOT_IMPLEMENTED;
        }

        public TRESULT GetSnapshots(string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            return TRESULT.TRESULT_FUNCTION_NOT_IMPLEMENTED;
        }

        public TRESULT GetPeriodicSnapshots(string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            return TRESULT.TRESULT_FUNCTION_NOT_IMPLEMENTED;
        }

        /// <summary>
        /// Builds a renderer for a camera on a remote system. It resolves the primary key and
        /// adapter, creating and initializing the adapter on first use, then finds or creates the
        /// inner RMStreamDevice for the remote master ID. It asks the remote system for the
        /// camera's stream parameters and lets the StreamDeviceInfo create the renderer. A returned
        /// renderer is tagged with its StreamDeviceKey and counted on the inner device, which
        /// ReleaseRenderer reverses. Any exception yields TRESULT_UNSUCCESSFUL, a null renderer and
        /// recorded error info.
        /// </summary>
        public TRESULT GetRenderer(string rendererInitializeParameters, ref IRMRenderer renderer)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;

            Log("GetRenderer", TRINITY_LOG_TYPE.INFO, "GetRenderer Entry");

            Trace.WriteLine("Kiran: NVR Rendering: GetRenderer Entry");
            
            lock (lockThis)
            {
                try
                {
                    // The check applies to the adapter selected by the last operation, which is
                    // not necessarily the base device. ITrinityCustomTDA is required because the
                    // GENERAL_GET steps below call its GetInfo.
                    if (m_VideoDevice == null || !(m_VideoDevice is ITrinityCustomTDA))
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    DeviceRendererInitParameters viewerRendInitParam = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));

                    // A null deserialization result is reported as invalid input rather than
                    // thrown.
                    if (viewerRendInitParam == null)
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "rendererInitializeParameters xls object serialization failed, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    if (viewerRendInitParam.openRetrievalStreamParameters == null)
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "openRetrievalStreamParameters object is null, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    if (viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams == null)
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams object is null, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    // The viewer's videoSource is the camera's callup number on the remote system
                    // and is used to query the camera. MasterID selects the inner stream device,
                    // and MasterType seeds a new StreamDeviceInfo. Address replaces videoSource in
                    // the request forwarded to the renderer. Non-numeric text throws
                    // FormatException, which ends in the catch.
                    int callup = System.Convert.ToInt32(viewerRendInitParam.openRetrievalStreamParameters.videoSource);
                    int remoteMasterID = System.Convert.ToInt32(viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.MasterID);
                    int remoteMasterType = System.Convert.ToInt32(viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.MasterType);
                    int remoteAddress = System.Convert.ToInt32(viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Address);

                    // Connection details come from openRetrievalStreamParameters.Features. The
                    // assembly settings read further down come from
                    // remoteStreamInitParams.Features instead.
                    ConnectionInfo conInfo = GetIPFromRendererInitParam(viewerRendInitParam.openRetrievalStreamParameters.Features);

                    VideoDeviceInfo vidDevInfo = null;

                    // Primary key rule: use the request's RemoteVMSIPAddress when present,
                    // registering an empty VideoDeviceInfo for a new address. Otherwise fall back
                    // to keyIPAddress, which must already be in the map.
                    string primaryKey = conInfo.IPAddress;
                    if (!string.IsNullOrEmpty(conInfo.IPAddress))
                    {
                        if (m_VideoDeviceMap.ContainsKey(conInfo.IPAddress))
                        {
                            vidDevInfo = m_VideoDeviceMap[conInfo.IPAddress];
                        }
                        else
                        {
                            vidDevInfo = new VideoDeviceInfo();
                            Trace.WriteLine("Kiran: NVR Rendering: GetRenderer before m_VideoDeviceMap.Add Key: " + conInfo.IPAddress + " Value: " + vidDevInfo.ToString());
                            m_VideoDeviceMap.Add(conInfo.IPAddress, vidDevInfo);
                            Trace.WriteLine("Kiran: NVR Rendering: GetRenderer after m_VideoDeviceMap.Add: IPAddr:" + conInfo.IPAddress);
                        }
                    }
                    else
                    {
                        // Without an IP the request targets the base adapter's entry. If
                        // InitDevice never registered that entry, the request fails.
                        primaryKey = keyIPAddress;
                        if (m_VideoDeviceMap.ContainsKey(keyIPAddress))
                        {
                            vidDevInfo = m_VideoDeviceMap[keyIPAddress];
                        }
                        else
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "m_VideoDeviceMap doesnt contain keyIPAddress=" + keyIPAddress);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }
                    }

                    TRESULT ret;

                    // An entry without an adapter, whether new or left empty by an earlier failed
                    // init, gets its adapter created here. A failed attempt is therefore retried
                    // on the next request.
                    if (vidDevInfo.VideoDevice == null)
                    {
                        // remoteStreamInitParams.Features must be present, because it names the
                        // adapter's assembly and class.
                        if (viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features == null ||
                            viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features.Length <= 0)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams.Features object is empty, Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }

                        string strAssemblyPath = string.Empty;
                        string strAssemblyName = string.Empty;
                        string strClassName = string.Empty;
                       
                        // Keys are matched case-insensitively, and the last occurrence of a key
                        // wins. Only path and class are required for the adapter; the assembly
                        // name may be empty and is passed to Initialize as given.
                        foreach (KeyValue item in viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features)
                        {
                            if (string.Compare(item.Key, "trinityassemblypath", true) == 0)
                            {
                                strAssemblyPath = item.Value;
                            }
                            else if (string.Compare(item.Key, "trinityassemblyname", true) == 0)
                            {
                                strAssemblyName = item.Value;
                            }
                            else if (string.Compare(item.Key, "trinityclassname", true) == 0)
                            {
                                strClassName = item.Value;
                            }
                        }

                        if (string.IsNullOrEmpty(strAssemblyPath) || string.IsNullOrEmpty(strClassName))
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "strAssemblyPath or strClassName is empty, Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }

                        IVideoDevice videoDevice = null;
                        // GetDeviceObject rethrows loading errors, so a bad path or class ends in
                        // the catch below rather than in this result check.
                        ret = GetDeviceObject(strAssemblyPath, strClassName, ref videoDevice);

                        if (ret != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "New VideoDevice creation failed: TRESULT=" + ret.ToString() + ", Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }
                        // The adapter is stored before it is initialized so that
                        // SetVideoDevice(primaryKey) can select it from the map.
                        vidDevInfo.VideoDevice = videoDevice;

                        // Initialize DeviceConnectionParmas here
                        streamDeviceConnectionParameters conParam = new streamDeviceConnectionParameters();

                        // The new adapter connects to the remote system's address with its I/O
                        // HTTP port. The port defaults to 20007 when the features carry no
                        // RemoteVMSPort, and a non-numeric port throws into the catch.
                        conParam.address = primaryKey;
                        conParam.IOHTTPPort = System.Convert.ToInt32(conInfo.IOHttpport);
                        conParam.username = conInfo.Username;
                        conParam.password = conInfo.Password;

                        string strOpenTrinityConParams = string.Empty;
                        // The serialized connection XML becomes the second argument of Initialize.
                        bool bSer = TrinityXmlSerializeHelper.SerializeToXmlString(conParam, ref strOpenTrinityConParams);
                        if (!bSer)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "XML serialization of new connectioninfo failed.");
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }
                        
                        // Selecting the new adapter points m_VideoDevice at it. On success it
                        // stays selected after this method returns.
                        SetVideoDevice(primaryKey);

                        m_OpParams.param1 = strAssemblyName;
                        m_OpParams.param2 = strOpenTrinityConParams;
                        m_OpParams.operation = OPERATIONS.INIT_DEVICE;
                        m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;

                        m_Result = TRESULT.TRESULT_SUCCESSFUL;

                        if (m_SyncProcessThread == null)
                        {
                            m_SyncProcessThread = new Thread(ProcessGeneralOperation);
                        }
                        m_GeneralOperationEvent.Reset();
                        m_SyncProcessThread.Start();

                        // Same bounded wait and unconditional abort as in InitDevice.
                        bool bstat = m_GeneralOperationEvent.WaitOne(ONE_MIN);
                        if (bstat == false)
                        {
                            m_Result = TRESULT.TRESULT_INVALID_PARAM;
                            Log("GetRenderer", TRINITY_LOG_TYPE.INFO, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                        }
                        if (m_SyncProcessThread != null)
                        {
                            try
                            {
                                m_SyncProcessThread.Abort();
                                m_SyncProcessThread = null;
                            }
                            catch (Exception ex)
                            {
                                m_SyncProcessThread = null;
                                m_videoStream = null;
                            }
                        }


                        // Failure rolls back: the new adapter is cleaned up and its slot in the
                        // entry is cleared for a later retry. The base adapter under keyIPAddress
                        // is then reselected.
                        if (m_Result != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            m_VideoDevice.Cleanup();
                            vidDevInfo.VideoDevice = null;
                            SetVideoDevice(keyIPAddress);
                            Log("InitDevice", TRINITY_LOG_TYPE.ERROR, "Device Adapter Initialize Failed");
                            return m_Result;
                        }

                        ((ILocalVideoDeviceBase)m_VideoDevice).ChangeLogType(m_DeviceLogType);
                        ((ILocalVideoDeviceBase)m_VideoDevice).SetDeviceID(m_DeviceID);
                        ((ILocalVideoDeviceBase)m_VideoDevice).DeviceEventHandler += new DeviceEvent(OnDeviceEvent);

                    }

                    // Reuse rule: an existing StreamDeviceInfo for this master ID is also
                    // registered under the (primary key, master ID) pair, and its inner device is
                    // reused. An entry without an inner device falls through to the creation path.
                    RMStreamDevice streamDevice = null;
                    StreamDeviceInfo streamInfo = null;
                    bool IsCreateNewDevice = true;
                    if (vidDevInfo.ContainsKey(remoteMasterID))
                    {
                        Trace.WriteLine("Kiran: NVR Rendering: Before adding to VideoDeviceMap");
                        streamInfo = vidDevInfo[remoteMasterID];
                        m_VideoDeviceMap.Add(primaryKey, remoteMasterID, streamInfo);
                        Trace.WriteLine("Kiran: NVR Rendering: After Adding to VideoDeviceMap: IPAddr:" + primaryKey + " RemoteMasterID: " +remoteMasterID);

                        if (streamInfo != null && streamInfo.StreamDevice != null)
                        {
                            IsCreateNewDevice = false;
                            streamDevice = streamInfo.StreamDevice;
                        }
                    }
                    else
                    {
                        Trace.WriteLine("Kiran: NVR Rendering: ELSE NOT Added to VideoDeviceMap");
                    }

                    if (IsCreateNewDevice)
                    {
                        // This Features check guards the inner-device path, which is also reached
                        // when the adapter already existed.
                        if (viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features == null ||
                            viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features.Length <= 0)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams.Features object is empty, Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }

                        string strAssemblyPath = string.Empty;
                        string strAssemblyName = string.Empty;
                        string strClassName = string.Empty;

                        // These keys (assemblypath, assemblyname, classname) describe the inner
                        // stream device and differ from the trinity-prefixed adapter keys above.
                        // All three are required here.
                        foreach (KeyValue item in viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features)
                        {
                            if (string.Compare(item.Key, "assemblypath", true) == 0)
                            {
                                strAssemblyPath = item.Value;
                            }
                            else if (string.Compare(item.Key, "assemblyname", true) == 0)
                            {
                                strAssemblyName = item.Value;
                            }
                            else if (string.Compare(item.Key, "classname", true) == 0)
                            {
                                strClassName = item.Value;
                            }
                        }
                        if(string.IsNullOrEmpty(strAssemblyPath) || string.IsNullOrEmpty(strAssemblyName) || string.IsNullOrEmpty(strClassName))
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "strAssemblyPath/strAssemblyName/strClassName is empty, Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }
                        // extract streamDeviceInfo for this new connection
                        streamInfo = new StreamDeviceInfo(remoteMasterType);

                        // Asks the remote system for the master's connection details. The response
                        // XML is left in m_OpParams.param1 for the next step.
                        ret = GetDeviceOpenConnectionInfoFromTDA(primaryKey, remoteMasterID);
                        // A failed query returns TRESULT_INVALID_CONFIG_OBJECTS without storing
                        // streamInfo, so the next request tries again.
                        if (ret != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                            
                        }

                        // fill stream Device Info with open device parameters from the remote master
                        string strStreamDeviceParams = string.Empty;
                        // Turns that response into connection XML for the inner device. It may
                        // also set the TSS flag on streamInfo's capabilities.
                        ret = FillConnectionInfoFromXML(streamInfo, m_OpParams.param1, ref strStreamDeviceParams);                    
                        if (ret != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "Querying Remote master features failed in FillConnectionInfoFromXML");
                            return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                            
                        }
                        // Fill up other members of StreamDeviceInfo
                        streamInfo.mstrDeviceType = m_DeviceType;
                        // These fields record how the inner device was built: type, class, log
                        // level, connection XML, assembly path and prog ID.
                        streamInfo.mstrClassName = strClassName;
                        streamInfo.mstrDeviceLogType = m_DeviceLogType;
                        streamInfo.mstrOpenDeviceParams = strStreamDeviceParams;
                        streamInfo.mstrAssemblyPath = strAssemblyPath;
                        streamInfo.mstrProgID = strAssemblyName;
                        // The ID counter is incremented before construction, so inner devices are
                        // numbered 1, 2, 3 in creation order.
                        m_rmDeviceID++;
                        streamDevice = new RMStreamDevice(m_rmDeviceID);

                        // Call Initialize to the new extracted parameters
                        TRESULT initResult = streamDevice.InitDevice(m_DeviceType, strStreamDeviceParams, strAssemblyPath, strAssemblyName, strClassName, m_DeviceLogType);
                        // A failed inner init is only recorded in bInitialized; the device is
                        // still stored and used below. CreateStreamDeviceInfo instead returns the
                        // failure.
                        if (initResult != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "Inner streamDevice formation failed");
                            streamInfo.bInitialized = false;
                        }
                        else
                        {
                            Log(MethodInfo.GetCurrentMethod().Name, TRINITY_LOG_TYPE.INFO, "InitDevice Succeded");
                            streamInfo.bInitialized = true;
                        }
                        streamInfo.StreamDevice = streamDevice;
                      
                        // Add the new streamInfo to the container of deviceInfo of the primaryKey
                        vidDevInfo.Add(remoteMasterID, streamInfo);
                    }
                    // Asks the remote system for the camera's stream parameters by callup number,
                    // and merges them with the viewer's display settings into the XML the inner
                    // device expects.
                    string openRendStrParam1 = string.Empty;
                    ret = GetRendererInitializeParamFromTDA(viewerRendInitParam, primaryKey, callup, remoteAddress, ref openRendStrParam1);
                    if (ret != TRESULT.TRESULT_SUCCESSFUL)
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "GetRendererInitializeParamFromTDA failed");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    // This result is what the method returns. The bookkeeping below depends only
                    // on whether a renderer object came back.
                    ret = streamInfo.GetRenderer(openRendStrParam1, ref renderer);

                    // Update reference id
                    if (renderer != null)
                    {
                        ((IRMRenderer2)renderer).RefID = new StreamDeviceKey() { PrimaryKey = primaryKey, SecondaryKey = remoteMasterID };
                        // Each handed-out renderer adds one reference to the inner device and
                        // stops the entry's timer; ReleaseRenderer removes the reference and
                        // restarts the timer. The RefID set just above is the only link
                        // ReleaseRenderer has back to this entry.
                        streamDevice.AddClientReference();
                        Trace.WriteLine("12345:RMTrinitySD::GetRenderer::ClientRef=" + streamDevice.ClientReferences);
                        streamInfo.StopTimer();
                    }

                    Log("GetRenderer", TRINITY_LOG_TYPE.INFO, "GetRenderer Exit");
                    m_videoStream = null;
                    return ret;
                }
                catch (Exception ex)
                {
                    // Exceptions, including FormatException from the numeric conversions, leave
                    // the caller with a null renderer and TRESULT_UNSUCCESSFUL. The request XML is
                    // attached to the error info for GetLastErrorInfo.
                    renderer = null;
                    m_videoStream = null;
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "GetRenderer", (int)tResult, ex.Message, 1, rendererInitializeParameters);
                    Log("GetRenderer", TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                    return tResult;
                }
            }
        }

        /// <summary>
        /// Runs a GET_DEVICE_PARAM query against the adapter under primaryKey for one remote
        /// master's connection details. The request has a single integer feature, for example Key
        /// RemoteMasterID with Value "7" for master 7. The worker passes m_OpParams.param1 by ref
        /// to ITrinityCustomTDA.GetInfo, so on success param1 holds the response XML, which callers
        /// read right away. Timeouts and adapter failures return TRESULT_INVALID_CONFIG_OBJECTS;
        /// exceptions return TRESULT_UNSUCCESSFUL.
        /// </summary>
        private TRESULT GetDeviceOpenConnectionInfoFromTDA(string primaryKey,int remoteMasterID)
        {
            string strFunName = "GetDeviceOpenConnectionInfoFromTDA";
            try
            {
                TrinityDeviceRendererParams objTDRP = new TrinityDeviceRendererParams();
                objTDRP.Operation = TDA_OPERATIONS.GET_DEVICE_PARAM;
                List<KeyValues> objParamList = new List<KeyValues>();
                objParamList.Add(new KeyValues() { Key = "RemoteMasterID", Value = remoteMasterID.ToString(), Type=KEYVALUE_TYPE.INTEGER });
                objTDRP.Features = objParamList.ToArray();

                string GenericGetParam1 = string.Empty;
                if (!TrinityXmlSerializeHelper.SerializeToXmlString(objTDRP, ref GenericGetParam1))
                {
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, "Serialization of objTDRP failed");
                    return TRESULT.TRESULT_INVALID_PARAM;
                }

                // Selection comes after serialization succeeds and directly before the dispatch,
                // because the worker clears the selection flag after each operation.
                SetVideoDevice(primaryKey);

                // Set values in process operation queue
                m_OpParams.param1 = GenericGetParam1;
                m_OpParams.operation = OPERATIONS.GENERAL_GET;
                m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;
                m_Result = TRESULT.TRESULT_SUCCESSFUL;

                // Call the thread using event, this is to stop multiple operation from simulataneous execution.
                if (m_SyncProcessThread == null)
                {
                    m_SyncProcessThread = new Thread(ProcessGeneralOperation);
                }
                m_GeneralOperationEvent.Reset();
                m_SyncProcessThread.Start();

                //Wait for 60 secs
                bool bstat = m_GeneralOperationEvent.WaitOne(ONE_MIN);
                // A timeout is reported through m_Result like any adapter failure, so the return
                // value does not tell the two apart.
                if (bstat == false)
                {
                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                }
                if (m_SyncProcessThread != null)
                {
                    try
                    {
                        m_SyncProcessThread.Abort();
                        m_SyncProcessThread = null;
                    }
                    catch (Exception ex)
                    {
                        m_SyncProcessThread = null;
                    }
                }

                if (m_Result != TRESULT.TRESULT_SUCCESSFUL)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "Querying Remote master features failed");
                    return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                }

                return TRESULT.TRESULT_SUCCESSFUL;
            }
            catch (Exception ex)
            {
                Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                return TRESULT.TRESULT_UNSUCCESSFUL;
            }
        }

        /// <summary>
        /// Builds the renderer init XML for the inner stream device. It queries GET_CAMERA_PARAM by
        /// callup number, converts the response into openRetrievalStreamParameters, then copies the
        /// viewer's display, dewarp, privacy and PTZ settings on top. The outgoing videoSource is
        /// the remote address, not the callup. For example, with callup 12 and Address 3, the query
        /// asks for RemoteCallupNumber 12 and the inner device is told to open source "3".
        /// </summary>
        private TRESULT GetRendererInitializeParamFromTDA(DeviceRendererInitParameters viewerRendInitParam, string primaryKey,int callup,int remoteAddress, ref string rendInitParam)
        {
            string strFunName = "GetRendererInitializeParamFromTDA";
            try
            {
                TrinityDeviceRendererParams objTDRP = new TrinityDeviceRendererParams();
                objTDRP.Operation = TDA_OPERATIONS.GET_CAMERA_PARAM;
                List<KeyValues> objParamList = new List<KeyValues>();
                objParamList.Add(new KeyValues() { Key = "RemoteCallupNumber", Value = callup.ToString(), Type = KEYVALUE_TYPE.INTEGER });
                objTDRP.Features = objParamList.ToArray();

                string GenericGetParam1 = string.Empty;
                if (!TrinityXmlSerializeHelper.SerializeToXmlString(objTDRP, ref GenericGetParam1))
                {
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, "Serialization of objTDRP failed");
                    return TRESULT.TRESULT_INVALID_PARAM;
                }

                SetVideoDevice(primaryKey);

                // Set values in process operation queue
                m_OpParams.param1 = GenericGetParam1;
                m_OpParams.operation = OPERATIONS.GENERAL_GET;
                m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;
                m_Result = TRESULT.TRESULT_SUCCESSFUL;

                // Call the thread using event, this is to stop multiple operation from simulataneous execution.
                if (m_SyncProcessThread == null)
                {
                    m_SyncProcessThread = new Thread(ProcessGeneralOperation);
                }
                m_GeneralOperationEvent.Reset();
                m_SyncProcessThread.Start();

                //Wait for 60 secs
                bool bstat = m_GeneralOperationEvent.WaitOne(ONE_MIN);
                if (bstat == false)
                {
                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                }
                if (m_SyncProcessThread != null)
                {
                    try
                    {
                        m_SyncProcessThread.Abort();
                        m_SyncProcessThread = null;
                    }
                    catch (Exception ex)
                    {
                        m_SyncProcessThread = null;
                    }
                }

                if (m_Result != TRESULT.TRESULT_SUCCESSFUL)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "Querying Remote master features failed");
                    return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                }

                openRetrievalStreamParameters objOpRetStreamParam = null;
                // param1 now holds the camera response XML from GetInfo. A parse failure returns
                // TRESULT_INVALID_PARAM.
                TRESULT ret = FillStreamerInfoFromXML(m_OpParams.param1, ref objOpRetStreamParam);
                if (ret != TRESULT.TRESULT_SUCCESSFUL)
                    return TRESULT.TRESULT_INVALID_PARAM;

                // A new object is built rather than editing the viewer's, so only the fields
                // copied below reach the inner device.
                DeviceRendererInitParameters rendInitParamObj = new DeviceRendererInitParameters();

                // Fill with the required parameters of viewerRenerInitParam
                rendInitParamObj.colorCorrectionOption = viewerRendInitParam.colorCorrectionOption;
                rendInitParamObj.displayWindowHandle = viewerRendInitParam.displayWindowHandle;
                rendInitParamObj.AnnotationInitParams = viewerRendInitParam.AnnotationInitParams;
                rendInitParamObj.renderingOption = viewerRendInitParam.renderingOption;
                rendInitParamObj.CameraUniqueKey = viewerRendInitParam.CameraUniqueKey;

                // Fill with the stream retrieval params updated from matched TDA device - previous step
                rendInitParamObj.openRetrievalStreamParameters = objOpRetStreamParam;

                // Only a few retrieval settings come from the viewer. videoSource is replaced by
                // the remote address, formatted with the current culture. The skip-gaps, paused
                // and retrieval-type flags are copied along with their Specified companions.
                rendInitParamObj.openRetrievalStreamParameters.videoSource = remoteAddress.ToString(CultureInfo.CurrentCulture);
                rendInitParamObj.openRetrievalStreamParameters.skipVideoGaps = viewerRendInitParam.openRetrievalStreamParameters.skipVideoGaps;
                rendInitParamObj.openRetrievalStreamParameters.skipVideoGapsSpecified = viewerRendInitParam.openRetrievalStreamParameters.skipVideoGapsSpecified;
                rendInitParamObj.openRetrievalStreamParameters.paused = viewerRendInitParam.openRetrievalStreamParameters.paused;
                rendInitParamObj.openRetrievalStreamParameters.pausedSpecified = viewerRendInitParam.openRetrievalStreamParameters.pausedSpecified;
                rendInitParamObj.openRetrievalStreamParameters.retrievalTypeSpecified = viewerRendInitParam.openRetrievalStreamParameters.retrievalTypeSpecified;
                
                // For LIVE, in any case, only the type is copied. Any other retrieval type also
                // carries the viewer's start time and its Specified flag.
                if (string.Compare(viewerRendInitParam.openRetrievalStreamParameters.retrievalType, "LIVE", true) == 0)
                {
                    rendInitParamObj.openRetrievalStreamParameters.retrievalType = viewerRendInitParam.openRetrievalStreamParameters.retrievalType;
                }
                else
                {
                    rendInitParamObj.openRetrievalStreamParameters.startTime = viewerRendInitParam.openRetrievalStreamParameters.startTime;
                    rendInitParamObj.openRetrievalStreamParameters.startTimeSpecified = viewerRendInitParam.openRetrievalStreamParameters.startTimeSpecified;
                    rendInitParamObj.openRetrievalStreamParameters.retrievalType = viewerRendInitParam.openRetrievalStreamParameters.retrievalType;
                }

                // Dewarp, lens, camera position and view type settings pass through unchanged.
                rendInitParamObj.DewarpType = viewerRendInitParam.DewarpType;
                rendInitParamObj.LensID = viewerRendInitParam.LensID;
                rendInitParamObj.CamPos = viewerRendInitParam.CamPos;
                rendInitParamObj.ViewType = viewerRendInitParam.ViewType;

                // Privacy and quad PTZ settings also pass through; the PTZ values are logged
                // before being copied.
                rendInitParamObj.HasPrivacy = viewerRendInitParam.HasPrivacy;
                rendInitParamObj.PrivacyParams = viewerRendInitParam.PrivacyParams;
                Log(strFunName, TRINITY_LOG_TYPE.INFO, "viewerRendInitParam.HasQuadPTZValues: " + viewerRendInitParam.HasQuadPTZValues + "Params: " + viewerRendInitParam.QuadPTZValues);
                rendInitParamObj.HasQuadPTZValues = viewerRendInitParam.HasQuadPTZValues;
                rendInitParamObj.QuadPTZValues = viewerRendInitParam.QuadPTZValues;

                bool bSer = TrinityXmlSerializeHelper.SerializeToXmlString(rendInitParamObj, ref rendInitParam);
                // A null string after a reported success also counts as failure.
                if (!bSer || rendInitParam == null)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "XML creation for DeviceRendererInitParameters failed");
                    return TRESULT.TRESULT_INVALID_PARAM;
                }
            }
            catch (Exception ex)
            {
                Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                return TRESULT.TRESULT_UNSUCCESSFUL;
            }
            return TRESULT.TRESULT_SUCCESSFUL;
        }

        /// <summary>
        /// Parses a GET_DEVICE_PARAM response into streamDeviceConnectionParameters XML for an
        /// inner stream device. Known keys fill the address, secondary address, port and
        /// credentials. SearchUsingTSS sets IsUseTSS on strmDevInfo's capabilities, and every other
        /// key passes through as a Feature. Returns TRESULT_INVALID_XML for an unparsable or
        /// featureless response and TRESULT_INVALID_PARAM when serialization fails. Exceptions,
        /// such as a non-numeric port, return TRESULT_UNSUCCESSFUL.
        /// </summary>
        private TRESULT FillConnectionInfoFromXML(StreamDeviceInfo strmDevInfo, string trinityDeviceRendererParams, ref string strOpenDeviceParams)
        {
            string strFunName = "FillConnectionInfoFromXML";
            List<KeyValue> objKVList = null;
            try
            {
                TrinityDeviceRendererParams tDRParam = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(trinityDeviceRendererParams, typeof(TrinityDeviceRendererParams));
                if (tDRParam == null)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is not valid");
                    return TRESULT.TRESULT_INVALID_XML;
                }
                if(tDRParam.Features == null || tDRParam.Features.Length <= 0)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams features empty");
                    return TRESULT.TRESULT_INVALID_XML;
                }
                streamDeviceConnectionParameters conParam = new streamDeviceConnectionParameters();
                // The port counts as unspecified unless an IOHTTPPort entry appears.
                conParam.IOHTTPPortSpecified = false;

                objKVList = new List<KeyValue>();
                for (int inx = 0; inx < tDRParam.Features.Length; inx++)
                {
                    KeyValues keyValues = tDRParam.Features[inx];
                    // Null entries and entries with any Type other than STRING are skipped
                    // silently.
                    if (keyValues == null || keyValues.Type != KEYVALUE_TYPE.STRING)
                        continue;

                    string key = keyValues.Key;
                    string value = keyValues.Value;

                    // Keys here are matched case-sensitively, unlike the case-insensitive lookups
                    // elsewhere in this class. MasterDevicePrimaryIPAddress and Address both set
                    // the address, so whichever comes later in the list wins.
                    switch (key)
                    {
                        case "MasterDevicePrimaryIPAddress":
                        case "Address":
                            conParam.address = value;
                            break;

                        case "MasterDeviceRedundantIPAddress":
                            conParam.secondaryAddress = value;
                            break;

                        case "IOHTTPPort":
                            conParam.IOHTTPPort = Convert.ToInt32(value, CultureInfo.CurrentCulture);
                            conParam.IOHTTPPortSpecified = true;
                            break;

                        case "Username":
                            conParam.username = value;
                            break;

                        case "Password":
                            conParam.password = value;
                            break;
                        // Convert.ToBoolean accepts only true or false, in any case; other text
                        // throws, and the method returns TRESULT_UNSUCCESSFUL. The flag later
                        // routes IRMStreamDevice2.GetTimelineData through GetTimelineDataSync.
                        case "SearchUsingTSS":
                            if (strmDevInfo.DeviceCapabilites == null)
                                strmDevInfo.DeviceCapabilites = new DeviceCapabilites();
                            strmDevInfo.DeviceCapabilites.IsUseTSS = Convert.ToBoolean(value);
                            break;
                        default:
                            KeyValue kv = new KeyValue();
                            kv.Key = key;
                            kv.Value = value;
                            objKVList.Add(kv);
                            break;
                    }
                }
                
                // Unrecognized entries travel on unchanged inside the connection XML given to the
                // inner device.
                conParam.Features = objKVList.ToArray();

                bool bstat = TrinityXmlSerializeHelper.SerializeToXmlString(conParam, ref strOpenDeviceParams);
                if (!bstat)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "XML serialization of connectioninfo failed.");
                    return TRESULT.TRESULT_INVALID_PARAM;
                }
                // Only the address is logged, so the credentials stay out of the log.
                Log(strFunName, TRINITY_LOG_TYPE.INFO, "Connection info serialized for address=" + conParam.address);
            }
            catch (Exception ex)
            {
                Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                return TRESULT.TRESULT_UNSUCCESSFUL;
            }
            finally
            {
                objKVList = null;
            }
            return TRESULT.TRESULT_SUCCESSFUL;
        }

        /// <summary>
        /// Parses a GET_CAMERA_PARAM response into openRetrievalStreamParameters. videoSource,
        /// FramesPerMinute, maximumBandwidth, Height and Width land in the result. FrameRate,
        /// PreSetXMLData and XmlData are dropped, and unknown keys go to Features. Log entries from
        /// this method carry the name FillConnectionInfoFromXML.
        /// </summary>
        private TRESULT FillStreamerInfoFromXML(string trinityDeviceRendererParams, ref openRetrievalStreamParameters retrievalStreamParams)
        {
            string strFunName = "FillConnectionInfoFromXML";
            List<KeyValue> objKVList = null;
            try
            {
                TrinityDeviceRendererParams tDRParam = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(trinityDeviceRendererParams, typeof(TrinityDeviceRendererParams));
                if (tDRParam == null)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is not valid");
                    return TRESULT.TRESULT_INVALID_XML;
                }
                if (tDRParam.Features == null || tDRParam.Features.Length <= 0)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams features empty");
                    return TRESULT.TRESULT_INVALID_XML;
                }
                //setup retrieval stream parameters.
                retrievalStreamParams = new openRetrievalStreamParameters();

                objKVList = new List<KeyValue>();
                BitRate rendBitRate = new BitRate();
                liveStreamParameters rendLiveParams = new liveStreamParameters();
                Resolution rendResolution = new Resolution();
                
                // rendBitRate is attached to the result here, so maximumBandwidth and
                // FramesPerMinute written later end up in retrievalStreamParams.bitRate.
                retrievalStreamParams.bitRate = rendBitRate;
                uint framerate = 0;
                for (int inx = 0; inx < tDRParam.Features.Length; inx++)
                {
                    KeyValues keyValues = tDRParam.Features[inx];
                    // Same filtering as FillConnectionInfoFromXML: only non-null STRING entries
                    // are read.
                    if (keyValues == null || keyValues.Type != KEYVALUE_TYPE.STRING)
                        continue;
                    string key = keyValues.Key;
                    string value = keyValues.Value;
                    // Key matching is case-sensitive.
                    switch (key)
                    {
                        case "compressionFactor":
                            rendLiveParams.compressionFactor = value;
                            break;

                        case "compressionType":
                            rendLiveParams.compressionType = value;
                            break;

                        case "gopRate":
                            rendLiveParams.gopRate = Convert.ToUInt32(value, CultureInfo.CurrentCulture);
                            break;

                        case "audioEnabled":
                            rendLiveParams.audioEnabled = Convert.ToBoolean(value, CultureInfo.CurrentCulture);
                            rendLiveParams.audioEnabledSpecified = true;
                            break;

                        case "monochrome":
                            rendLiveParams.monochrome = Convert.ToBoolean(value, CultureInfo.CurrentCulture);
                            rendLiveParams.monochromeSpecified = true;
                            break;

                        case "supportsAspectRatioCorrection":
                            rendLiveParams.supportsAspectRatioCorrection = Convert.ToBoolean(value, CultureInfo.CurrentCulture);
                            rendLiveParams.supportsAspectRatioCorrectionSpecified = true;
                            break;

                        case "frameMode":
                            rendLiveParams.frameMode = value;
                            break;

                        case "videoSource":
                            retrievalStreamParams.videoSource = value;
                            break;

                        // The value of the bitRate entry is not read; the entry only marks the bit
                        // rate as specified.
                        case "bitRate":
                            retrievalStreamParams.bitRate = rendBitRate;
                            retrievalStreamParams.bitRateSpecified = true;
                            break;

                        // FramesPerMinute goes into bitRate.frameRate unchanged, so 600 gives
                        // frameRate 600, and it also marks the bit rate as specified.
                        case "FramesPerMinute":
                            framerate = Convert.ToUInt32(value, CultureInfo.CurrentCulture);
                            retrievalStreamParams.bitRate.frameRate = framerate;
                            retrievalStreamParams.bitRateSpecified = true;
                            break;
                        case "FrameRate":
                            break;
                        case "PreSetXMLData":
                            break;
                        case "XmlData":
                            break;

                        case "videoStandard":
                            rendLiveParams.videoStandard = value;
                            break;

                        // maximumBandwidth writes into the object shared with
                        // retrievalStreamParams.bitRate, but it does not set bitRateSpecified.
                        case "maximumBandwidth":
                            rendBitRate.maximumBandwidth = Convert.ToUInt32(value, CultureInfo.CurrentCulture);
                            rendBitRate.maximumBandwidthSpecified = true;
                            break;

                        case "Height":
                            rendResolution.height = Convert.ToUInt32(value, CultureInfo.CurrentCulture);                           
                            break;

                        case "Width":
                            rendResolution.width = Convert.ToUInt32(value, CultureInfo.CurrentCulture);                            
                            break;

                        case "Resolution":
                            rendLiveParams.resolution = rendResolution;
                            break;
                        // Unknown keys pass through as Features of the retrieval parameters.
                        default:
                            KeyValue kv = new KeyValue();
                            kv.Key = key;
                            kv.Value = value;
                            objKVList.Add(kv);
                            break;
                    }
                }
                // The resolution is attached whether or not Height and Width appeared, so missing
                // dimensions stay 0.
                retrievalStreamParams.resolution = rendResolution;
                retrievalStreamParams.Features = objKVList.ToArray();
            }
            catch (Exception ex)
            {
                Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                return TRESULT.TRESULT_UNSUCCESSFUL;
            }
            return TRESULT.TRESULT_SUCCESSFUL;
        }

        /// <summary>
        /// Returns true only for text that converts to a positive int. "5" gives true; "0", "-3",
        /// "abc", null and values outside the int range give false, because conversion errors are
        /// swallowed.
        /// </summary>
        bool IsValidInteger(string strValue)
        {
            try
            {
                int nVal = Convert.ToInt32(strValue); 
                if(nVal > 0 )
                    return true;
            }
            catch    
            {
            }
            return false;
            
        }

        /// <summary>
        /// Overload with separate live stream parameters; it returns
        /// TRESULT_FUNCTION_NOT_IMPLEMENTED.
        /// </summary>
        public TRESULT GetRenderer(string rendererInitializeParameters, string liveSteamParams, ref IRMRenderer renderer)
        {
            return TRESULT.TRESULT_FUNCTION_NOT_IMPLEMENTED;
        }

        /// <summary>
        /// Releases a renderer from GetRenderer. The RefID stamped at creation locates the
        /// StreamDeviceInfo. An RMTrinityRenderer wrapper is unwrapped and its inner RMRenderer
        /// released; any other renderer is released as is. On success the inner device loses one
        /// client reference and the entry's timer restarts, mirroring GetRenderer. A renderer that
        /// is not IRMRenderer2 throws on the cast, and the method returns TRESULT_UNSUCCESSFUL.
        /// </summary>
        public TRESULT ReleaseRenderer(ref IRMRenderer renderer)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;

            string strFunName = "ReleaseRenderer";

            lock (lockThis)
            {
                Log(strFunName, TRINITY_LOG_TYPE.INFO, "Entry ReleaseRenderer");
                try
                {
                    if (((IRMRenderer2)renderer).RefID == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "renderer.RefID is null");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    // RefID carries the (primary key, master ID) pair assigned when the renderer
                    // was handed out.
                    StreamDeviceInfo strmDevInfo = m_VideoDeviceMap[((IRMRenderer2)renderer).RefID];
                    RMStreamDevice streamDevice = strmDevInfo.StreamDevice;

                    if(renderer is RMTrinityRenderer){
                        IRMRenderer rmRenderer = ((RMTrinityRenderer)renderer).RMRenderer;
                        tResult = streamDevice.ReleaseRenderer(ref rmRenderer);
                        rmRenderer = null;
                    }
                    else{
                        tResult = streamDevice.ReleaseRenderer(ref renderer);
                    }


                    // The reference count and timer change only on success, so a failed release
                    // leaves them as GetRenderer set them.
                    if (tResult == TRESULT.TRESULT_SUCCESSFUL)
                    {
                        streamDevice.RemoveClientReference();
                        strmDevInfo.RestartTimer();
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);

                    return tResult;
                }
            }
        }

        /// <summary>
        /// Creates a clip writer for a camera on a remote system. Request features name the remote
        /// system (RemoteVMSIPAddress, default keyIPAddress), the master (remotemasterid, default
        /// -1) and the remote address. If no stream device is registered for that pair, one is
        /// created from remoteStreamInitParams. The camera's features then replace the request's
        /// features, videoSource becomes the remote address, and the rewritten request goes to the
        /// inner device. A returned writer is tagged and counted in ClipWriterCount, which
        /// ReleaseClipWriter reverses.
        /// </summary>
        public TRESULT GetClipWriter(string clipExportInitParams, ref IRMClipWriter clipWriter)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;

            string strFunName = "GetClipWriter";
            lock (lockThis)
            {
                Log(strFunName, TRINITY_LOG_TYPE.INFO, "Entry GetClipWriter");
                try
                {
                    if (string.IsNullOrEmpty(clipExportInitParams))
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    //deserializre the param xml
                    clipExportInitParams clpInitParam = (clipExportInitParams)TrinityXmlSerializeHelper.DeserializeXmlString(clipExportInitParams, typeof(clipExportInitParams));
                    if (clpInitParam == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "clpInitParam is NULL");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    // Features are required because they carry the remote system and master that
                    // select the stream device.
                    if (clpInitParam.Features == null || clpInitParam.Features.Length <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "clpInitParam.Features is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    // extract the primary key - remote master ip and search the map to get the device match

                    string remoteMasterIP = string.Empty;
                    int remoteMasterID = -1;
                    int remoteAddress = -1;
                    // videoSource is the callup number used to query the camera; non-numeric text
                    // throws into the catch.
                    int remoteVideoSource = Convert.ToInt32(clpInitParam.videoSource);
                    Trace.WriteLine("Kiran: ClipInitParam: " + clpInitParam.Features.ToString());
                    // Keys are matched case-insensitively and the last occurrence wins. A
                    // non-numeric remotemasterid or remoteAddress throws into the catch.
                    foreach (KeyValue item in clpInitParam.Features)
                    {
                        Trace.WriteLine("Kiran: ClipInitParam in loop: Key:" + item.Key + " Value: " + item.Value);
                        if (string.Compare(item.Key, "RemoteVMSIPAddress", true) == 0)
                        {
                            remoteMasterIP = item.Value;
                        }
                         else if (string.Compare(item.Key, "remotemasterid", true) == 0)
                        {
                            remoteMasterID = Convert.ToInt32(item.Value);
                        }
                        else if (string.Compare(item.Key, "remoteAddress", true) == 0)
                        {
                            remoteAddress = Convert.ToInt32(item.Value);
                        }
                    }

                    // A missing IP falls back to the base address, the same rule as in
                    // GetRenderer.
                    if (string.IsNullOrEmpty(remoteMasterIP))
                        remoteMasterIP = keyIPAddress;
                    // Get Streamdevice info and the video device
                    if (!m_VideoDeviceMap.ContainsKey(remoteMasterIP, remoteMasterID))
                    {
                        // CreateStreamDeviceInfo derives its key from remoteStreamInitParams, not
                        // from the clip features read above, so its outcome is only traced. The
                        // second lookup below decides whether the pair now exists.
                        TRESULT createResult = CreateStreamDeviceInfo(clpInitParam.remoteStreamInitParams);
                        if (createResult != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Trace.WriteLine("Kiran: GetClipWriter: Failed to create StreamDeviceInfo. Failed to ADD to map.");
                        }
                        else
                        {
                            Trace.WriteLine("Kiran: GetClipWriter: Succeeded to create StreamDeviceInfo. ADDed to map.");
                        }
                        // After a failed or non-matching creation, this second check turns the
                        // request into TRESULT_INVALID_PARAM.
                        if (!m_VideoDeviceMap.ContainsKey(remoteMasterIP, remoteMasterID))
                        {
                            Trace.WriteLine("Kiran: GetClipWriter: Failed to create StreamDeviceInfo. Failed to get from map.");
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "VideoDeviceMap doesn't contain remoteMasterIP=" + remoteMasterIP + " and remoteMasterID=" + remoteMasterID);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }
                        Trace.WriteLine("Kiran: GetClipWriter: Succeeded to create StreamDeviceInfo. Succeeded m_VideoDeviceMap.ContainsKey.");
                    }
                    // Get Details from the TDA
                    tResult = GetClipExportInitParamsFromTDA(ref clpInitParam, remoteMasterIP, remoteVideoSource, remoteAddress);
                    if (tResult != TRESULT.TRESULT_SUCCESSFUL)
                    {
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    // The parameter string is reused to hold the rewritten request that the inner
                    // device receives.
                    clipExportInitParams = String.Empty;
                    TrinityXmlSerializeHelper.SerializeToXmlString(clpInitParam, ref clipExportInitParams);
                    // The pair was confirmed above, so this lookup returns the entry whose inner
                    // device writes the clip.
                    StreamDeviceInfo strmDevInfo = m_VideoDeviceMap[remoteMasterIP, remoteMasterID];

                    RMStreamDevice streamDevice = strmDevInfo.StreamDevice;
                    // The inner device receives the rewritten XML, carrying the remote system's
                    // camera features and the remote address as videoSource.
                    tResult = streamDevice.GetClipWriter(clipExportInitParams, ref clipWriter);

                    Trace.WriteLine("Kiran: GetClipWriter: TResult = " + tResult);

                    if (clipWriter != null)
                    {
                        clipWriter.RefID = new StreamDeviceKey() { PrimaryKey = remoteMasterIP, SecondaryKey = remoteMasterID};
                        // ClipWriterCount and the timer change only when a writer object comes
                        // back, whatever tResult says.
                        strmDevInfo.ClipWriterCount++;
                        Trace.WriteLine("12345:RMTrinitySD::GetClipWriter::ClipWriterCount=" + strmDevInfo.ClipWriterCount);
                        strmDevInfo.StopTimer();
                    }
                    else
                    {
                        Trace.WriteLine("Kiran: GetClipWriter: is null");
                    }

                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "Exit GetClipWriter");
                    return tResult;
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                    return tResult;
                }
            }
        }

        /// <summary>
        /// Ensures an adapter and an initialized inner stream device exist for the remote system
        /// and master named in remoteStreamInitParams, without creating a renderer. It follows
        /// GetRenderer's first half but reads IP, credentials and port from
        /// remoteStreamInitParams.Features. A failed inner init is fatal here: the ID counter is
        /// stepped back and nothing is stored. Reusing an existing inner device returns
        /// TRESULT_SUCCESSFUL.
        /// </summary>
        private TRESULT CreateStreamDeviceInfo(RemoteStreamInitParams remoteStreamInitParams)
        {
            try
            {
                int remoteMasterID = Convert.ToInt32(remoteStreamInitParams.MasterID);
                int remoteMasterType = Convert.ToInt32(remoteStreamInitParams.MasterType);

                Trace.WriteLine("Kiran: Entering CreateStreamDeviceInfo");
                // With null Features, GetIPFromRendererInitParam returns its defaults, and an
                // empty IP makes the key fall back to keyIPAddress.
                ConnectionInfo conInfo = GetIPFromRendererInitParam(remoteStreamInitParams.Features);
                Trace.WriteLine("Kiran: After ConnectionInfo conInfo");
                VideoDeviceInfo vidDevInfo = null;

                // Same primary key rule as GetRenderer, applied to the IP read from
                // remoteStreamInitParams.Features.
                string primaryKey = conInfo.IPAddress;
                if (!string.IsNullOrEmpty(conInfo.IPAddress))
                {
                    Trace.WriteLine("Kiran: Inside !string.IsNullOrEmpty(conInfo.IPAddress)");
                    if (m_VideoDeviceMap.ContainsKey(conInfo.IPAddress))
                    {
                        vidDevInfo = m_VideoDeviceMap[conInfo.IPAddress];
                        Trace.WriteLine("Kiran: Inside m_VideoDeviceMap.ContainsKey");
                    }
                    else
                    {
                        vidDevInfo = new VideoDeviceInfo();
                        Trace.WriteLine("Kiran: NVR Rendering: CreateStreamDeviceInfo before m_VideoDeviceMap.Add Key: " + conInfo.IPAddress + " Value: " + vidDevInfo.ToString());
                        m_VideoDeviceMap.Add(conInfo.IPAddress, vidDevInfo);
                        Trace.WriteLine("Kiran: NVR Rendering: CreateStreamDeviceInfo after m_VideoDeviceMap.Add: IPAddr:" + conInfo.IPAddress);
                    }
                }
                else
                {
                    Trace.WriteLine("Kiran: Inside else of !string.IsNullOrEmpty(conInfo.IPAddress)");
                    primaryKey = keyIPAddress;
                    if (m_VideoDeviceMap.ContainsKey(keyIPAddress))
                    {
                        Trace.WriteLine("Kiran: Inside m_VideoDeviceMap.ContainsKey(keyIPAddress)");
                        vidDevInfo = m_VideoDeviceMap[keyIPAddress];
                    }
                    else
                    {
                        Trace.WriteLine("Kiran: Inside else of m_VideoDeviceMap.ContainsKey(keyIPAddress)");
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "m_VideoDeviceMap doesnt contain keyIPAddress=" + keyIPAddress);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                }

                // A missing adapter is created from the trinityassemblypath, trinityassemblyname
                // and trinityclassname features; path and class are required.
                if (vidDevInfo.VideoDevice == null)
                {
                    if (remoteStreamInitParams.Features == null ||
                        remoteStreamInitParams.Features.Length <= 0)
                    {
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams.Features object is empty, Parame: " + remoteStreamInitParams);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    string strAssemblyPath = string.Empty;
                    string strAssemblyName = string.Empty;
                    string strClassName = string.Empty;

                    foreach (KeyValue item in remoteStreamInitParams.Features)
                    {
                        if (string.Compare(item.Key, "trinityassemblypath", true) == 0)
                        {
                            strAssemblyPath = item.Value;
                        }
                        else if (string.Compare(item.Key, "trinityassemblyname", true) == 0)
                        {
                            strAssemblyName = item.Value;
                        }
                        else if (string.Compare(item.Key, "trinityclassname", true) == 0)
                        {
                            strClassName = item.Value;
                        }
                    }

                    if (string.IsNullOrEmpty(strAssemblyPath) || string.IsNullOrEmpty(strClassName))
                    {
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "strAssemblyPath or strClassName is empty, Parame: " + remoteStreamInitParams);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    IVideoDevice videoDevice = null;
                    TRESULT ret = GetDeviceObject(strAssemblyPath, strClassName, ref videoDevice);

                    if (ret != TRESULT.TRESULT_SUCCESSFUL)
                    {
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "New VideoDevice creation failed: TRESULT=" + ret.ToString() + ", Parame: " + remoteStreamInitParams);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    vidDevInfo.VideoDevice = videoDevice;

                    // Initialize DeviceConnectionParmas here
                    streamDeviceConnectionParameters conParam = new streamDeviceConnectionParameters();

                    // Connection XML for the new adapter: the primary key as address, plus port
                    // and credentials from the same features.
                    conParam.address = primaryKey;
                    conParam.IOHTTPPort = Convert.ToInt32(conInfo.IOHttpport);
                    conParam.username = conInfo.Username;
                    conParam.password = conInfo.Password;

                    string strOpenTrinityConParams = string.Empty;
                    bool bSer = TrinityXmlSerializeHelper.SerializeToXmlString(conParam, ref strOpenTrinityConParams);
                    if (!bSer)
                    {
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "XML serialization of new connectioninfo failed.");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    SetVideoDevice(primaryKey);

                    m_OpParams.param1 = strAssemblyName;
                    m_OpParams.param2 = strOpenTrinityConParams;
                    m_OpParams.operation = OPERATIONS.INIT_DEVICE;
                    m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;

                    // Same worker dispatch as InitDevice: INIT_DEVICE with the adapter's assembly
                    // name and the connection XML.
                    m_Result = TRESULT.TRESULT_SUCCESSFUL;

                    if (m_SyncProcessThread == null)
                    {
                        m_SyncProcessThread = new Thread(ProcessGeneralOperation);
                    }
                    m_GeneralOperationEvent.Reset();
                    m_SyncProcessThread.Start();

                    // Wait and abort follow the InitDevice pattern, and a timeout becomes
                    // TRESULT_INVALID_PARAM.
                    bool bstat = m_GeneralOperationEvent.WaitOne(ONE_MIN);
                    if (bstat == false)
                    {
                        m_Result = TRESULT.TRESULT_INVALID_PARAM;
                        Log("GetRenderer", TRINITY_LOG_TYPE.INFO, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                    }
                    if (m_SyncProcessThread != null)
                    {
                        try
                        {
                            m_SyncProcessThread.Abort();
                            m_SyncProcessThread = null;
                        }
                        catch (Exception ex)
                        {
                            m_SyncProcessThread = null;
                            m_videoStream = null;
                        }
                    }

                    // Rollback as in GetRenderer: the adapter is cleaned up, its slot is cleared
                    // for a retry, and the base adapter is reselected.
                    if (m_Result != TRESULT.TRESULT_SUCCESSFUL)
                    {
                        m_VideoDevice.Cleanup();
                        vidDevInfo.VideoDevice = null;
                        SetVideoDevice(keyIPAddress);
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "Device Adapter Initialize Failed");
                        return m_Result;
                    }

                    ((ILocalVideoDeviceBase)m_VideoDevice).ChangeLogType(m_DeviceLogType);
                    ((ILocalVideoDeviceBase)m_VideoDevice).SetDeviceID(m_DeviceID);
                    ((ILocalVideoDeviceBase)m_VideoDevice).DeviceEventHandler += new DeviceEvent(OnDeviceEvent);
                }

                RMStreamDevice streamDevice = null;
                StreamDeviceInfo streamInfo = null;
                bool IsCreateNewDevice = true;
                // An existing entry is registered under its pair key, which is what
                // GetClipWriter's ContainsKey check then finds.
                if (vidDevInfo.ContainsKey(remoteMasterID))
                {
                    Trace.WriteLine("Kiran: CreateStreamDeviceInfo NVR Rendering: Before adding to VideoDeviceMap");
                    streamInfo = vidDevInfo[remoteMasterID];
                    m_VideoDeviceMap.Add(primaryKey, remoteMasterID, streamInfo);
                    Trace.WriteLine("Kiran: CreateStreamDeviceInfo NVR Rendering: After Adding to VideoDeviceMap: IPAddr:" + primaryKey + " RemoteMasterID: " + remoteMasterID);
                    if (streamInfo != null && streamInfo.StreamDevice != null)
                    {
                        IsCreateNewDevice = false;
                        streamDevice = streamInfo.StreamDevice;
                    }
                }
                else
                {
                    Trace.WriteLine("Kiran: CreateStreamDeviceInfo NVR Rendering: ELSE NOT Added to VideoDeviceMap");
                }

                if (IsCreateNewDevice)
                {
                    Trace.WriteLine("Kiran: IsCreateNewDevice TRue");
                    if (remoteStreamInitParams.Features == null ||
                        remoteStreamInitParams.Features.Length <= 0)
                    {
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams.Features object is empty, Parame: " + remoteStreamInitParams);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    string strAssemblyPath = string.Empty;
                    string strAssemblyName = string.Empty;
                    string strClassName = string.Empty;

                    // Inner device settings come from assemblypath, assemblyname and classname,
                    // all required.
                    foreach (KeyValue item in remoteStreamInitParams.Features)
                    {
                        if (string.Compare(item.Key, "assemblypath", true) == 0)
                        {
                            strAssemblyPath = item.Value;
                        }
                        else if (string.Compare(item.Key, "assemblyname", true) == 0)
                        {
                            strAssemblyName = item.Value;
                        }
                        else if (string.Compare(item.Key, "classname", true) == 0)
                        {
                            strClassName = item.Value;
                        }
                    }
                    if (string.IsNullOrEmpty(strAssemblyPath) || string.IsNullOrEmpty(strAssemblyName) || string.IsNullOrEmpty(strClassName))
                    {
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "strAssemblyPath/strAssemblyName/strClassName is empty, Parame: " + remoteStreamInitParams);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    // extract streamDeviceInfo for this new connection
                    streamInfo = new StreamDeviceInfo(remoteMasterType);

                    // The remote master's connection details are fetched into m_OpParams.param1
                    // and converted in the next step. Either failure gives
                    // TRESULT_INVALID_CONFIG_OBJECTS.
                    if (GetDeviceOpenConnectionInfoFromTDA(primaryKey, remoteMasterID) != TRESULT.TRESULT_SUCCESSFUL)
                    {
                        return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                    }

                    // fill stream Device Info with open device parameters from the remote master
                    string strStreamDeviceParams = string.Empty;
                    if (FillConnectionInfoFromXML(streamInfo, m_OpParams.param1, ref strStreamDeviceParams) != TRESULT.TRESULT_SUCCESSFUL)
                    {
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "Querying Remote master features failed in FillConnectionInfoFromXML");
                        return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                    }
                    streamInfo.mstrDeviceType = m_DeviceType;
                    streamInfo.mstrClassName = strClassName;
                    streamInfo.mstrDeviceLogType = m_DeviceLogType;
                    streamInfo.mstrOpenDeviceParams = strStreamDeviceParams;
                    streamInfo.mstrAssemblyPath = strAssemblyPath;
                    streamInfo.mstrProgID = strAssemblyName;

                    m_rmDeviceID++;
                    streamDevice = new RMStreamDevice(m_rmDeviceID);

                    // Call Initialize to the new extracted parameters
                    TRESULT tResult = streamDevice.InitDevice(m_DeviceType, strStreamDeviceParams, strAssemblyPath, strAssemblyName, strClassName, m_DeviceLogType);
                    Trace.WriteLine("Kiran: TRESULT " + tResult.ToString());
                    // On failure the inner device's result is returned and the ID is handed back,
                    // so the next creation reuses the number. vidDevInfo gets no entry for this
                    // master.
                    if (tResult != TRESULT.TRESULT_SUCCESSFUL)
                    {
                        m_rmDeviceID--;
                        Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "Inner streamDevice formation failed");
                        return tResult;
                    }
                    streamInfo.bInitialized = true;
                    streamInfo.StreamDevice = streamDevice;

                    // Add the new streamInfo to the container of deviceInfo of the primaryKey
                    vidDevInfo.Add(remoteMasterID, streamInfo);
                }

                return TRESULT.TRESULT_SUCCESSFUL;
            }
            catch (Exception ex)
            {
                Log("CreateStreamDeviceInfo", TRINITY_LOG_TYPE.ERROR, "Exception: " + ex.Message);
                return TRESULT.TRESULT_UNSUCCESSFUL;
            }
        }
            
        /// <summary>
        /// Releases a clip writer from GetClipWriter. The writer's RefID finds the StreamDeviceInfo
        /// and the inner device releases the writer. On success ClipWriterCount drops by one and
        /// the timer restarts. A null writer or an unknown RefID ends in the catch with
        /// TRESULT_UNSUCCESSFUL.
        /// </summary>
        public TRESULT ReleaseClipWriter(ref IRMClipWriter clipWriter)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;

            string strFunName = "ReleaseClipWriter";
            lock (lockThis)
            {
                Log(strFunName, TRINITY_LOG_TYPE.INFO, "Entry ReleaseClipWriter");
                try
                {
                    if (clipWriter.RefID == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "clipWriter.RefID is null");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    StreamDeviceInfo strmDevInfo = m_VideoDeviceMap[clipWriter.RefID];
                    RMStreamDevice streamDevice = strmDevInfo.StreamDevice;
                    tResult = streamDevice.ReleaseClipWriter(ref clipWriter);

                    if (tResult == TRESULT.TRESULT_SUCCESSFUL)
                    {
                        strmDevInfo.ClipWriterCount--;
                        strmDevInfo.RestartTimer();
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);

                    return tResult;
                }
            }
        }

        /// <summary>
        /// Queries the remote system for a camera's features (GET_CAMERA_PARAM by callup number)
        /// and rewrites the clip request with them. Stream-format keys such as compressionType,
        /// Height or FramesPerMinute are dropped. Every other STRING-typed entry becomes a clip
        /// feature, replacing the request's previous features, and videoSource is set to
        /// remoteAddress.
        /// </summary>
        private TRESULT GetClipExportInitParamsFromTDA(ref clipExportInitParams objClipExpInitParams,string remoteMasterIP,int remoteCallup,int remoteAddress)
        {
            string strFunName = "GetClipExportInitParamsFromTDA";
            try
            {
                TrinityDeviceRendererParams objTDRP = new TrinityDeviceRendererParams();
                objTDRP.Operation = TDA_OPERATIONS.GET_CAMERA_PARAM;
                List<KeyValues> objParamList = new List<KeyValues>();
                // The callup number is the clip request's original videoSource.
                objParamList.Add(new KeyValues() { Key = "RemoteCallupNumber", Value = remoteCallup.ToString(), Type = KEYVALUE_TYPE.INTEGER });
                objTDRP.Features = objParamList.ToArray();

                string GenericGetParam1 = string.Empty;
                if (!TrinityXmlSerializeHelper.SerializeToXmlString(objTDRP, ref GenericGetParam1))
                {
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, "Serialization of objTDRP failed");
                    return TRESULT.TRESULT_INVALID_PARAM;
                }
                // The adapter queried is the one registered for remoteMasterIP.
                SetVideoDevice(remoteMasterIP);

                // Set values in process operation queue
                m_OpParams.param1 = GenericGetParam1;
                m_OpParams.operation = OPERATIONS.GENERAL_GET;
                m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;
                m_Result = TRESULT.TRESULT_SUCCESSFUL;

                // Call the thread using event, this is to stop multiple operation from simulataneous execution.
                if (m_SyncProcessThread == null)
                {
                    m_SyncProcessThread = new Thread(ProcessGeneralOperation);
                }
                m_GeneralOperationEvent.Reset();
                m_SyncProcessThread.Start();

                //Wait for 60 secs
                bool bstat = m_GeneralOperationEvent.WaitOne(ONE_MIN);
                if (bstat == false)
                {
                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                }
                if (m_SyncProcessThread != null)
                {
                    try
                    {
                        m_SyncProcessThread.Abort();
                        m_SyncProcessThread = null;
                    }
                    catch (Exception ex)
                    {
                        m_SyncProcessThread = null;
                    }
                }

                if (m_Result != TRESULT.TRESULT_SUCCESSFUL)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "Querying Remote master features failed");
                    return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                }

                // An empty response counts as failure even when GetInfo reported success.
                if (string.IsNullOrEmpty(m_OpParams.param1))
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "Fetching camera features failed::param1 is empty for callup=" + remoteCallup);
                    return TRESULT.TRESULT_INVALID_PARAM;
                }

                // param1 now holds GetInfo's response, parsed with the same type as the request.
                objTDRP = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(m_OpParams.param1, typeof(TrinityDeviceRendererParams));
                if (objTDRP == null)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is not valid");
                    return TRESULT.TRESULT_INVALID_XML;
                }
                if (objTDRP.Features == null || objTDRP.Features.Length <= 0)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams features empty");
                    return TRESULT.TRESULT_INVALID_XML;
                }

                // Only non-null STRING-typed entries are considered. The listed stream keys are
                // dropped and the rest are kept as clip features.
                List<KeyValue> objKVList = new List<KeyValue>();
                for (int inx = 0; inx < objTDRP.Features.Length; inx++)
                {
                    KeyValues keyValues = objTDRP.Features[inx];
                    if (keyValues == null || keyValues.Type != KEYVALUE_TYPE.STRING)
                        continue;

                    string key = keyValues.Key;
                    string value = keyValues.Value;

                    switch (key)
                    {
                        //Information from DeviceRenderer
                        case "compressionFactor":                           
                        case "compressionType":
                        case "gopRate":
                        case "audioEnabled":
                        case "monochrome":
                        case "supportsAspectRatioCorrection":
                        case "frameMode":
                        case "videoSource":
                        case "bitRate":
                        case "FramesPerMinute":
                        case "FrameRate":
                        case "videoStandard":
                        case "maximumBandwidth":
                        case "Height":
                        case "Width":
                        case "Resolution":
                        case "PreSetXMLData":
                            break;
                        default:
                            KeyValue kv = new KeyValue();
                            kv.Key = key;
                            kv.Value = value;
                            objKVList.Add(kv);
                            break;
                    }
                }

                // The request's original features, including RemoteVMSIPAddress and
                // remotemasterid, are replaced here. videoSource becomes the remote address:
                // Address 3 gives "3", and an absent remoteAddress feature gives "-1".
                objClipExpInitParams.Features = objKVList.ToArray();
                objClipExpInitParams.videoSource = remoteAddress.ToString();
            }
            catch (Exception ex)
            {
                Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, "callup=" + remoteCallup + "::EXC=" + ex.Message);
                return TRESULT.TRESULT_UNSUCCESSFUL;
            }

            return TRESULT.TRESULT_SUCCESSFUL;
        }

        /// <summary>
        /// Same flow as GetRenderer, except that the renderer comes from
        /// StreamDeviceInfo.GetCameraRenderer. It skips GetRenderer's initial ITrinityCustomTDA
        /// check on the selected adapter. Its catch only logs, leaving renderer and the recorded
        /// error info untouched. ReleaseCameraRenderer undoes the reference and timer changes made
        /// here.
        /// </summary>
        public TRESULT GetCameraRenderer(string rendererInitializeParameters, ref IRMRenderer renderer)
        {
            string strFunName = "GetCameraRenderer";
            lock (lockThis)
            {
                try
                {
                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "START:" + rendererInitializeParameters);
                    DeviceRendererInitParameters viewerRendInitParam = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));

                    if (viewerRendInitParam == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "rendererInitializeParameters object serialization failed, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    if (viewerRendInitParam.openRetrievalStreamParameters == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "openRetrievalStreamParameters object is null, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    if (viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams object is null, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    int callup = Convert.ToInt32(viewerRendInitParam.openRetrievalStreamParameters.videoSource);
                    int remoteMasterID = Convert.ToInt32(viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.MasterID);
                    int remoteMasterType = Convert.ToInt32(viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.MasterType);
                    int remoteAddress = Convert.ToInt32(viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Address);

                    ConnectionInfo conInfo = GetIPFromRendererInitParam(viewerRendInitParam.openRetrievalStreamParameters.Features);

                    VideoDeviceInfo vidDevInfo = null;

                    // Primary key rule as in GetRenderer: the request's RemoteVMSIPAddress, else
                    // keyIPAddress.
                    string primaryKey = conInfo.IPAddress;
                    if (!string.IsNullOrEmpty(conInfo.IPAddress))
                    {
                        if (m_VideoDeviceMap.ContainsKey(conInfo.IPAddress))
                        {
                            vidDevInfo = m_VideoDeviceMap[conInfo.IPAddress];
                        }
                        else
                        {
                            vidDevInfo = new VideoDeviceInfo();
                            m_VideoDeviceMap.Add(conInfo.IPAddress, vidDevInfo);
                        }
                    }
                    else
                    {
                        primaryKey = keyIPAddress;
                        if (m_VideoDeviceMap.ContainsKey(keyIPAddress))
                        {
                            vidDevInfo = m_VideoDeviceMap[keyIPAddress];
                        }
                        else
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "m_VideoDeviceMap doesnt contain keyIPAddress=" + keyIPAddress);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }
                    }

                    TRESULT ret;

                    // Adapter creation, init and rollback match GetRenderer step for step.
                    if (vidDevInfo.VideoDevice == null)
                    {
                        if (viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features == null ||
                            viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features.Length <= 0)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams.Features object is empty, Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }

                        string strAssemblyPath = string.Empty;
                        string strAssemblyName = string.Empty;
                        string strClassName = string.Empty;

                        foreach (KeyValue item in viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features)
                        {
                            if (string.Compare(item.Key, "trinityassemblypath", true) == 0)
                            {
                                strAssemblyPath = item.Value;
                            }
                            else if (string.Compare(item.Key, "trinityassemblyname", true) == 0)
                            {
                                strAssemblyName = item.Value;
                            }
                            else if (string.Compare(item.Key, "trinityclassname", true) == 0)
                            {
                                strClassName = item.Value;
                            }
                        }

                        if (string.IsNullOrEmpty(strAssemblyPath) || string.IsNullOrEmpty(strClassName))
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "strAssemblyPath or strClassName is empty, Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }

                        IVideoDevice videoDevice = null;
                        ret = GetDeviceObject(strAssemblyPath, strClassName, ref videoDevice);

                        if (ret != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "New VideoDevice creation failed: TRESULT=" + ret.ToString() + ", Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }
                        vidDevInfo.VideoDevice = videoDevice;

                        // Initialize DeviceConnectionParmas here
                        streamDeviceConnectionParameters conParam = new streamDeviceConnectionParameters();

                        conParam.address = primaryKey;
                        conParam.IOHTTPPort = Convert.ToInt32(conInfo.IOHttpport);
                        conParam.username = conInfo.Username;
                        conParam.password = conInfo.Password;

                        string strOpenTrinityConParams = string.Empty;
                        bool bSer = TrinityXmlSerializeHelper.SerializeToXmlString(conParam, ref strOpenTrinityConParams);
                        if (!bSer)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.ERROR, "XML serialization of new connectioninfo failed.");
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }

                        SetVideoDevice(primaryKey);

                        m_OpParams.param1 = strAssemblyName;
                        m_OpParams.param2 = strOpenTrinityConParams;
                        m_OpParams.operation = OPERATIONS.INIT_DEVICE;
                        m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;

                        m_Result = TRESULT.TRESULT_SUCCESSFUL;

                        if (m_SyncProcessThread == null)
                        {
                            m_SyncProcessThread = new Thread(ProcessGeneralOperation);
                        }
                        m_GeneralOperationEvent.Reset();
                        m_SyncProcessThread.Start();

                        bool bstat = m_GeneralOperationEvent.WaitOne(ONE_MIN);
                        if (bstat == false)
                        {
                            m_Result = TRESULT.TRESULT_INVALID_PARAM;
                            Log("GetRenderer", TRINITY_LOG_TYPE.INFO, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                        }
                        if (m_SyncProcessThread != null)
                        {
                            try
                            {
                                m_SyncProcessThread.Abort();
                                m_SyncProcessThread = null;
                            }
                            catch (Exception ex)
                            {
                                m_SyncProcessThread = null;
                                m_videoStream = null;
                            }
                        }


                        if (m_Result != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            m_VideoDevice.Cleanup();
                            vidDevInfo.VideoDevice = null;
                            SetVideoDevice(keyIPAddress);
                            Log("InitDevice", TRINITY_LOG_TYPE.ERROR, "Device Adapter Initialize Failed");
                            return m_Result;
                        }

                        ((ILocalVideoDeviceBase)m_VideoDevice).ChangeLogType(m_DeviceLogType);
                        ((ILocalVideoDeviceBase)m_VideoDevice).SetDeviceID(m_DeviceID);
                        ((ILocalVideoDeviceBase)m_VideoDevice).DeviceEventHandler += new DeviceEvent(OnDeviceEvent);

                    }

                    RMStreamDevice streamDevice = null;
                    StreamDeviceInfo streamInfo = null;
                    bool IsCreateNewDevice = true;
                    // The inner stream device is reused or created as in GetRenderer. A failed
                    // inner init is recorded in bInitialized, and the device is still used.
                    if (vidDevInfo.ContainsKey(remoteMasterID))
                    {
                        streamInfo = vidDevInfo[remoteMasterID];
                        m_VideoDeviceMap.Add(primaryKey, remoteMasterID, streamInfo);
                        if (streamInfo != null && streamInfo.StreamDevice != null)
                        {
                            IsCreateNewDevice = false;
                            streamDevice = streamInfo.StreamDevice;
                        }
                    }

                    if (IsCreateNewDevice)
                    {
                        if (viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features == null ||
                            viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features.Length <= 0)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams.Features object is empty, Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }

                        string strAssemblyPath = string.Empty;
                        string strAssemblyName = string.Empty;
                        string strClassName = string.Empty;

                        foreach (KeyValue item in viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.Features)
                        {
                            if (string.Compare(item.Key, "assemblypath", true) == 0)
                            {
                                strAssemblyPath = item.Value;
                            }
                            else if (string.Compare(item.Key, "assemblyname", true) == 0)
                            {
                                strAssemblyName = item.Value;
                            }
                            else if (string.Compare(item.Key, "classname", true) == 0)
                            {
                                strClassName = item.Value;
                            }
                        }
                        if (string.IsNullOrEmpty(strAssemblyPath) || string.IsNullOrEmpty(strAssemblyName) || string.IsNullOrEmpty(strClassName))
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "strAssemblyPath/strAssemblyName/strClassName is empty, Parame: " + rendererInitializeParameters);
                            return TRESULT.TRESULT_INVALID_PARAM;
                        }
                        // extract streamDeviceInfo for this new connection
                        streamInfo = new StreamDeviceInfo(remoteMasterType);

                        ret = GetDeviceOpenConnectionInfoFromTDA(primaryKey, remoteMasterID);
                        if (ret != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;

                        }

                        // fill stream Device Info with open device parameters from the remote master
                        string strStreamDeviceParams = string.Empty;
                        ret = FillConnectionInfoFromXML(streamInfo, m_OpParams.param1, ref strStreamDeviceParams);
                        if (ret != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "Querying Remote master features failed in FillConnectionInfoFromXML");
                            return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;

                        }
                        // Fill up other members of StreamDeviceInfo
                        streamInfo.mstrDeviceType = m_DeviceType;
                        streamInfo.mstrClassName = strClassName;
                        streamInfo.mstrDeviceLogType = m_DeviceLogType;
                        streamInfo.mstrOpenDeviceParams = strStreamDeviceParams;
                        streamInfo.mstrAssemblyPath = strAssemblyPath;
                        streamInfo.mstrProgID = strAssemblyName;
                        m_rmDeviceID++;
                        streamDevice = new RMStreamDevice(m_rmDeviceID);
                        // Call Initialize to the new extracted parameters
                        TRESULT tResult = streamDevice.InitDevice(m_DeviceType, strStreamDeviceParams, strAssemblyPath, strAssemblyName, strClassName, m_DeviceLogType);
                        if (tResult != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "Inner streamDevice formation failed");
                            streamInfo.bInitialized = false;
                        }
                        else
                        {
                            Log(MethodInfo.GetCurrentMethod().Name, TRINITY_LOG_TYPE.INFO, "InitDevice Succeded");
                            streamInfo.bInitialized = true;
                        }
                        streamInfo.StreamDevice = streamDevice;

                        // Add the new streamInfo to the container of deviceInfo of the primaryKey
                        vidDevInfo.Add(remoteMasterID, streamInfo);
                    }
                    // Camera parameter query and merge as in GetRenderer; the result goes to
                    // GetCameraRenderer.
                    string openRendStrParam1 = string.Empty;
                    ret = GetRendererInitializeParamFromTDA(viewerRendInitParam, primaryKey, callup, remoteAddress, ref openRendStrParam1);
                    if (ret != TRESULT.TRESULT_SUCCESSFUL)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "GetRendererInitializeParamFromTDA failed");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    ret = streamInfo.GetCameraRenderer(openRendStrParam1, ref renderer);

                    // Update reference id
                    if (renderer != null)
                    {
                        ((IRMRenderer2)renderer).RefID = new StreamDeviceKey() { PrimaryKey = primaryKey, SecondaryKey = remoteMasterID };
                        // Reference and timer bookkeeping match GetRenderer and use the same
                        // StreamDeviceKey.
                        streamDevice.AddClientReference();
                        Trace.WriteLine("12345:RMTrinitySD::GetCameraRenderer::ClientRef=" + streamDevice.ClientReferences);
                        streamInfo.StopTimer();
                    }

                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "END:" + rendererInitializeParameters);
                    return ret;
                }
                catch (Exception ex)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                    return TRESULT.TRESULT_UNSUCCESSFUL;
                }
            }// End lock
        }
        #endregion
        #region Analytic
        /// <summary>
        /// Plain stored flag that goes with UniqueKey.
        /// </summary>
        public bool UniqueIDSpecified
        {
            get
            {
                return this.mUniqueIDSpecified;
            }
            set
            {
                this.mUniqueIDSpecified = value;
            }
        }

        /// <summary>
        /// Plain stored key, set and returned unchanged.
        /// </summary>
        public string UniqueKey
        {
            get
            {
                return this.mUniqueKey;
            }
            set
            {
                this.mUniqueKey = value;
            }
        }

        #endregion
        #region Sync Playback Methods
        /// <summary>
        /// Broadcasts sync playback initialization to every inner stream device in the map.
        /// syncOperationID is overwritten by each call, so the caller gets the value from the last
        /// device enumerated, or -1 if no device was called. Individual failures are only logged.
        /// An empty or cleaned-up map also counts as success.
        /// </summary>
        public TRESULT InitializeSyncPlayback(SyncPlaybackInitParams syncPlaybackInfo, out int syncOperationID)
        {
            string strFunName = "InitializeSyncPlayback";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "InitializeSyncPlayback Entry");

            syncOperationID = -1;

            lock (lockThis)
            {
                try
                {
                    // A null map here means Cleanup has run; that case returns success instead of
                    // failing.
                    if (m_VideoDeviceMap == null || m_VideoDeviceMap.Count <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "m_VideoDeviceMap is empty");
                        return TRESULT.TRESULT_SUCCESSFUL;
                    }

                    // GetAllStreamDeviceInfo supplies the entries; those without an inner device
                    // are skipped with an error log.
                    foreach (StreamDeviceInfo strmDevInfo in m_VideoDeviceMap.GetAllStreamDeviceInfo())
                    {
                        if (strmDevInfo.StreamDevice == null)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "strmDevInfo.StreamDevice Reference is Null");
                            continue;
                        }

                        // Each call overwrites syncOperationID, including calls that fail.
                        TRESULT tResult = strmDevInfo.StreamDevice.InitializeSyncPlayback(syncPlaybackInfo, out syncOperationID);

                        if (tResult != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "InitializeSyncPlayback failed:TRESULT=" + tResult + " for DeviceID=" + strmDevInfo.StreamDevice.DeviceID);
                        }
                    }
                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "InitializeSyncPlayback Exit");

                    return TRESULT.TRESULT_SUCCESSFUL;

                }
                catch (Exception ex)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.ToString());
                    return TRESULT.TRESULT_UNSUCCESSFUL;
                }
            }
        }

        /// <summary>
        /// Broadcasts the sync playback parameters to every inner stream device. Per-device
        /// failures are logged, and the overall result is still success.
        /// </summary>
        public TRESULT SetSyncPlaybackParameter(SyncPlaybackInitParams syncPlaybackInfo)
        {
            string strFunName = "SetSyncPlaybackParameter";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "SetSyncPlaybackParameter Entry");

            lock (lockThis)
            {
                try
                {
                    if (m_VideoDeviceMap == null || m_VideoDeviceMap.Count <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "m_VideoDeviceMap is empty");
                        return TRESULT.TRESULT_SUCCESSFUL;
                    }
                    foreach (StreamDeviceInfo strmDevInfo in m_VideoDeviceMap.GetAllStreamDeviceInfo())
                    {
                        if (strmDevInfo.StreamDevice == null)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "strmDevInfo.StreamDevice Reference is Null");
                            continue;
                        }

                        TRESULT tResult = strmDevInfo.StreamDevice.SetSyncPlaybackParameter(syncPlaybackInfo);

                        if (tResult != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "SetSyncPlaybackParameter failed:TRESULT=" + tResult + " for DeviceID=" + strmDevInfo.StreamDevice.DeviceID);
                        }
                    }
                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "SetSyncPlaybackParameter Exit");

                    return TRESULT.TRESULT_SUCCESSFUL;
                }
                catch (Exception ex)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.ToString());
                    return TRESULT.TRESULT_UNSUCCESSFUL;
                }
            }
        }

        /// <summary>
        /// Adds a camera to sync playback on the one inner stream device that owns it. Every entry
        /// is visited, but the request must parse, name a positive MasterID and resolve to that
        /// same entry; all others are skipped. A request that fails validation is skipped for every
        /// entry, so the method still returns success with renderer unchanged.
        /// </summary>
        public TRESULT AddCameraToSyncplayback(int syncOperationID, string rendererInitializeParameters, ref IRMRenderer renderer)
        {
            string strFunName = "AddCameraToSyncplayback";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "AddCameraToSyncplayback Entry");

            lock (lockThis)
            {
                try
                {
                    if (m_VideoDeviceMap == null || m_VideoDeviceMap.Count <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "m_VideoDeviceMap is empty");
                        return TRESULT.TRESULT_SUCCESSFUL;
                    }
                    foreach (StreamDeviceInfo strmDevInfo in m_VideoDeviceMap.GetAllStreamDeviceInfo())
                    {
                        if (strmDevInfo.StreamDevice == null)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "strmDevInfo.StreamDevice Reference is Null");
                            continue;
                        }
                        // The request is parsed again for each entry, and validation failures move
                        // on to the next entry instead of returning an error.
                        var rendParams = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));

                        if (rendParams == null)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "rendererInitializeParameters xls object serialization failed, Parame: " + rendererInitializeParameters);
                            continue;
                        }
                        if (rendParams.openRetrievalStreamParameters == null)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "openRetrievalStreamParameters object is null, Parame: " + rendererInitializeParameters);
                            continue;
                        }
                        if (rendParams.openRetrievalStreamParameters.remoteStreamInitParams == null)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams object is null, Parame: " + rendererInitializeParameters);
                            continue;
                        }
                        if (rendParams.openRetrievalStreamParameters.Features == null)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "openRetrievalStreamParameters.Features object is null, Parame: " + rendererInitializeParameters);
                            continue;
                        }

                        // MasterID must convert to a positive number. A value of 0, a negative
                        // value or a null (which Convert.ToInt32 turns into 0) skips the entry.
                        int remoteMasterID = Convert.ToInt32(rendParams.openRetrievalStreamParameters.remoteStreamInitParams.MasterID);
                        if (remoteMasterID <= 0)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "remoteMasterID is Invalid, Parame: " + rendererInitializeParameters);
                            continue;
                        }
                        ConnectionInfo conInfo = GetIPFromRendererInitParam(rendParams.openRetrievalStreamParameters.Features);
                        string primaryKey = conInfo.IPAddress;
                        if (string.IsNullOrEmpty(primaryKey))
                            primaryKey = keyIPAddress;
                        // A reference comparison picks the matching entry: only the
                        // StreamDeviceInfo registered under this (primary key, master ID) pair is
                        // asked to add the camera.
                        if (m_VideoDeviceMap[primaryKey, remoteMasterID] != strmDevInfo)
                            continue;

                        // StreamDeviceInfo.AddCameraToSyncplayback creates the renderer; a failing
                        // result is only logged.
                        TRESULT tResult = strmDevInfo.AddCameraToSyncplayback(syncOperationID, rendererInitializeParameters, ref renderer);

                        if (tResult != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "SetDSTPlaybackMode failed:TRESULT=" + tResult + " for DeviceID=" + strmDevInfo.StreamDevice.DeviceID);
                        }

                        // Update reference id
                        if (renderer != null)
                        {

                          // Tagging and counting happen only for the matched entry, and run
                          // whenever a renderer came back, even if tResult reports failure.
                          Trace.WriteLine("12345:RMTrinitySD::AddCameraToSyncplayback::PrimaryKey=" + primaryKey + " :: SecondaryKey=" + remoteMasterID);
                            ((IRMRenderer2)renderer).RefID = new StreamDeviceKey() { PrimaryKey = primaryKey, SecondaryKey = remoteMasterID };
                            strmDevInfo.StreamDevice.AddClientReference();
                            Trace.WriteLine("12345:RMTrinitySD::AddCameraToSyncplayback::ClientRef=" + strmDevInfo.StreamDevice.ClientReferences);
                            strmDevInfo.StopTimer();

                        }
                    }
                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "AddCameraToSyncplayback Exit");

                    return TRESULT.TRESULT_SUCCESSFUL;
                }
                catch (Exception ex)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.ToString());
                    return TRESULT.TRESULT_UNSUCCESSFUL;
                }
            }
        }

        /// <summary>
        /// Broadcasts disabling the sync operation to every inner stream device; per-device
        /// failures are only logged.
        /// </summary>
        public TRESULT DisableSyncPlayback(int syncOperationID)
        {
            string strFunName = "DisableSyncPlayback";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "DisableSyncPlayback Entry");

            lock (lockThis)
            {
                try
                {
                    if (m_VideoDeviceMap == null || m_VideoDeviceMap.Count <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "m_VideoDeviceMap is empty");
                        return TRESULT.TRESULT_SUCCESSFUL;
                    }
                    foreach (StreamDeviceInfo strmDevInfo in m_VideoDeviceMap.GetAllStreamDeviceInfo())
                    {
                        if (strmDevInfo.StreamDevice == null)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "strmDevInfo.StreamDevice Reference is Null");
                            continue;
                        }

                        TRESULT tResult = strmDevInfo.StreamDevice.DisableSyncPlayback(syncOperationID);
                        if (tResult != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "DisableSyncPlayback failed:TRESULT=" + tResult + " for DeviceID=" + strmDevInfo.StreamDevice.DeviceID);
                        }
                    }
                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "DisableSyncPlayback Exit");


                    return TRESULT.TRESULT_SUCCESSFUL;
                }
                catch (Exception ex)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.ToString());
                    return TRESULT.TRESULT_UNSUCCESSFUL;
                }
            }
        }

        /// <summary>
        /// Broadcasts the DST playback mode and settings to every inner stream device; per-device
        /// failures are only logged.
        /// </summary>
        public TRESULT SetDSTPlaybackMode(bool bSetDSTPlaybackMode,string DSTSettings)
        {
            string strFunName = "SetDSTPlaybackMode";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "SetDSTPlaybackMode Entry");

            lock (lockThis)
            {
                try
                {
                    if (m_VideoDeviceMap == null || m_VideoDeviceMap.Count <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "m_VideoDeviceMap is empty");
                        return TRESULT.TRESULT_SUCCESSFUL;
                    }
                    foreach (StreamDeviceInfo strmDevInfo in m_VideoDeviceMap.GetAllStreamDeviceInfo())
                    {
                        if (strmDevInfo.StreamDevice == null)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "strmDevInfo.StreamDevice Reference is Null");
                            continue;
                        }

                        TRESULT tResult = strmDevInfo.StreamDevice.SetDSTPlaybackMode(bSetDSTPlaybackMode, DSTSettings);
                        if (tResult != TRESULT.TRESULT_SUCCESSFUL)
                        {
                            Log(strFunName, TRINITY_LOG_TYPE.ERROR, "SetDSTPlaybackMode failed:TRESULT=" + tResult + " for DeviceID=" + strmDevInfo.StreamDevice.DeviceID);
                        }
                    }
                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "SetDSTPlaybackMode Exit");


                    return TRESULT.TRESULT_SUCCESSFUL;
                }
                catch (Exception ex)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.ToString());
                    return TRESULT.TRESULT_UNSUCCESSFUL;
                }
            }
        }

        /// <summary>
        /// Fetches timeline data through the base adapter on the worker thread. GET_TIMELINE passes
        /// param1 as the criteria and param2 by ref, so on success the result is read from
        /// m_OpParams.param2. Timeouts and adapter failures return TRESULT_INVALID_CONFIG_OBJECTS,
        /// and exceptions return TRESULT_UNSUCCESSFUL. IRMStreamDevice2.GetTimelineData calls this
        /// when an entry's capabilities ask for TSS search.
        /// </summary>
        private TRESULT GetTimelineDataSync(string timelineDataCriteria, ref string timelineResult)
        {

            string strFunName = "GetTimelineDataSync";

            try
            {
                // Always the base adapter under keyIPAddress, whichever stream device the request
                // named.
                SetVideoDevice(keyIPAddress);

                m_OpParams.param1 = timelineDataCriteria;
                m_OpParams.operation = OPERATIONS.GET_TIMELINE;
                m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;

                m_Result = TRESULT.TRESULT_SUCCESSFUL;

                if (m_SyncProcessThread == null)
                {
                    m_SyncProcessThread = new Thread(ProcessGeneralOperation);
                }
                m_GeneralOperationEvent.Reset();
                m_SyncProcessThread.Start();

                bool bstat = m_GeneralOperationEvent.WaitOne(ONE_MIN);
                if (bstat == false)
                {
                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                }
                if (m_SyncProcessThread != null)
                {
                    try
                    {
                        m_SyncProcessThread.Abort();
                        m_SyncProcessThread = null;
                    }
                    catch (Exception ex)
                    {
                        m_SyncProcessThread = null;
                    }
                }
                if (m_Result != TRESULT.TRESULT_SUCCESSFUL)
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "Querying timeline data failed");
                    return TRESULT.TRESULT_INVALID_CONFIG_OBJECTS;
                }

                // Read only on success; param2 holds what the adapter wrote through its ref
                // argument.
                timelineResult = m_OpParams.param2;

                return TRESULT.TRESULT_SUCCESSFUL;
            }
            catch (Exception ex)
            {
                Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                return TRESULT.TRESULT_UNSUCCESSFUL;
            }
        }
        
        #region IRMStreamDevice2 implementation

        /// <summary>
        /// Finds the inner stream device named by the RemoteVMSIPAddress and remotemasterid
        /// features in trinityDeviceRendererParams and returns its capabilities. A missing or
        /// unregistered target gives TRESULT_INVALID_PARAM.
        /// </summary>
        TRESULT IRMStreamDevice2.GetCapabilities(string trinityDeviceRendererParams, ref string strCapabilities)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;

            string strFunName = "IRMStreamDevice2.GetCapabilities";
            lock (lockThis)
            {
                Log(strFunName, TRINITY_LOG_TYPE.INFO, "Entry GetCapabilities");
                try
                {
                    if (string.IsNullOrEmpty(trinityDeviceRendererParams))
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    TrinityDeviceRendererParams tDRParam = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(trinityDeviceRendererParams, typeof(TrinityDeviceRendererParams));
                    if (tDRParam == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam is NULL");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }


                    if (tDRParam.Features == null || tDRParam.Features.Length <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam.Features is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    // The target is resolved from RemoteVMSIPAddress and remotemasterid in these
                    // features, with keyIPAddress and -1 as defaults.
                    RMStreamDevice streamDevice = GetStreamDeviceFromKeyValues(tDRParam.Features);
                    if(streamDevice == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "RMStreamDevice is null");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    return streamDevice.GetCapabilities(ref strCapabilities);
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1, strCapabilities);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                    return tResult;
                }
            }
        }


        /// <summary>
        /// Resolves the target StreamDeviceInfo the same way as GetCapabilities. When its
        /// capabilities carry IsUseTSS, which is set from the remote system's SearchUsingTSS
        /// feature, the query goes to the base adapter through GetTimelineDataSync. Otherwise the
        /// inner stream device answers.
        /// </summary>
        TRESULT IRMStreamDevice2.GetTimelineData(string trinityDeviceRendererParams, string timelineDataCriteria, ref string timelineResult)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;

            string strFunName = "IRMStreamDevice2.GetTimelineData";
            lock (lockThis)
            {
                Log(strFunName, TRINITY_LOG_TYPE.INFO, "Entry GetTimelineData");
                try
                {
                    if (string.IsNullOrEmpty(trinityDeviceRendererParams))
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    TrinityDeviceRendererParams tDRParam = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(trinityDeviceRendererParams, typeof(TrinityDeviceRendererParams));
                    if (tDRParam == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam is NULL");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }


                    if (tDRParam.Features == null || tDRParam.Features.Length <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam.Features is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    
                    StreamDeviceInfo streamDeviceInfo = GetStreamDeviceInfoFromKeyValues(tDRParam.Features);
                    if(streamDeviceInfo == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "StreamDeviceInfo is null");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    if (streamDeviceInfo.DeviceCapabilites != null && streamDeviceInfo.DeviceCapabilites.IsUseTSS)
                    {
                        return GetTimelineDataSync(timelineDataCriteria, ref timelineResult);
                    }

                    RMStreamDevice streamDevice = streamDeviceInfo.StreamDevice;
                    return streamDevice.GetTimelineData(timelineDataCriteria, ref timelineResult);
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1, timelineResult);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);
                    return tResult;
                }
            }
        }

        /// <summary>
        /// Resolves the target inner stream device from the features and forwards the snapshot
        /// request to it.
        /// </summary>
        TRESULT IRMStreamDevice2.GetSnapshots(string trinityDeviceRendererParams, string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;


            string strFunName = "IRMStreamDevice2.GetSnapshots";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "GetSnapshots Entry");
            lock (lockThis)
            {
                try
                {
                    if (string.IsNullOrEmpty(trinityDeviceRendererParams))
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    TrinityDeviceRendererParams tDRParam = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(trinityDeviceRendererParams, typeof(TrinityDeviceRendererParams));
                    if (tDRParam == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam is NULL");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    if (tDRParam.Features == null || tDRParam.Features.Length <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam.Features is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    RMStreamDevice streamDevice = GetStreamDeviceFromKeyValues(tDRParam.Features);
                    if (streamDevice == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "RMStreamDevice is null");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    return streamDevice.GetSnapshots(snapshotParameters, ref imageArray);
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1, snapshotParameters);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);

                    return tResult;
                }
            }
        }

        /// <summary>
        /// Same target resolution as GetSnapshots, forwarding to the periodic snapshot call.
        /// </summary>
        TRESULT IRMStreamDevice2.GetPeriodicSnapshots(string trinityDeviceRendererParams, string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;


            string strFunName = "IRMStreamDevice2.GetPeriodicSnapshots";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "GetPeriodicSnapshots Entry");
            lock (lockThis)
            {
                try
                {
                    if (string.IsNullOrEmpty(trinityDeviceRendererParams))
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    TrinityDeviceRendererParams tDRParam = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(trinityDeviceRendererParams, typeof(TrinityDeviceRendererParams));
                    if (tDRParam == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam is NULL");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    if (tDRParam.Features == null || tDRParam.Features.Length <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam.Features is empty");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    RMStreamDevice streamDevice = GetStreamDeviceFromKeyValues(tDRParam.Features);
                    if (streamDevice == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "RMStreamDevice is null");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    return streamDevice.GetPeriodicSnapshots(snapshotParameters, ref imageArray);
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1, snapshotParameters);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);

                    return tResult;
                }
            }
        }
        #endregion

        #region IRMStreamDevice3 implementation

        /// <summary>
        /// Unlike the broadcasting overload, this initializes sync playback only on the inner
        /// device named by trinityDeviceRendererParams. An unresolvable target makes
        /// GetStreamDevice return null, the call then throws, and the result is
        /// TRESULT_UNSUCCESSFUL with error info recorded.
        /// </summary>
        TRESULT IRMStreamDevice3.InitializeSyncPlayback(string trinityDeviceRendererParams, SyncPlaybackInitParams syncPlaybackInfo, out int syncOperationID)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;

            string strFunName = "IRMStreamDevice3.InitializeSyncPlayback";
            syncOperationID = -1;
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "IRMStreamDevice3.InitializeSyncPlayback Entry");

            lock (lockThis)
            {
                try
                {

                    // A null device throws on the next line, which the catch below handles.
                    RMStreamDevice streamDevice = GetStreamDevice(trinityDeviceRendererParams);
                    return streamDevice.InitializeSyncPlayback(syncPlaybackInfo, out syncOperationID);
                    
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1, trinityDeviceRendererParams);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);

                    return tResult;
                }
            }
        }

        /// <summary>
        /// Forwards to the broadcasting SetSyncPlaybackParameter, so every inner device receives
        /// the parameters.
        /// </summary>
        TRESULT IRMStreamDevice3.SetSyncPlaybackParameter(string trinityDeviceRendererParams, SyncPlaybackInitParams syncPlaybackInfo)
        {
            return this.SetSyncPlaybackParameter(syncPlaybackInfo);
        }

        /// <summary>
        /// Adds a camera to sync playback on the inner device named by trinityDeviceRendererParams.
        /// The renderer's RefID comes from the renderer request's RemoteVMSIPAddress and MasterID,
        /// while the device and its reference count come from trinityDeviceRendererParams. Both
        /// must name the same entry for ReleaseRenderer to undo the right count. A null target
        /// device throws into the catch.
        /// </summary>
        TRESULT IRMStreamDevice3.AddCameraToSyncplayback(string trinityDeviceRendererParams, int syncOperationID, string rendererInitializeParameters, ref IRMRenderer renderer)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;

            string strFunName = "IRMStreamDevice3.AddCameraToSyncplayback";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "IRMStreamDevice3.AddCameraToSyncplayback Entry");

            lock (lockThis)
            {
                try
                {
                    RMStreamDevice streamDevice = GetStreamDevice(trinityDeviceRendererParams);

                    DeviceRendererInitParameters viewerRendInitParam = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));

                    if (viewerRendInitParam == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "rendererInitializeParameters xls object serialization failed, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    if (viewerRendInitParam.openRetrievalStreamParameters == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "openRetrievalStreamParameters object is null, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    if (viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "remoteStreamInitParams object is null, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    if (viewerRendInitParam.openRetrievalStreamParameters.Features == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "openRetrievalStreamParameters.Features object is null, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    int remoteMasterID = Convert.ToInt32(viewerRendInitParam.openRetrievalStreamParameters.remoteStreamInitParams.MasterID);
                    if (remoteMasterID <= 0)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "remoteMasterID is Invalid, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }

                    ConnectionInfo conInfo = GetIPFromRendererInitParam(viewerRendInitParam.openRetrievalStreamParameters.Features);
                    string primaryKey = conInfo.IPAddress;
                    if (string.IsNullOrEmpty(primaryKey))
                        primaryKey = keyIPAddress;

                    // Looked up separately from streamDevice for the reference count and timer.
                    // Both lookups use the same features, so they find the same entry.
                    StreamDeviceInfo strmDevInfo = GetStreamDeviceInfo(trinityDeviceRendererParams);
                    if (strmDevInfo == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "strmDevInfo is null, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                    tResult = streamDevice.AddCameraToSyncplayback(syncOperationID, rendererInitializeParameters, ref renderer);
                    if (tResult != TRESULT.TRESULT_SUCCESSFUL)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "SetDSTPlaybackMode failed:TRESULT=" + tResult + " for DeviceID=" + strmDevInfo.StreamDevice.DeviceID);
                    }
                    // Update reference id
                    if (renderer != null)
                    {

                        Trace.WriteLine("12345:RMTrinitySD::AddCameraToSyncplayback::PrimaryKey=" + primaryKey + " :: SecondaryKey=" + remoteMasterID);
                        ((IRMRenderer2)renderer).RefID = new StreamDeviceKey() { PrimaryKey = primaryKey, SecondaryKey = remoteMasterID };
                        strmDevInfo.StreamDevice.AddClientReference();
                        Trace.WriteLine("12345:RMTrinitySD::AddCameraToSyncplayback::ClientRef=" + strmDevInfo.StreamDevice.ClientReferences);
                        strmDevInfo.StopTimer();

                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1, trinityDeviceRendererParams);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);

                    return tResult;
                }
            }
        }

        /// <summary>
        /// Forwards to the broadcasting DisableSyncPlayback.
        /// </summary>
        TRESULT IRMStreamDevice3.DisableSyncPlayback(string trinityDeviceRendererParams, int syncOperationID)
        {
            return this.DisableSyncPlayback(syncOperationID);
        }

        /// <summary>
        /// Forwards to the broadcasting SetDSTPlaybackMode.
        /// </summary>
        TRESULT IRMStreamDevice3.SetDSTPlaybackMode(string trinityDeviceRendererParams, bool bSetDSTPlaybackMode, string DSTSettings)
        {
            return this.SetDSTPlaybackMode(bSetDSTPlaybackMode, DSTSettings);
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Parses TrinityDeviceRendererParams XML and resolves its features to an inner stream
        /// device. Each check that fails is logged and returns null.
        /// </summary>
        private RMStreamDevice GetStreamDevice(string trinityDeviceRendererParams)
        {
            string strFunName = "GetStreamDevice";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "GetStreamDevice Entry");

            if (string.IsNullOrEmpty(trinityDeviceRendererParams))
            {
                Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is empty");
                return null;
            }

            TrinityDeviceRendererParams tDRParam = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(trinityDeviceRendererParams, typeof(TrinityDeviceRendererParams));
            if (tDRParam == null)
            {
                Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam is NULL");
                return null;
            }

            if (tDRParam.Features == null || tDRParam.Features.Length <= 0)
            {
                Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam.Features is empty");
                return null;
            }
            RMStreamDevice streamDevice = GetStreamDeviceFromKeyValues(tDRParam.Features);
            if (streamDevice == null)
            {
                Log(strFunName, TRINITY_LOG_TYPE.ERROR, "RMStreamDevice is null");
                return null;
            }
            return streamDevice;
        }

        /// <summary>
        /// Same as GetStreamDevice, but returns the StreamDeviceInfo, which also carries the
        /// capabilities and the timer.
        /// </summary>
        private StreamDeviceInfo GetStreamDeviceInfo(string trinityDeviceRendererParams)
        {
            string strFunName = "GetStreamDeviceInfo";
            Log(strFunName, TRINITY_LOG_TYPE.INFO, "GetStreamDeviceInfo Entry");

            if (string.IsNullOrEmpty(trinityDeviceRendererParams))
            {
                Log(strFunName, TRINITY_LOG_TYPE.ERROR, "trinityDeviceRendererParams is empty");
                return null;
            }

            TrinityDeviceRendererParams tDRParam = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(trinityDeviceRendererParams, typeof(TrinityDeviceRendererParams));
            if (tDRParam == null)
            {
                Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam is NULL");
                return null;
            }

            if (tDRParam.Features == null || tDRParam.Features.Length <= 0)
            {
                Log(strFunName, TRINITY_LOG_TYPE.ERROR, "tdrParam.Features is empty");
                return null;
            }

            StreamDeviceInfo streamInfo = GetStreamDeviceInfoFromKeyValues(tDRParam.Features);
            if (streamInfo == null)
            {
                Log(strFunName, TRINITY_LOG_TYPE.ERROR, "StreamDeviceInfo is null");
                return null;
            }
            return streamInfo;
        }

        /// <summary>
        /// Reads connection settings from request features: RemoteVMSIPAddress, RemoteVMSUserName,
        /// RemoteVMSPassword and RemoteVMSPort, matched case-insensitively, with the last
        /// occurrence winning. The port starts as "20007". Null features or a null entry throw
        /// inside the loop, and the catch returns whatever was gathered so far.
        /// </summary>
        private ConnectionInfo GetIPFromRendererInitParam(KeyValue[] features)
        {
            ConnectionInfo conInfo = new ConnectionInfo();
            conInfo.IOHttpport = "20007";
            try
            {
                foreach (KeyValue item in features)
                {
                    if (string.Compare(item.Key, "RemoteVMSIPAddress", true) == 0)
                    {
                        conInfo.IPAddress = item.Value;
                    }
                   else if (string.Compare(item.Key, "RemoteVMSUserName", true) == 0)
                    {
                    conInfo.Username = item.Value;
                    }
                    else if (string.Compare(item.Key, "RemoteVMSPassword", true) == 0)
                    {
                    conInfo.Password = item.Value;
                    }
                    else if (string.Compare(item.Key, "RemoteVMSPort", true) == 0)
                    {
                        conInfo.IOHttpport = item.Value;
                    }
                }
                return conInfo;

            }
            catch
            {
                return conInfo;
            }
            
        }
        /// <summary>
        /// Selects the adapter stored under primaryKey for the next worker operation and raises
        /// bIsVideoDeviceSet. The worker clears the flag after each operation, so this must run
        /// before every dispatch. An entry whose adapter slot is empty selects null.
        /// </summary>
        private void SetVideoDevice(string primaryKey)
        {
            VideoDeviceInfo vidDevInfo = m_VideoDeviceMap[primaryKey];
            m_VideoDevice = vidDevInfo.VideoDevice;
            bIsVideoDeviceSet = true;
        }

        /// <summary>
        /// Resolves features to an inner stream device, using RemoteVMSIPAddress (default
        /// keyIPAddress) and remotemasterid (default -1) as the pair key. Entries match on key
        /// only, whatever their Type. A missing pair is logged and returns null. Exceptions, such
        /// as a non-numeric master ID or a null entry, also return null.
        /// </summary>
        private RMStreamDevice GetStreamDeviceFromKeyValues(KeyValues[] features)
        {
            string strFunName = "GetStreamDeviceFromKeyValues";
            RMStreamDevice streamDevice = null;
            try
            {
                string primaryKey = string.Empty;
                int remoteMasterID = -1;
                for (int inx = 0; inx < features.Length; inx++)
                {
                    KeyValues keyValues = features[inx];

                    if (string.Compare(keyValues.Key, "RemoteVMSIPAddress", true) == 0)
                    {
                        primaryKey = keyValues.Value;
                    }
                    else if (string.Compare(keyValues.Key, "remotemasterid", true) == 0)
                    {
                        remoteMasterID = Convert.ToInt32(keyValues.Value);
                    }
                }
                // A missing master ID stays -1, which matches only an entry registered under -1.
                if (string.IsNullOrEmpty(primaryKey))
                    primaryKey = keyIPAddress;

                if (!m_VideoDeviceMap.ContainsKey(primaryKey, remoteMasterID))
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "VideoDeviceMap doesn't contain remoteMasterIP=" + primaryKey + " and remoteMasterID=" + remoteMasterID);
                    return streamDevice;
                }

                StreamDeviceInfo strmDevInfo = m_VideoDeviceMap[primaryKey, remoteMasterID];
                streamDevice = strmDevInfo.StreamDevice;

                return streamDevice;
            }
            catch
            {
                return streamDevice;
            }
        }

        /// <summary>
        /// Same lookup as GetStreamDeviceFromKeyValues, but returns the StreamDeviceInfo; its log
        /// entries use that method's name.
        /// </summary>
        private StreamDeviceInfo GetStreamDeviceInfoFromKeyValues(KeyValues[] features)
        {
            string strFunName = "GetStreamDeviceFromKeyValues";
            StreamDeviceInfo streamInfo = null;
            try
            {
                string primaryKey = string.Empty;
                int remoteMasterID = -1;
                for (int inx = 0; inx < features.Length; inx++)
                {
                    KeyValues keyValues = features[inx];

                    if (string.Compare(keyValues.Key, "RemoteVMSIPAddress", true) == 0)
                    {
                        primaryKey = keyValues.Value;
                    }
                    else if (string.Compare(keyValues.Key, "remotemasterid", true) == 0)
                    {
                        remoteMasterID = Convert.ToInt32(keyValues.Value);
                    }
                }
                if (string.IsNullOrEmpty(primaryKey))
                    primaryKey = keyIPAddress;

                if (!m_VideoDeviceMap.ContainsKey(primaryKey, remoteMasterID))
                {
                    Log(strFunName, TRINITY_LOG_TYPE.ERROR, "VideoDeviceMap doesn't contain remoteMasterIP=" + primaryKey + " and remoteMasterID=" + remoteMasterID);
                    return streamInfo;
                }

                streamInfo = m_VideoDeviceMap[primaryKey, remoteMasterID];

                return streamInfo;
            }
            catch
            {
                return streamInfo;
            }
        }
        #endregion

        /// <summary>
        /// Worker body run on m_SyncProcessThread for one operation. It reads m_OpParams.operation
        /// and calls the selected adapter when bIsVideoDeviceSet is raised, otherwise giving
        /// TRESULT_INVALID_PARAM. It stores the result in m_Result, clears the flag, then signals
        /// m_GeneralOperationEvent. Adapter output lands in m_OpParams or m_videoStream through ref
        /// arguments. Calls taking more than 2 seconds are logged at DEBUG.
        /// </summary>
        private void ProcessGeneralOperation()
        {
            try
            {
                DateTime preTime = System.DateTime.Now;
                // Each case maps exceptions to its own result. ADD_CAMERA_SYNCPLAYBACK and
                // INIT_DEVICE give TRESULT_RMSERVICES_INSTANTIATION_FAILED, GET_TIMELINE gives
                // TRESULT_INVALID_PARAM and GENERAL_GET gives TRESULT_UNSUCCESSFUL. OPEN_STREAM
                // only clears the stream and leaves m_Result at the caller's preset value.
                switch (m_OpParams.operation)
                {


                    case OPERATIONS.ADD_CAMERA_SYNCPLAYBACK:
                        {
                            try
                            {

                                if (!bIsVideoDeviceSet)
                                {
                                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                                }
                                else
                                {
                                    m_Result = m_VideoDevice.AddCameraToSyncplayback(m_OpParams.SyncOperationID, m_OpParams.param1, ref m_videoStream);
                                }
                                bIsVideoDeviceSet = false;
                            }
                            catch(Exception ex)
                            {
                                m_Result = TRESULT.TRESULT_RMSERVICES_INSTANTIATION_FAILED;
                                Log("ADD_CAMERA_SYNCPLAYBACK", TRINITY_LOG_TYPE.EXCEPTION, "ADD_CAMERA_SYNCPLAYBACK  Method Failed :" + ex.ToString());
                            }
                            break;
                        }
                    case OPERATIONS.INIT_DEVICE:
                        {
                            try
                            {

                                if (!bIsVideoDeviceSet)
                                {
                                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                                }
                                else
                                {
                                    // param1 is the prog ID or assembly name, and param2 is the
                                    // connection XML.
                                    m_Result = m_VideoDevice.Initialize(m_OpParams.param1, m_OpParams.param2);
                                }
                                bIsVideoDeviceSet = false;

                            }
                            catch (Exception ex)
                            {
                                m_Result = TRESULT.TRESULT_RMSERVICES_INSTANTIATION_FAILED;
                                Log("InitDevice", TRINITY_LOG_TYPE.EXCEPTION, "Device Initialize  Method Failed :" + ex.Message);
                            }
                            break;
                        }
                    case OPERATIONS.OPEN_STREAM:
                        {
                            try
                            {
                                if (!bIsVideoDeviceSet)
                                {
                                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                                }

                                else
                                {
                                    m_Result = m_VideoDevice.OpenStream(false, m_OpParams.param1, ref m_videoStream);
                                }

                                bIsVideoDeviceSet = false;
                            }
                            catch (Exception ex)
                            {
                                m_videoStream = null;

                                Log("GetRenderer", TRINITY_LOG_TYPE.EXCEPTION, "Device Adapter OpenStream Method Failed :" + ex.Message);
                            }
                            break;
                        }

                    case OPERATIONS.GET_TIMELINE:
                        {
                            try
                            {
                                if (!bIsVideoDeviceSet)
                                {
                                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                                }
                                else
                                {
                                    // param2 is passed by ref and receives the timeline result.
                                    m_Result = m_VideoDevice.GetTimelineData(m_OpParams.param1, ref m_OpParams.param2);
                                }

                                bIsVideoDeviceSet = false;
                            }
                            catch (Exception ex)
                            {
                                m_Result = TRESULT.TRESULT_INVALID_PARAM;

                                Log("GetTimelineData", TRINITY_LOG_TYPE.EXCEPTION, "Device Adapter GetTimelineData Method Failed :" + ex.Message);
                            }
                            break;
                        }

                    // CLEANUP makes no adapter call and leaves m_Result untouched.
                    case OPERATIONS.CLEANUP:
                        {
                            break;
                        }
                    case OPERATIONS.GENERAL_GET:
                        {
                            try
                            {
                                if (!bIsVideoDeviceSet)
                                {
                                    m_Result = TRESULT.TRESULT_INVALID_PARAM;
                                }
                                else
                                {
                                    // Request and response share param1: the request XML goes in
                                    // and GetInfo writes the response back into it. An adapter
                                    // without ITrinityCustomTDA makes the as-cast null, and the
                                    // call then throws, giving TRESULT_UNSUCCESSFUL.
                                    m_Result = (m_VideoDevice as ITrinityCustomTDA).GetInfo(ref m_OpParams.param1);
                                }

                                bIsVideoDeviceSet = false;
                            }
                            catch (Exception ex)
                            {
                                Log("ProcessOperationsQ", TRINITY_LOG_TYPE.EXCEPTION, "General Get failed :" + ex.Message);
                                m_Result = TRESULT.TRESULT_UNSUCCESSFUL;
                            }
                            break;

                        }
                }
                DateTime curTime = System.DateTime.Now;
                TimeSpan elapsed = curTime.Subtract(preTime);
                // For example, a call lasting 3.5 seconds logs a DEBUG line naming the operation,
                // while 2 seconds or less logs nothing.
                if (elapsed.TotalSeconds > 2)
                {
                    Log("ProcessOperationsQ", TRINITY_LOG_TYPE.DEBUG, "Delay on following call::" + m_OpParams.operation.ToString() + " Total Seconds taken =" + elapsed.TotalSeconds);
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the per-case handlers only clear the flag; m_Result keeps its
                // current value.
                bIsVideoDeviceSet = false;
            }
            // Set runs after the outer catch, so a waiting dispatcher is released whatever the
            // operation did, unless the thread was aborted first.
            m_GeneralOperationEvent.Set();
        }

        /// <summary>
        /// Same steps as ReleaseRenderer: RefID lookup, unwrapping of an RMTrinityRenderer, and
        /// release on the inner device. On success one client reference is removed and the timer
        /// restarts.
        /// </summary>
        public TRESULT ReleaseCameraRenderer(ref IRMRenderer renderer)
        {
            TRESULT tResult = TRESULT.TRESULT_SUCCESSFUL;
            string strFunName = "ReleaseCameraRenderer";
            
            lock (lockThis)
            {
                
                Log(strFunName, TRINITY_LOG_TYPE.INFO, "Entry ReleaseCameraRenderer");
                try
                {
                    if (((IRMRenderer2)renderer).RefID == null)
                    {
                        Log(strFunName, TRINITY_LOG_TYPE.ERROR, "renderer.RefID is null");
                        return TRESULT.TRESULT_INVALID_PARAM;
                    }
                   
                    // A RefID with no entry ends in the catch with TRESULT_UNSUCCESSFUL.
                    StreamDeviceInfo strmDevInfo = m_VideoDeviceMap[((IRMRenderer2)renderer).RefID];
                    RMStreamDevice streamDevice = strmDevInfo.StreamDevice;
                    Log(strFunName, TRINITY_LOG_TYPE.INFO, "Exit ReleaseCameraRenderer");                   

                    if(renderer is RMTrinityRenderer){
                        IRMRenderer rmRenderer = ((RMTrinityRenderer)renderer).RMRenderer;
                        tResult = streamDevice.ReleaseRenderer(ref rmRenderer);
                        rmRenderer = null;
                    }
                    else{
                        tResult = streamDevice.ReleaseRenderer(ref renderer);
                    }


                    if (tResult == TRESULT.TRESULT_SUCCESSFUL)
                    {
                        streamDevice.RemoveClientReference();
                        strmDevInfo.RestartTimer();
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TRESULT_UNSUCCESSFUL;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), strFunName, (int)tResult, ex.Message, 1);
                    Log(strFunName, TRINITY_LOG_TYPE.EXCEPTION, ex.Message);

                    
                    return tResult;
                }
            }
        }
        #endregion

        /// <summary>
        /// One value per case in ProcessGeneralOperation; CLEANUP has no work behind it.
        /// </summary>
        public enum OPERATIONS
        {
            INIT_DEVICE,
            OPEN_STREAM,
            GET_TIMELINE,
            ADD_CAMERA_SYNCPLAYBACK,
            CLEANUP,
            GENERAL_GET
        }

        /// <summary>
        /// Every dispatcher sets MAX_PRIOR; ProcessGeneralOperation switches only on the operation.
        /// </summary>
        public enum OPERATIONS_TYPE
        {
            MAX_PRIOR,
            NONE
        }

        /// <summary>
        /// Mutable struct held in m_OpParams. Dispatchers assign its members in place, and the
        /// worker passes param1 and param2 by ref, so adapter output is written straight into the
        /// field. Depending on the operation, param1 carries the prog ID, a request or response
        /// XML, or timeline criteria, and param2 carries the connection XML or the timeline result.
        /// </summary>
        public struct OPERATION_DATA
        {
            public string param1;
            public string param2;
            public OPERATIONS operation;
            public OPERATIONS_TYPE type;
            public int SyncOperationID;
        }
    }
    #endregion
}
