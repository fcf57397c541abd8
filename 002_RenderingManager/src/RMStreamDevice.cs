/*
 * Wraps one video device adapter, created by reflection from an adapter assembly or a simulator
 * assembly, and serves it through three stream-device interfaces. Adapter calls that may hang
 * (initialize, open stream, timeline, add camera to sync playback) run on a fresh worker thread
 * fed through the shared fields m_OpParams, m_Result and m_videoStream, while the caller waits up
 * to a minute on m_GeneralOperationEvent and then aborts the thread. Renderers and clip writers
 * built on opened streams sit in hashtables keyed by ID, so release calls and Cleanup can dispose
 * them before the adapter. InitDevice must succeed first, since the other adapter-facing methods
 * fail while m_VideoDevice is null.
 */
using System;
using System.Reflection;
using Trinity.Common.Types;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Device;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;
namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// One instance per opened device. The explicit IRMStreamDevice2 and IRMStreamDevice3 members
    /// at the end drop their extra renderer-params argument and forward to the public methods, so
    /// all three interface versions share one implementation and one set of state.
    /// </summary>
    class RMStreamDevice : IRMStreamDevice3, IRMStreamDevice2, IRMStreamDevice
    {
        #region CLASS_DATA_MEMBERS
        /// <summary>
        /// Function enumeration used by worker thread
        /// </summary>
        public enum OPERATIONS
        {
            /// <summary>
            /// Selects which adapter call ProcessGeneralOperation makes on the worker thread.
            /// CLEANUP and any other value fall through the switch without calling the adapter, but
            /// the worker still signals completion.
            /// </summary>
            INIT_DEVICE,
            OPEN_STREAM,
            GET_TIMELINE,
            ADD_CAMERA_SYNCPLAYBACK,
            CLEANUP,
        };

        /// <summary>
        /// Operation Type enumeration used by worker thread
        /// </summary>
        public enum OPERATIONS_TYPE
        {
            MAX_PRIOR,
            NONE,
        };

        /// <summary>
        /// Structure used by worker thread
        /// </summary>
        public struct OPERATION_DATA
        {
            /// <summary>
            /// First input for the worker: the progID for INIT_DEVICE, the criteria string for
            /// GET_TIMELINE, and the serialized open-stream XML for OPEN_STREAM and
            /// ADD_CAMERA_SYNCPLAYBACK.
            /// </summary>
            public string param1;
            /// <summary>
            /// Second input and, for GET_TIMELINE, also the output: the worker passes this field by
            /// ref to the adapter's GetTimelineData, and GetTimelineData on this class reads it
            /// back after the wait.
            /// </summary>
            public string param2;
            public OPERATIONS operation;
            public OPERATIONS_TYPE type;
            /// <summary>
            /// Read by the worker only for ADD_CAMERA_SYNCPLAYBACK, where it carries the sync
            /// operation ID given to AddCameraToSyncplayback.
            /// </summary>
            public int SyncOperationID;
        };

        /// <summary>
        /// Parsed from the XML passed to InitDevice; its address member becomes m_DeviceAddress
        /// once the adapter initializes.
        /// </summary>
        private streamDeviceConnectionParameters m_OpenDeviceParams;
        /// <summary>
        /// Read from the adapter after a successful InitDevice. False builds DeviceRenderer objects
        /// into m_DeviceRendererList, true builds DeviceCustomRenderer objects into
        /// m_DeviceCustomRendererList; ReleaseRenderer uses the same flag to pick the cast and the
        /// list, and GetCameraRenderer uses it to force the custom rendering option.
        /// </summary>
        private bool m_bCustomRenderingPreference;
        private string m_DeviceType;
        private string m_DeviceAddress;
        private uint m_DeviceID;
        private IVideoDevice m_VideoDevice;
        /// <summary>
        /// Keyed by renderer ID. Holds only DeviceCustomRenderer objects, created when the adapter
        /// prefers custom rendering.
        /// </summary>
        private System.Collections.Hashtable m_DeviceCustomRendererList;
        /// <summary>
        /// Keyed by renderer ID. Holds DeviceRenderer objects and also the CameraRenderer objects
        /// made by GetCameraRenderer, which is why Cleanup tests each entry's type.
        /// </summary>
        private System.Collections.Hashtable m_DeviceRendererList;
        /// <summary>
        /// Static, so one counter is shared by every RMStreamDevice in the process and renderer IDs
        /// stay distinct across devices. It is incremented before use, so the first renderer gets
        /// ID 1.
        /// </summary>
        private static uint m_nDeviceRendererIDCounter = 0;
        /// <summary>
        /// Keyed by m_ClipWriterID; holds ClipWriter objects built on a download stream opened by
        /// this class.
        /// </summary>
        private System.Collections.Hashtable m_ClipWriterList;
        private System.Collections.Hashtable m_CustomClipWriterList;
        /// <summary>
        /// Static counter shared by all devices and used as the key in both clip writer tables.
        /// GetClipWriter advances it once the export parameters parse, before the writer is built,
        /// so a failed attempt still uses up a number.
        /// </summary>
        private static uint m_ClipWriterID = 0;
        /// <summary>
        /// Set from the adapter in InitDevice. When true, GetClipWriter first checks the requested
        /// format against the capabilities' custom export extensions.
        /// </summary>
        bool m_bCustomClipWriterPreference;
        /// <summary>
        /// Starts true and is then overwritten by the adapter's answer in InitDevice. When true,
        /// GetCapabilities fills the Trinity export extensions from the application settings.
        /// </summary>
        bool m_bTrinityClipWriterPreference = true;
        /// <summary>
        /// Parsed from the adapter's capabilities XML on the first GetCapabilities call and kept
        /// for later calls; GetCapabilities rewrites its export-extension lists and GetClipWriter
        /// reads them to choose a writer.
        /// </summary>
        private streamDeviceCapabilities m_streamDeviceCapabilities;
        /// <summary>
        /// Filled through ExceptionFormatter in the catch blocks, with the failing method name,
        /// result code, message and arguments; GetLastErrorInfo hands it out as an object or as
        /// XML.
        /// </summary>
        private TrinityErrorInfo m_xmlObjLastErrorInfo = new TrinityErrorInfo();
        private ITrinityLogger m_Logger;
        /// <summary>
        /// Number of clients sharing this device, changed only under lockThis. Cleanup(false) does
        /// nothing and returns false while it is above zero.
        /// </summary>
        private UInt32 m_ClientReferences; //Per Device Reference Count;
        /// <summary>
        /// Guards the tables, the reference count and the worker handoff fields; most public
        /// methods hold it for their whole body, so only one worker operation runs per device at a
        /// time.
        /// </summary>
        private System.Object lockThis = new System.Object();
        /// <summary>
        /// Multicast delegate behind OnRMStreamDeviceEvent; changed only through the
        /// compare-and-swap loops in the event accessors.
        /// </summary>
        private RenderingManagerEvent m_DeviceEvent;
        /// <summary>
        /// Created for each worker operation and set back to null afterwards, because a
        /// System.Threading.Thread that has been started cannot be started again.
        /// </summary>
        private System.Threading.Thread m_SyncProcessThread;
        /// <summary>
        /// Output slot for OPEN_STREAM and ADD_CAMERA_SYNCPLAYBACK. Callers clear it before
        /// starting the worker and again after handing the stream to a renderer, so a stream left
        /// from one call is never taken for the next call's result.
        /// </summary>
        private IVideoStream m_videoStream;
        /// <summary>
        /// Worker timeout in milliseconds: 60 * 1000 = 60000, that is one minute.
        /// </summary>
        private int ONE_MIN = (60 * 1000);
        /// <summary>
        /// Stored as a field so the worker thread reads the same struct the caller filled, and so
        /// GET_TIMELINE can pass param2 by ref straight into the adapter.
        /// </summary>
        private OPERATION_DATA m_OpParams;
        /// <summary>
        /// Manual-reset event: callers Reset it before starting the worker, the worker Sets it when
        /// done, and WaitOne returns false if 60000 ms pass first.
        /// </summary>
        private System.Threading.ManualResetEvent m_GeneralOperationEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Result written by the worker. Each caller seeds it before the handoff, and the seed is
        /// what remains on timeout: SUCCESS for init and stream opening, DOWNLOAD_NOT_READY for
        /// timeline data.
        /// </summary>
        private TRESULT m_Result = TRESULT.TRINITY_RESULT_SUCCESS;
        #endregion
        #region CLASS_PROPERTIES
        public string DeviceType
        {
            get { return m_DeviceType; }
        }

        public string Address
        {
            get { return m_DeviceAddress; }
        }

        public UInt32 DeviceID
        {
            get { return m_DeviceID; }
        }

        /// <summary>
        /// Read by Cleanup to decide whether a non-forced cleanup may go ahead.
        /// </summary>
        public UInt32 ClientReferences
        {
            get { return m_ClientReferences; }
        }

        /// <summary>
        /// Subscribers receive the message strings the adapter raises; OnDeviceEvent relays them
        /// once InitDevice has hooked the adapter's DeviceEventHandler.
        /// </summary>
        public event RenderingManagerEvent OnRMStreamDeviceEvent
        {
            add
            {
                // Lock-free add: combine the new handler onto a snapshot and publish only if the
                // field still holds that snapshot. If another thread changed it in between,
                // CompareExchange returns the newer value, the loop retries with it, and neither
                // subscription is lost.
                RenderingManagerEvent DeviceEventTemp = m_DeviceEvent;
                RenderingManagerEvent DeviceEventOld;
                do
                {
                    DeviceEventOld = DeviceEventTemp;
                    RenderingManagerEvent DeviceEventNew = (RenderingManagerEvent)Delegate.Combine(DeviceEventOld, value);
                    DeviceEventTemp = System.Threading.Interlocked.CompareExchange(ref m_DeviceEvent, DeviceEventNew, DeviceEventOld);
                }
                while (!object.ReferenceEquals(DeviceEventTemp, DeviceEventOld));
            }
            remove
            {
                // Same compare-and-swap loop for removal; Delegate.Remove returns null once the
                // last handler is gone, which leaves the field empty so OnDeviceEvent skips
                // invocation.
                RenderingManagerEvent DeviceEventTemp = m_DeviceEvent;
                RenderingManagerEvent DeviceEventOld;
                do
                {
                    DeviceEventOld = DeviceEventTemp;
                    RenderingManagerEvent DeviceEventNew = (RenderingManagerEvent)Delegate.Remove(DeviceEventOld, value);
                    DeviceEventTemp = System.Threading.Interlocked.CompareExchange(ref m_DeviceEvent, DeviceEventNew, DeviceEventOld);
                }
                while (!object.ReferenceEquals(DeviceEventTemp, DeviceEventOld));
            }
        }

        #endregion
        #region CLASS_CONSTRUCTION_DESTRUCTION
        /// <summary>
        /// Builds empty tables and a logger; no adapter is loaded until InitDevice, so until then
        /// the adapter-facing methods return failure.
        /// </summary>
        public RMStreamDevice(uint DeviceID)
        {
            m_DeviceID = DeviceID;
            // Initialize variables
            m_DeviceCustomRendererList = new System.Collections.Hashtable();
            m_DeviceRendererList = new System.Collections.Hashtable();
            m_ClipWriterList = new System.Collections.Hashtable();
            m_CustomClipWriterList = new System.Collections.Hashtable();
            m_Logger = new TrinityLogger();
            // The logger is named with this object's ToString() so its entries can be traced to
            // this device object.
            m_Logger.Initialize(this.ToString());
        }
        /// <summary>
        /// The finalizer forces cleanup with bIgnoreReferences set, so renderers, clip writers, the
        /// adapter and the logger are released even if client references remain.
        /// </summary>
        ~RMStreamDevice()
        {
            Cleanup(true);
        }
        #endregion
        #region CLASS_PUBLIC_METHODS
        /// <summary>
        /// Parses the connection XML, loads the adapter unless one is already held, and initializes
        /// it: directly in simulation mode, otherwise on the worker thread with a one-minute limit.
        /// On success it hooks the adapter's events, stores the device ID and address, and reads
        /// the rendering and clip writer preferences. On failure the adapter is cleaned up and
        /// dropped so a later call starts over; exceptions are logged and rethrown instead of being
        /// turned into a TRESULT.
        /// </summary>
        public TRESULT InitDevice(string DeviceType,
                                  string openDeviceParams,
                                  string adapterAssemblyInfo,
                                  string progID,
                                  string className,
                                  TRINITY_LOG_TYPE DeviceLogType)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            try
            {
                m_OpenDeviceParams = (streamDeviceConnectionParameters)TrinityXmlSerializeHelper.DeserializeXmlString(openDeviceParams, typeof(streamDeviceConnectionParameters));
                m_DeviceType = DeviceType;
                // An adapter left from an earlier successful load is reused rather than created
                // again.
                if (m_VideoDevice == null)
                    result = GetDeviceObject(adapterAssemblyInfo, className, ref m_VideoDevice);
                // Sanity check
                if (m_VideoDevice == null)
                    return TRESULT.TRINITY_RESULT_NOT_LOADED;
                // Simulation mode initializes synchronously with the simulator progID instead of
                // the caller's, passing the same connection XML. The outcome goes into result,
                // which the method returns; m_Result is not written in this branch.
                if (RenderingManager.simulationModeSettings.bUseSimulatorDevice == true)
                    result = m_VideoDevice.Initialize(RenderingManager.simulationModeSettings.strSimulatorProgID, openDeviceParams);
                else
                {
                    // The handoff fields must be filled before Start, because the worker reads
                    // them as soon as it runs.
                    m_OpParams.param1 = progID;
                    m_OpParams.param2 = openDeviceParams;
                    m_OpParams.operation = OPERATIONS.INIT_DEVICE;
                    m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;
                    m_Result = TRESULT.TRINITY_RESULT_SUCCESS;
                    // The field is null after every earlier operation, so each call gets a new
                    // Thread.
                    if (m_SyncProcessThread == null)
                    {
                        m_SyncProcessThread = new System.Threading.Thread(ProcessGeneralOperation);
                    }
                    // Reset comes before Start so that a Set left over from the previous operation
                    // cannot release this wait at once.
                    m_GeneralOperationEvent.Reset();
                    m_SyncProcessThread.Start();
                    // Blocks up to 60000 ms; true means the worker reached its Set and m_Result
                    // holds the adapter's answer.
                    bool bResult = m_GeneralOperationEvent.WaitOne(ONE_MIN, false);
                    // On timeout m_Result would still hold the SUCCESS seed, so it is forced to
                    // FAILED here to send the method down the failure path below.
                    if (bResult == false)
                    {
                        m_Result = TRESULT.TRINITY_RESULT_FAILED;
                        Log("InitDevice", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                    }
                    // The worker is aborted whether it finished or timed out, and the field is
                    // cleared in both the try and the catch so the next operation creates a fresh
                    // thread.
                    if (m_SyncProcessThread != null)
                    {
                        try
                        {
                            m_SyncProcessThread.Abort();
                            m_SyncProcessThread = null;
                        }
                        catch (Exception Excep)
                        {
                            //Already running thread may exit abruptly.
                            m_SyncProcessThread = null;
                            m_videoStream = null;
                        }

                    }
                }
                // Reached with FAILED after a timeout, INITIALIZE_FAILED after an adapter
                // exception, or whatever non-success the adapter returned; the adapter is released
                // so the next InitDevice reloads it.
                if (m_Result != TRESULT.TRINITY_RESULT_SUCCESS)
                {
                    m_VideoDevice.Cleanup();
                    m_VideoDevice = null;
                    Log("InitDevice", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter Initialize Failed");
                    return m_Result;
                }
                // The casts require the adapter to implement ILocalVideoDeviceBase; if it does
                // not, the cast throws and the catch below cleans up the adapter and rethrows.
                if (m_VideoDevice != null)
                {
                    ((ILocalVideoDeviceBase)m_VideoDevice).ChangeLogType(DeviceLogType);
                    ((ILocalVideoDeviceBase)m_VideoDevice).SetDeviceID(m_DeviceID);
                    ((ILocalVideoDeviceBase)m_VideoDevice).DeviceEventHandler += new DeviceEvent(OnDeviceEvent);
                    // The address is taken from the parsed connection parameters only after
                    // initialization succeeds.
                    m_DeviceAddress = m_OpenDeviceParams.address;
                    // Query the Rendering Preference
                    m_VideoDevice.GetRenderingPreference(ref m_bCustomRenderingPreference);
                    m_VideoDevice.GetClipWriterPreference(ref m_bCustomClipWriterPreference, ref m_bTrinityClipWriterPreference);
                }
                return result;
            }
            catch (Exception ex)
            {
                // The adapter is released before the exception is rethrown, so a failed InitDevice
                // never leaves a half-initialized adapter behind.
                if (m_VideoDevice != null)
                {
                    m_VideoDevice.Cleanup();
                    m_VideoDevice = null;
                    Log("InitDevice", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Same sequence as the other InitDevice, except that a non-null videoDev replaces any
        /// adapter already held and the reflection load runs only when videoDev is null.
        /// </summary>
        public TRESULT InitDevice(string DeviceType,
                            string openDeviceParams,
                            string adapterAssemblyInfo,
                            string progID,
                            string className,
                            TRINITY_LOG_TYPE DeviceLogType,
                            Trinity.Runtime.Rendering.IVideoDevice videoDev)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            try
            {
                m_OpenDeviceParams = (streamDeviceConnectionParameters)TrinityXmlSerializeHelper.DeserializeXmlString(openDeviceParams, typeof(streamDeviceConnectionParameters));
                m_DeviceType = DeviceType;
                // A caller-supplied adapter skips the assembly load entirely; the simulation-mode
                // check below still decides how it is initialized.
                if (videoDev == null)
                    result = GetDeviceObject(adapterAssemblyInfo, className, ref m_VideoDevice);
                else
                    m_VideoDevice = videoDev;
                // Sanity check
                if (m_VideoDevice == null)
                    return TRESULT.TRINITY_RESULT_NOT_LOADED;
                if (RenderingManager.simulationModeSettings.bUseSimulatorDevice == true)
                    result = m_VideoDevice.Initialize(RenderingManager.simulationModeSettings.strSimulatorProgID, openDeviceParams);
                else
                {
                    m_OpParams.param1 = progID;
                    m_OpParams.param2 = openDeviceParams;
                    m_OpParams.operation = OPERATIONS.INIT_DEVICE;
                    m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;
                    m_Result = TRESULT.TRINITY_RESULT_SUCCESS;
                    if (m_SyncProcessThread == null)
                    {
                        m_SyncProcessThread = new System.Threading.Thread(ProcessGeneralOperation);
                    }
                    m_GeneralOperationEvent.Reset();
                    m_SyncProcessThread.Start();
                    bool bResult = m_GeneralOperationEvent.WaitOne(ONE_MIN, false);
                    if (bResult == false)
                    {
                        m_Result = TRESULT.TRINITY_RESULT_FAILED;
                        Log("InitDevice", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                    }
                    if (m_SyncProcessThread != null)
                    {
                        try
                        {
                            m_SyncProcessThread.Abort();
                            m_SyncProcessThread = null;
                        }
                        catch (Exception Excep)
                        {
                            //Already running thread may exit abruptly.
                            m_SyncProcessThread = null;
                            m_videoStream = null;
                        }

                    }
                }
                // Past this point m_VideoDevice cannot be null, because a null adapter returned
                // NOT_LOADED earlier, so the event and preference setup below needs no null check.
                if (m_Result != TRESULT.TRINITY_RESULT_SUCCESS)
                {
                    m_VideoDevice.Cleanup();
                    m_VideoDevice = null;
                    Log("InitDevice", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter Initialize Failed");
                    return m_Result;
                }
                ((ILocalVideoDeviceBase)m_VideoDevice).ChangeLogType(DeviceLogType);
                ((ILocalVideoDeviceBase)m_VideoDevice).SetDeviceID(m_DeviceID);
                ((ILocalVideoDeviceBase)m_VideoDevice).DeviceEventHandler += new DeviceEvent(OnDeviceEvent);
                m_DeviceAddress = m_OpenDeviceParams.address;
                // Query the Rendering Preference
                m_VideoDevice.GetRenderingPreference(ref m_bCustomRenderingPreference);
                m_VideoDevice.GetClipWriterPreference(ref m_bCustomClipWriterPreference, ref m_bTrinityClipWriterPreference);
                return result;
            }
            catch (Exception ex)
            {
                if (m_VideoDevice != null)
                {
                    m_VideoDevice.Cleanup();
                    m_VideoDevice = null;
                    Log("InitDevice", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Creates the adapter by reflection and writes it straight into the ref argument, which
        /// InitDevice passes as m_VideoDevice. In simulation mode the simulator assembly path and
        /// class name from the settings are used instead of the arguments. A class name the
        /// assembly lacks gives a null Type, Activator.CreateInstance then throws, and the catch
        /// rethrows; a type not implementing IVideoDevice fails at the cast the same way.
        /// </summary>
        public TRESULT GetDeviceObject(string adapterAssemblyInfo,
                                  string className,
                                  ref IVideoDevice device)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            Assembly asm = null;
            try
            {

                if (RenderingManager.simulationModeSettings.bUseSimulatorDevice == true)
                {
                    asm = System.Reflection.Assembly.LoadFrom(RenderingManager.simulationModeSettings.strSimulatorAssemblyInfo);
                    if (asm == null)
                    {
                        Log("GetDeviceObject", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Failed to Load Device Adapter Assembly");
                        result = TRESULT.TRINITY_RESULT_NOT_LOADED;
                    }
                    // Create an instance of the type name
                    Type deviceAdapterType = asm.GetType(RenderingManager.simulationModeSettings.strSimulatorClassName, false);
                    device = (IVideoDevice)Activator.CreateInstance(deviceAdapterType);
                    if (device == null)
                        result = TRESULT.TRINITY_RESULT_NOT_LOADED;
                }
                else
                {
                    asm = System.Reflection.Assembly.LoadFrom(adapterAssemblyInfo);
                    if (asm == null)
                    {
                        Log("GetDeviceObject", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Failed to Load Device Adapter Assembly");
                        result = TRESULT.TRINITY_RESULT_NOT_LOADED;
                    }
                    // Create an instance of the type name
                    Type deviceAdapterType = asm.GetType(className, false);
                    device = (IVideoDevice)Activator.CreateInstance(deviceAdapterType);
                    if (device == null)
                        result = TRESULT.TRINITY_RESULT_NOT_LOADED;
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// With bIgnoreReferences false and clients still registered it changes nothing and returns
        /// false. Otherwise it zeroes the reference count, cleans up every renderer, custom
        /// renderer, clip writer and custom clip writer, then the adapter, then the logger, and
        /// returns true. Renderers and ClipWriters get m_VideoDevice in their Cleanup calls, so
        /// they must be torn down while the adapter still exists, which is why it is released last.
        /// </summary>
        public bool Cleanup(bool bIgnoreReferences)
        {
            bool result = true;
            try
            {
                lock (lockThis)
                {
                    // If not ignoring references then check if there are still other references to this open
                    if ((bIgnoreReferences == false) && (ClientReferences > 0))
                        return false;
                    // Zeroed so that a forced cleanup leaves no stale count behind.
                    m_ClientReferences = 0;
                }
                lock (lockThis)
                {
                    // First cleanup all the renderings
                    if (m_DeviceRendererList != null)
                    {
                        System.Collections.IDictionaryEnumerator enumerator = null;
                        enumerator = m_DeviceRendererList.GetEnumerator();
                        if (enumerator != null)
                        {
                            // The enumerator is advanced exactly once per stored entry, so an
                            // empty table skips the loop entirely; the table is cleared only after
                            // all entries are cleaned up.
                            int nCount = m_DeviceRendererList.Count;
                            Type DevRendererClassName = typeof(DeviceRenderer);
                            while (nCount > 0)
                            {
                                enumerator.MoveNext();
                                // Exact type match: DeviceRenderer entries take one Cleanup path,
                                // and every other entry is handled as a CameraRenderer, the only
                                // other type GetCameraRenderer adds to this table.
                                if (enumerator.Value.GetType() == DevRendererClassName)
                                {
                                    DeviceRenderer renderer = (DeviceRenderer)enumerator.Value;
                                    renderer.Cleanup(m_VideoDevice);
                                    renderer = null;
                                }
                                else
                                {
                                    CameraRenderer renderer = enumerator.Value as CameraRenderer;
                                    renderer.Cleanup(m_VideoDevice);
                                    renderer = null;
                                }

                                nCount--;
                            }
                        }
                        // The table is cleared and then dropped; after this the device is unusable
                        // and InitDevice on a new instance is the way back.
                        m_DeviceRendererList.Clear();
                        m_DeviceRendererList = null;
                    }
                    // Cleanup the custom renderings
                    if (m_DeviceCustomRendererList != null)
                    {
                        System.Collections.IDictionaryEnumerator enumerator = null;
                        enumerator = m_DeviceCustomRendererList.GetEnumerator();
                        if (enumerator != null)
                        {
                            int nCount = m_DeviceCustomRendererList.Count;
                            while (nCount > 0)
                            {
                                enumerator.MoveNext();
                                // Custom renderers clean up without the adapter reference, unlike
                                // DeviceRenderer and CameraRenderer.
                                DeviceCustomRenderer renderer = (DeviceCustomRenderer)enumerator.Value;
                                renderer.Cleanup();
                                renderer = null;
                                nCount--;
                            }
                        }
                        m_DeviceCustomRendererList.Clear();
                        m_DeviceCustomRendererList = null;
                    }
                    // Cleanup the clip writers
                    if (m_ClipWriterList != null)
                    {
                        System.Collections.IDictionaryEnumerator enumerator = null;
                        enumerator = m_ClipWriterList.GetEnumerator();
                        if (enumerator != null)
                        {
                            int nCount = m_ClipWriterList.Count;
                            while (nCount > 0)
                            {
                                enumerator.MoveNext();
                                // ClipWriters receive the adapter so they can release the download
                                // streams opened on it.
                                ClipWriter cliwriter = (ClipWriter)enumerator.Value;
                                cliwriter.Cleanup(m_VideoDevice);
                                cliwriter = null;
                                nCount--;
                            }
                        }
                        m_ClipWriterList.Clear();
                        m_ClipWriterList = null;
                    }

                    // Cleanup the Custom clip writers
                    {
                        if (m_CustomClipWriterList != null)
                        {
                            System.Collections.IDictionaryEnumerator enumerator = null;
                            enumerator = m_CustomClipWriterList.GetEnumerator();
                            if (enumerator != null)
                            {
                                int nCount = m_CustomClipWriterList.Count;
                                while (nCount > 0)
                                {
                                    enumerator.MoveNext();
                                    // Custom clip writers clean up on their own, like custom
                                    // renderers.
                                    CustomClipWriter cliwriter = (CustomClipWriter)enumerator.Value;
                                    cliwriter.Cleanup();
                                    cliwriter = null;
                                    nCount--;
                                }
                            }
                            m_CustomClipWriterList.Clear();
                            m_CustomClipWriterList = null;
                        }
                    }
                    // Cleanup the device
                    if (m_VideoDevice != null)
                    {
                        // The adapter goes only after everything built on its streams has been
                        // released.
                        m_VideoDevice.Cleanup();
                        m_VideoDevice = null;
                    }
                    if (m_Logger != null)
                    {
                        // With the logger cleared, later Log calls become no-ops because Log
                        // checks for null.
                        m_Logger.Cleanup();
                        m_Logger = null;
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Logs outside the lock; only the increment needs lockThis, which also guards the read in
        /// Cleanup.
        /// </summary>
        public void AddClientReference()
        {
            Log("AddClientReference", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "Stream Device Client Reference Added");
            lock (lockThis)
            {
                m_ClientReferences++;
            }
        }

        /// <summary>
        /// Must follow a matching AddClientReference: the count is unsigned, so a decrement at zero
        /// wraps to 4294967295 under C#'s default unchecked arithmetic instead of going negative.
        /// </summary>
        public void RemoveClientReference()
        {
            Log("RemoveClientReference", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "Stream Device Client Reference Removed ");
            lock (lockThis)
            {
                m_ClientReferences--;
            }
        }

        /// <summary>
        /// Hooked to the adapter's DeviceEventHandler in InitDevice; relays each message to this
        /// object's subscribers and drops it when there are none.
        /// </summary>
        public void OnDeviceEvent(string DevicEventMsg)
        {
            if (m_DeviceEvent != null)
                m_DeviceEvent(DevicEventMsg);
        }

        /// <summary>
        /// Every log line in this class goes through here, so logging silently stops after Cleanup
        /// clears the logger.
        /// </summary>
        internal void Log(string strFunName, TRINITY_LOG_TYPE sLogType, string strLogMsg)
        {
            if (m_Logger != null)
                m_Logger.Log(strFunName, sLogType, strLogMsg);
        }

        /// <summary>
        /// Serializes the last recorded error to XML into LastErrorInfo. Returns the serializer's
        /// answer, false when no error object exists, and false after logging if serialization
        /// throws.
        /// </summary>
        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            bool bRet = true;
            try
            {
                if (m_xmlObjLastErrorInfo != null)
                {
                    bRet = TrinityXmlSerializeHelper.SerializeToXmlString(m_xmlObjLastErrorInfo, ref LastErrorInfo);
                }
                else
                {
                    bRet = false;
                }
                return bRet;
            }
            catch (Exception ex)
            {
                Log("GetLastErrorInfo", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the stored error object itself, not a copy, or null when none is set.
        /// </summary>
        public TrinityErrorInfo GetLastErrorInfo()
        {
            if (m_xmlObjLastErrorInfo != null)
                return m_xmlObjLastErrorInfo;
            return null;
        }


        #endregion

        #region IRMStreamDevice interface implementation
        public UInt32 GetID()
        {
            return this.m_DeviceID;
        }

        /// <summary>
        /// Straight pass-through to the adapter under lockThis. A non-success result is logged and
        /// returned as is; an exception is recorded together with the selector and the current
        /// result string, and becomes UNEXPECTED_ERROR.
        /// </summary>
        public TRESULT GetConfiguration(string selector,
                           ref string configurationResult)
        {
            lock (lockThis)
            {
                TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("GetConfiguration", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    result = m_VideoDevice.GetConfiguration(selector, ref configurationResult);
                    if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                    {
                        Log("GetConfiguration", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter GetConfiguration Method Failed");
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "GetConfiguration", (int)result, ex.Message, 1, selector, 2, configurationResult);
                    Log("GetConfiguration", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// Fetches the adapter's capabilities XML, parses it once into m_streamDeviceCapabilities,
        /// and rewrites the export lists by preference before reserializing into strCapabilities.
        /// Example: with Trinity preference true, custom preference false and a ClipExportFormats
        /// setting of "abc:def", trinityClipExportExtensions becomes ["abc", "def"] and
        /// customClipExportExtensions becomes null. With Trinity false and custom true the outer
        /// test fails and the adapter's XML is returned untouched.
        /// </summary>
        public TRESULT GetCapabilities(ref string strCapabilities)
        {
            lock (lockThis)
            {
                TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
                Log("GetCapabilities", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "Entry GetCapabilities");
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("GetCapabilities", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    result = m_VideoDevice.GetCapabilities(ref strCapabilities);
                    if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                    {
                        Log("GetCapabilities", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter GetCapabilities Method Failed");
                    }
                    // Parsed only on the first call, and parsed even when the adapter reported
                    // failure; later calls reuse this object, so the capabilities of the first
                    // call are the ones edited and returned.
                    if (m_streamDeviceCapabilities == null)
                        m_streamDeviceCapabilities = (streamDeviceCapabilities)TrinityXmlSerializeHelper.DeserializeXmlString(strCapabilities, typeof(streamDeviceCapabilities));
                    // Rewriting happens when Trinity export is wanted or custom export is not;
                    // only the case of custom-only export leaves the adapter's lists alone.
                    if ((m_bTrinityClipWriterPreference == true) || (m_bCustomClipWriterPreference == false))
                    {
                        if (m_streamDeviceCapabilities != null)
                        {
                            if (m_bTrinityClipWriterPreference == true)
                            {
                                // ConfigurationManager.AppSettings returns null for a missing key,
                                // in which case Split throws and the catch turns it into
                                // UNEXPECTED_ERROR; the colon separates the format names.
                                string strTrinityClipFormatsList = System.Configuration.ConfigurationManager.AppSettings["ClipExportFormats"];
                                string[] trinityClipFormats = strTrinityClipFormatsList.Split(':');
                                m_streamDeviceCapabilities.trinityClipExportExtensions = trinityClipFormats;
                            }
                            if (m_bCustomClipWriterPreference == false)
                            {
                                if (m_streamDeviceCapabilities != null)
                                {
                                    m_streamDeviceCapabilities.customClipExportExtensions = null;
                                }
                            }
                            // From here on the caller gets the reserialized cached object, not the
                            // adapter's raw XML.
                            TrinityXmlSerializeHelper.SerializeToXmlString(m_streamDeviceCapabilities, ref strCapabilities);
                        }
                    }
                    Log("GetCapabilities", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "Leaving GetCapabilities");
                    return result;
                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "GetCapabilities", (int)result, ex.Message, 1, strCapabilities);
                    Log("GetCapabilities", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// Straight pass-through to the adapter under lockThis; clipDataResult is filled by the
        /// adapter and logged on non-success, and exceptions are recorded with both arguments as
        /// UNEXPECTED_ERROR.
        /// </summary>
        public TRESULT EnumerateClips(string enumerateClipCriteria, ref string clipDataResult)
        {
            lock (lockThis)
            {
                TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("EnumerateClips", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    result = m_VideoDevice.EnumerateClips(enumerateClipCriteria, ref clipDataResult);
                    if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                    {
                        Log("EnumerateClips", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter EnumerateClips Method Failed");
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                                       "EnumerateClips",
                                                       (int)result,
                                                       ex.Message,
                                                       1,
                                                       enumerateClipCriteria,
                                                       2,
                                                       clipDataResult);
                    Log("EnumerateClips", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// Runs the adapter's GetTimelineData on the worker thread with the one-minute limit.
        /// m_Result is seeded with DOWNLOAD_NOT_READY, so a timeout returns that code with a null
        /// timelineResult. Any non-success clears timelineResult; NOT_IMPLEMENTED is returned
        /// without an error log, since the adapter may simply lack timeline support.
        /// </summary>
        public TRESULT GetTimelineData(string timelineDataCriteria, ref string timelineResult)
        {
            Log("GetTimelineData", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetTimelineData Entry");
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("GetTimelineData", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    m_OpParams.param1 = timelineDataCriteria;
                    // The caller's incoming string is placed in param2 because the adapter
                    // receives it by ref and writes the answer into the same field.
                    m_OpParams.param2 = timelineResult;
                    m_OpParams.operation = OPERATIONS.GET_TIMELINE;
                    m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;
                    // Unlike the other handoffs the seed here is not SUCCESS, so an unfinished
                    // worker leaves a not-ready code rather than a false success.
                    m_Result = TRESULT.TRINITY_RESULT_DOWNLOAD_NOT_READY;
                    if (m_SyncProcessThread == null)
                    {
                        m_SyncProcessThread = new System.Threading.Thread(ProcessGeneralOperation);
                    }
                    m_GeneralOperationEvent.Reset();
                    m_SyncProcessThread.Start();
                    bool bResult = m_GeneralOperationEvent.WaitOne(ONE_MIN, false);
                    if (bResult == false)
                    {
                        // On timeout the output is discarded so that nothing partial reaches the
                        // caller.
                        m_OpParams.param2 = null;
                        Log("GetTimelineData", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                    }
                    if (m_SyncProcessThread != null)
                    {
                        try
                        {
                            m_SyncProcessThread.Abort();
                            m_SyncProcessThread = null;
                        }
                        catch (Exception Excep)
                        {
                            //Already running thread may exit abruptly.
                            m_SyncProcessThread = null;
                            m_videoStream = null;
                        }

                    }
                    // The answer travels back from the worker through the struct field; it is
                    // copied out before the result check, which may then replace it with null.
                    timelineResult = m_OpParams.param2;
                    if (m_Result != TRESULT.TRINITY_RESULT_SUCCESS)
                    {
                        timelineResult = null;
                        if (m_Result != TRESULT.TRINITY_RESULT_NOT_IMPLEMENTED)
                        {
                            Log("GetTimelineData", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter GetTimelineData Method Failed");
                        }
                    }
                    Log("GetTimelineData", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetTimelineData Exit");
                    return m_Result;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                                       "GetTimelineData",
                                                       (int)TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR,
                                                       ex.Message,
                                                       1,
                                                       timelineDataCriteria,
                                                       2,
                                                       timelineResult);
                    Log("GetTimelineData", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                    return TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                }
            }
        }

        /// <summary>
        /// Straight pass-through to the adapter under lockThis; the adapter fills imageArray. A
        /// non-success result is logged and returned, and an exception is recorded with the
        /// parameters as UNEXPECTED_ERROR.
        /// </summary>
        public TRESULT GetSnapshots(string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            Log("GetSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetSnapshots Entry");
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("GetSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    result = m_VideoDevice.GetSnapshots(snapshotParameters, ref imageArray);
                    if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                    {
                        Log("GetSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter GetSnapshots Method Failed");
                    }
                    Log("GetSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetSnapshots Exit");
                    return result;
                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                                       "GetSnapshots",
                                                       (int)result,
                                                       ex.Message,
                                                       1,
                                                       snapshotParameters);
                    Log("GetSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// Same pattern as GetSnapshots, calling the adapter's periodic snapshot method instead.
        /// </summary>
        public TRESULT GetPeriodicSnapshots(string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            Log("GetPeriodicSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetPeriodicSnapshots Entry");
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("GetPeriodicSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    result = m_VideoDevice.GetPeriodicSnapshots(snapshotParameters, ref imageArray);
                    if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                    {
                        Log("GetPeriodicSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter GetPeriodicSnapshots Method Failed");
                    }
                    Log("GetPeriodicSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetPeriodicSnapshots Exit");
                    return result;
                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                                       "GetPeriodicSnapshots",
                                                       (int)result,
                                                       ex.Message,
                                                       1,
                                                       snapshotParameters);
                    Log("GetPeriodicSnapshots", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// Parses the renderer parameters, copies the rendering option and window handle into the
        /// embedded open-stream parameters, and opens the stream on the worker thread with the
        /// one-minute limit. The opened stream is stamped with the XML it was opened with, then
        /// wrapped in a DeviceRenderer or DeviceCustomRenderer according to the adapter's
        /// preference, registered by ID and returned through renderer.
        /// </summary>
        public TRESULT GetRenderer(string rendererInitializeParameters,
                           ref IRMRenderer renderer)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetRenderer Entry");
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    DeviceRendererInitParameters initParams = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));
                    // A null parse result fails early; a parser exception lands in the catch
                    // instead.
                    if (initParams == null)
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "rendererInitializeParameters xls object serialization failed, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    initParams.openRetrievalStreamParameters.renderingOption = initParams.renderingOption;
                    // The embedded stream parameters carry the display handle as a long, so the
                    // outer handle is narrowed here before serialization.
                    initParams.openRetrievalStreamParameters.displayWindowHandle = (long)initParams.displayWindowHandle;
                    string strXML = null;
                    TrinityXmlSerializeHelper.SerializeToXmlString(initParams.openRetrievalStreamParameters, ref strXML);
                    // Cleared before the handoff so that only a stream produced by this call can
                    // pass the check below.
                    m_videoStream = null;
                    m_OpParams.param1 = strXML;
                    m_OpParams.operation = OPERATIONS.OPEN_STREAM;
                    m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;
                    m_Result = TRESULT.TRINITY_RESULT_SUCCESS;
                    if (m_SyncProcessThread == null)
                    {
                        m_SyncProcessThread = new System.Threading.Thread(ProcessGeneralOperation);
                    }
                    m_GeneralOperationEvent.Reset();
                    m_SyncProcessThread.Start();
                    // On timeout the stream is dropped. m_Result keeps its SUCCESS seed, so the
                    // null stream is what makes the check below fail; an exception inside the
                    // adapter's OpenStream also leaves only a null stream.
                    if ((m_GeneralOperationEvent.WaitOne(ONE_MIN, false)) == false)
                    {
                        m_videoStream = null;
                        Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                    }
                    if (m_SyncProcessThread != null)
                    {
                        try
                        {
                            m_SyncProcessThread.Abort();
                            m_SyncProcessThread = null;
                        }
                        catch (Exception Excep)
                        {
                            //Already running thread may exit abruptly.
                            m_SyncProcessThread = null;
                            m_videoStream = null;
                        }

                    }
                    // Either signal fails the call with NOT_LOADED: a non-success from the
                    // adapter, or no stream after a timeout or an adapter exception.
                    if ((m_Result != TRESULT.TRINITY_RESULT_SUCCESS) || (m_videoStream == null))
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter OpenStream Method Failed,or timed out");
                        return TRESULT.TRINITY_RESULT_NOT_LOADED;
                    }

                    (m_videoStream as ILocalVideoStreamBase).SetOpenStreamParams(strXML);

                    if (m_bCustomRenderingPreference == false)
                    {
                        // The shared static counter is advanced first, so this renderer's ID is
                        // one above the last ID handed out by any device.
                        m_nDeviceRendererIDCounter++;
                        DeviceRenderer DeviceRenderer = new DeviceRenderer(m_nDeviceRendererIDCounter, m_DeviceID);
                        result = DeviceRenderer.Initialize(ref m_videoStream, rendererInitializeParameters, m_DeviceType, m_DeviceAddress);
                        if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Failed to Initialize DeviceRenderer");
                            DeviceRenderer.Cleanup(m_VideoDevice);
                            DeviceRenderer = null;
                            return TRESULT.TRINITY_RESULT_INITIALIZE_FAILED;
                        }
                        // Registered only after a successful Initialize, so ReleaseRenderer and
                        // Cleanup see only working renderers.
                        m_DeviceRendererList.Add(DeviceRenderer.RendererID, DeviceRenderer);
                        renderer = DeviceRenderer;
                    }
                    else
                    {
                        m_nDeviceRendererIDCounter++;
                        UInt32 rendererID = m_nDeviceRendererIDCounter;
                        DeviceCustomRenderer customDeviceRenderer = new DeviceCustomRenderer(rendererID, m_DeviceID);
                        result = customDeviceRenderer.Initialize(ref m_videoStream, rendererInitializeParameters, m_DeviceType, m_DeviceAddress);
                        if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Failed to Initialize DeviceCustomRenderer");
                            customDeviceRenderer.Cleanup();
                            customDeviceRenderer = null;
                            return TRESULT.TRINITY_RESULT_INITIALIZE_FAILED;
                        }
                        m_DeviceCustomRendererList.Add(rendererID, customDeviceRenderer);
                        renderer = customDeviceRenderer;
                    }
                    Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetRenderer Exit");
                    // The stream now belongs to the renderer; clearing the shared slot keeps the
                    // next handoff from seeing it.
                    m_videoStream = null;
                    return result;
                }
                catch (Exception ex)
                {
                    // On an exception the out renderer and the shared stream slot are both cleared
                    // and the error is recorded with the parameters.
                    renderer = null;
                    m_videoStream = null;
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                               "GetRenderer",
                                               (int)result,
                                               ex.Message,
                                               1,
                                               rendererInitializeParameters);
                    Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// The live-stream overload returns NOT_IMPLEMENTED and leaves renderer unchanged.
        /// </summary>
        public TRESULT GetRenderer(string rendererInitializeParameters,
                                       string liveSteamParams,
                                       ref IRMRenderer renderer)
        {
            return TRESULT.TRINITY_RESULT_NOT_IMPLEMENTED;
        }
        /// <summary>
        /// A null renderer is a successful no-op. CameraRenderer objects are handed to
        /// ReleaseCameraRenderer, which takes lockThis again; Monitor locks are reentrant, so this
        /// does not block. Other renderers are cast by the adapter's rendering preference, cleaned
        /// up and removed from the matching table. The caller's reference is not set to null.
        /// </summary>
        public TRESULT ReleaseRenderer(
                                        ref IRMRenderer renderer)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            Log("ReleaseRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "ReleaseRenderer Entry");
            lock (lockThis)
            {
                try
                {
                    if (renderer != null)
                    {
                        if (renderer is CameraRenderer)
                        {
                            Log("ReleaseRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "Calling ReleaseCameraRenderer: ");
                            return ReleaseCameraRenderer(ref renderer);
                        }

                        DeviceRenderer Dev_Renderer = null;
                        DeviceCustomRenderer Cus_Renderer = null;
                        // The preference set in InitDevice is also the one GetRenderer used, so
                        // the cast matches the type that was created; a renderer of the other kind
                        // makes the cast throw and the call return UNEXPECTED_ERROR.
                        if (m_bCustomRenderingPreference == false)
                        {
                            Dev_Renderer = (DeviceRenderer)renderer;
                            Dev_Renderer.Cleanup(m_VideoDevice);
                            m_DeviceRendererList.Remove(Dev_Renderer.RendererID);
                            Dev_Renderer = null;
                        }
                        else
                        {
                            Cus_Renderer = (DeviceCustomRenderer)renderer;
                            Cus_Renderer.Cleanup();
                            m_DeviceCustomRendererList.Remove(Cus_Renderer.RendererID);
                            Cus_Renderer = null;
                        }
                    }
                    Log("ReleaseRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "ReleaseRenderer Exit");
                    return result;
                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                                       "ReleaseRenderer",
                                                       (int)result,
                                                       ex.Message,
                                                       1,
                                                       renderer.ToString());
                    return result;
                }
            }
        }

        /// <summary>
        /// Builds a clip writer for the requested export format. A format found in the
        /// capabilities' custom extension list, compared without regard to case, goes to the
        /// adapter's custom writer; otherwise a download stream is opened on the adapter and
        /// wrapped in a ClipWriter. The new writer is registered under m_ClipWriterID and returned
        /// through clipWriter. Example: custom extensions ["abc"] and a request for "ABC" pick the
        /// custom writer.
        /// </summary>
        public TRESULT GetClipWriter(string strClipExportInitParams, ref IRMClipWriter clipWriter)
        {
            lock (lockThis)
            {
                Log("GetClipWriter", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetClipWriter Entry");
                TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    clipExportInitParams clipParmas = (clipExportInitParams)TrinityXmlSerializeHelper.DeserializeXmlString(strClipExportInitParams, typeof(clipExportInitParams));
                    if (clipParmas == null)
                    {
                        // A null parse fails before the writer ID is advanced.
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    m_ClipWriterID++;
                    // The export lists live in the capabilities, so they are fetched on demand;
                    // GetCapabilities takes lockThis again, which the reentrant lock allows.
                    if (m_streamDeviceCapabilities == null)
                    {
                        string strCapabilities = "";
                        GetCapabilities(ref strCapabilities);
                    }

                    // Check if this clip format writer is custom writer or Trinity Clip writer
                    bool bIsCustomClipWriter = false;
                    // Only this first loop can set the flag to true, and only when the adapter
                    // prefers custom writers and lists custom extensions.
                    if ((m_bCustomClipWriterPreference == true) && (m_streamDeviceCapabilities != null) && (m_streamDeviceCapabilities.customClipExportExtensions != null))
                    {
                        int count;
                        for (count = 0; count < m_streamDeviceCapabilities.customClipExportExtensions.Length; count++)
                        {
                            if (m_streamDeviceCapabilities.customClipExportExtensions[count].ToLower().Equals((clipParmas.clipFormat).ToString().ToLower()))
                            {
                                bIsCustomClipWriter = true;
                                break;
                            }
                        }
                    }
                    // If format request is not Custom, then check in trinity clip formats too
                    if ((bIsCustomClipWriter == false) && (m_bTrinityClipWriterPreference == true) && (m_streamDeviceCapabilities != null) && (m_streamDeviceCapabilities.trinityClipExportExtensions != null))
                    {
                        // This second loop only ever sets the flag back to false, so the choice
                        // rests on the custom-list match: a format found in neither list still
                        // takes the ClipWriter path.
                        for (int count = 0; count < m_streamDeviceCapabilities.trinityClipExportExtensions.Length; count++)
                        {
                            if (m_streamDeviceCapabilities.trinityClipExportExtensions[count].ToLower().Equals((clipParmas.clipFormat).ToString().ToLower()))
                            {
                                bIsCustomClipWriter = false;
                                break;
                            }
                        }
                    }

                    if (bIsCustomClipWriter == false)
                    {
                        // The ClipWriter path opens its own download stream covering the requested
                        // start and end times, without skipping gaps and with
                        // frame-removed-aligned rendering. This OpenStream runs on the calling
                        // thread, without the worker and its time limit.
                        openRetrievalStreamParameters openParams = new openRetrievalStreamParameters();
                        openParams.videoSource = clipParmas.videoSource;
                        openParams.startTime = clipParmas.startTime;
                        openParams.endTime = clipParmas.endTime;
                        openParams.retrievalType = RetrievalType.DOWNLOAD;
                        openParams.skipVideoGaps = false;
                        openParams.renderingOption = RenderingOption.FrameRemovedAligned;
                        string openParamsXML = null;
                        TrinityXmlSerializeHelper.SerializeToXmlString(openParams, ref openParamsXML);
                        IVideoStream videoStream = null;
                        result = m_VideoDevice.OpenStream(false, openParamsXML, ref videoStream);
                        if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                        {
                            Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter OpenStream Method Failed");
                            return result;
                        }
                        (videoStream as ILocalVideoStreamBase).SetOpenStreamParams(openParamsXML);
                        // Both writer kinds take the same m_ClipWriterID, which keeps IDs distinct
                        // across the two tables.
                        ClipWriter cliWriter = new ClipWriter(m_ClipWriterID, m_DeviceID);
                        result = cliWriter.Initialize(ref videoStream, strClipExportInitParams, m_DeviceType, m_DeviceAddress);
                        if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                        {
                            Log("GetClipWriter", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Failed to Initialize ClipWriter");
                            cliWriter.Cleanup(m_VideoDevice);
                            cliWriter = null;
                            return result;
                        }
                        // Registered only after a successful Initialize; a failed writer is
                        // cleaned up with the adapter and never enters the table.
                        clipWriter = cliWriter;
                        m_ClipWriterList.Add(m_ClipWriterID, cliWriter);
                    }
                    else
                    {
                        // The adapter supplies the custom writer. If Initialize fails, its result
                        // is returned with nothing registered and clipWriter left as the caller
                        // passed it.
                        CustomClipWriter cliWriter = new CustomClipWriter(m_ClipWriterID, m_DeviceID);
                        ICustomClipWriter customWriter = null;
                        m_VideoDevice.GetCustomClipWriter(ref customWriter);
                        if (customWriter != null)
                        {
                            result = cliWriter.Initialize(customWriter, strClipExportInitParams, m_DeviceType, m_DeviceAddress);
                            if (result == TRESULT.TRINITY_RESULT_SUCCESS)
                            {
                                clipWriter = cliWriter;
                                m_CustomClipWriterList.Add(m_ClipWriterID, cliWriter);
                            }
                        }
                        else
                        {
                            // A custom format on an adapter without a custom writer is reported as
                            // INVALID_ARGS.
                            Log("GetClipWriter", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "Custom Clip Export Format is requested but device does not support Custom Clip Writer");
                            return TRESULT.TRINITY_RESULT_INVALID_ARGS;
                        }
                    }
                    Log("GetClipWriter", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetClipWriter Exit");
                    return result;
                }
                catch (Exception ex)
                {
                    // On an exception the out writer is cleared and the error is recorded with the
                    // export parameters.
                    clipWriter = null;
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                                       "GetClipWriter",
                                                       (int)result,
                                                       ex.Message,
                                                       1,
                                                       strClipExportInitParams);
                    Log("GetClipWriter", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                    return result;
                }
            }
        }
        /// <summary>
        /// Dispatches on IsCustomClipWriter: each kind is removed from its table by ClipWriterID
        /// and then cleaned up, the ClipWriter with the adapter so it can close its download
        /// stream. A null writer is a successful no-op; an exception is recorded and returned as
        /// UNEXPECTED_ERROR without a log entry.
        /// </summary>
        public TRESULT ReleaseClipWriter(ref IRMClipWriter clipWriter)
        {
            lock (lockThis)
            {
                TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
                try
                {
                    Log("ReleaseClipWriter", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "ReleaseClipWriter Entry");

                    if (clipWriter != null)
                    {
                        if (clipWriter.IsCustomClipWriter() == true)
                        {
                            CustomClipWriter customClipWriter = (CustomClipWriter)clipWriter;
                            m_CustomClipWriterList.Remove(customClipWriter.ClipWriterID);
                            customClipWriter.Cleanup();
                            customClipWriter = null;
                        }
                        else
                        {
                            ClipWriter cliWriter = (ClipWriter)clipWriter;
                            m_ClipWriterList.Remove(cliWriter.ClipWriterID);
                            cliWriter.Cleanup(m_VideoDevice);
                            cliWriter = null;
                        }
                    }
                    Log("ReleaseClipWriter", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "ReleaseClipWriter Exit");
                    return result;
                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "ReleaseClipWriter", (int)result, ex.Message);
                    return result;
                }
            }
        }

        /// <summary>
        /// Body of the worker thread. It reads the operation from m_OpParams, calls the adapter,
        /// and leaves its answers in m_Result, m_videoStream or m_OpParams.param2 for the waiting
        /// caller. Adapter exceptions become INITIALIZE_FAILED for init and sync playback, FAILED
        /// for timeline, and a null stream for OPEN_STREAM. If anything throws outside these
        /// handlers, Set is skipped and the caller waits out the full minute.
        /// </summary>
        private void ProcessGeneralOperation()
        {
            try
            {
                DateTime start = DateTime.Now;
                switch (m_OpParams.operation)
                {
                    case OPERATIONS.ADD_CAMERA_SYNCPLAYBACK:
                        {
                            try
                            {
                                // The adapter writes the new stream into the shared slot by ref;
                                // the caller then checks both the result and the slot.
                                m_Result = m_VideoDevice.AddCameraToSyncplayback(m_OpParams.SyncOperationID,
                                                                                      m_OpParams.param1,
                                                                                      ref m_videoStream);
                            }
                            catch (Exception Excep)
                            {
                                m_Result = TRESULT.TRINITY_RESULT_INITIALIZE_FAILED;
                                Log("ADD_CAMERA_SYNCPLAYBACK", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, "ADD_CAMERA_SYNCPLAYBACK  Method Failed :" + Excep.ToString());
                            }
                        }
                        break;
                    case OPERATIONS.INIT_DEVICE:
                        {
                            try
                            {
                                m_Result = m_VideoDevice.Initialize(m_OpParams.param1, m_OpParams.param2);
                            }
                            catch (Exception Excep)
                            {
                                m_Result = TRESULT.TRINITY_RESULT_INITIALIZE_FAILED;
                                Log("InitDevice", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, "Device Initialize  Method Failed :" + Excep.Message);
                            }
                        }
                        break;
                    case OPERATIONS.OPEN_STREAM:
                        {
                            try
                            {
                                // On an exception only the stream is cleared and m_Result keeps
                                // its SUCCESS seed, so the caller relies on the null stream to
                                // detect the failure.
                                m_Result = m_VideoDevice.OpenStream(false, m_OpParams.param1, ref m_videoStream);
                            }
                            catch (Exception Excep)
                            {
                                m_videoStream = null;
                                Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, "Device Adapter OpenStream Method Failed :" + Excep.Message);
                            }
                        }
                        break;
                    case OPERATIONS.GET_TIMELINE:
                        {
                            try
                            {
                                // Passing the struct field by ref lets the adapter's answer land
                                // where GetTimelineData reads it after the wait.
                                m_Result = m_VideoDevice.GetTimelineData(m_OpParams.param1, ref m_OpParams.param2);
                            }
                            catch (Exception Excep)
                            {
                                m_Result = TRESULT.TRINITY_RESULT_FAILED;
                                Log("GetTimelineData", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, "Device Adapter GetTimelineData Method Failed :" + Excep.Message);
                            }
                        }
                        break;
                    case OPERATIONS.CLEANUP:
                        break;
                    default:
                        break;
                }
                DateTime stop = DateTime.Now;
                TimeSpan duration = stop.Subtract(start);
                // Calls slower than two seconds are logged as warnings: a 3.5 second call logs
                // "Total Seconds taken =3.5", while one of exactly 2 seconds logs nothing.
                if (duration.TotalSeconds > 2)//2 Seconds
                {
                    Log("ProcessOperationsQ", TRINITY_LOG_TYPE.TRINITY_LOG_WARNING, "Delay on following call::" + m_OpParams.operation.ToString() + " Total Seconds taken =" + duration.TotalSeconds.ToString());
                }
                // Signalled last, after every result field is written, so the released caller
                // reads finished values.
                m_GeneralOperationEvent.Set();
            }
            catch (Exception Excep)
            {
            }

        }
        /// <summary>
        /// Reached directly or through ReleaseRenderer. A renderer that is not a CameraRenderer
        /// returns FAILED; otherwise it is cleaned up with the adapter and removed from
        /// m_DeviceRendererList when present. Exceptions are logged and recorded, and every path
        /// except the type check ends at the common exit log with the result.
        /// </summary>
        public TRESULT ReleaseCameraRenderer(ref IRMRenderer renderer)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            Log("ReleaseCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_WARNING, "ReleaseRenderer Entry");
            lock (lockThis)
            {
                try
                {
                    if (renderer != null)
                    {
                        UInt32 rendererID = 0;
                        CameraRenderer camRenderer = null;
                        camRenderer = renderer as CameraRenderer;
                        if (camRenderer == null)
                        {
                            Log("ReleaseCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "cameraRenderer object is null. So failed to release renderer");
                            return TRESULT.TRINITY_RESULT_FAILED;
                        }
                        rendererID = camRenderer.RendererID;

                        camRenderer.Cleanup(m_VideoDevice);
                        camRenderer = null;
                        // The ID is read before cleanup, and the key is checked first so that a
                        // renderer missing from the table is released without error.
                        if (m_DeviceRendererList.ContainsKey(rendererID) == true)
                        {
                            m_DeviceRendererList.Remove(rendererID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                                       "ReleaseCameraRenderer",
                                                       (int)result,
                                                       ex.ToString(),
                                                       1,
                                                       renderer.ToString());
                    Log("ReleaseCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.ToString());
                }
                Log("ReleaseCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_WARNING, "ReleaseRenderer Exit with return value-" + result);
                return result;
            }
        }

        /// <summary>
        /// Like GetRenderer, but the stream is opened on the calling thread with no worker and no
        /// time limit, and the result is a CameraRenderer stored in m_DeviceRendererList. When the
        /// adapter prefers custom rendering, the rendering option is forced to CustomRendering and
        /// the window handle is taken from videoSource converted to a number; a value that does not
        /// convert throws into the catch.
        /// </summary>
        public TRESULT GetCameraRenderer(string rendererInitializeParameters,
                           ref IRMRenderer renderer)
        {
            // Writes the raw parameters to the diagnostics trace listeners before any validation.
            System.Diagnostics.Trace.WriteLine("*****% rendererInitializeParameters :: " + rendererInitializeParameters);
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            Log("GetCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_WARNING, "GetRenderer Entry");
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("GetCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    DeviceRendererInitParameters initParams = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));
                    if (initParams == null)
                    {
                        Log("GetCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Renderer initialize parameters is null");
                        renderer = null;
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }

                    if (m_bCustomRenderingPreference == true)
                    {
                        initParams.openRetrievalStreamParameters.renderingOption = RenderingOption.CustomRendering;
                        initParams.displayWindowHandle = Convert.ToUInt64(initParams.openRetrievalStreamParameters.videoSource);
                    }
                    else
                        initParams.openRetrievalStreamParameters.renderingOption = initParams.renderingOption;

                    // Copied after the custom branch so that a handle taken from videoSource
                    // reaches the stream parameters too.
                    initParams.openRetrievalStreamParameters.displayWindowHandle = (long)initParams.displayWindowHandle;

                    string strXML = null;
                    TrinityXmlSerializeHelper.SerializeToXmlString(initParams.openRetrievalStreamParameters, ref strXML);
                    IVideoStream videoStream = null;

                    result = m_VideoDevice.OpenStream(false, strXML, ref videoStream);
                    // A success code without a stream is treated as a failure as well and returns
                    // NOT_LOADED.
                    if ((result != TRESULT.TRINITY_RESULT_SUCCESS) || (videoStream == null))
                    {
                        Log("GetCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter OpenStream Method Failed");
                        return TRESULT.TRINITY_RESULT_NOT_LOADED;
                    }
                    (videoStream as ILocalVideoStreamBase).SetOpenStreamParams(strXML);
                    // Uses the same shared counter as the other renderers, so camera renderer IDs
                    // never collide with theirs in the shared table.
                    m_nDeviceRendererIDCounter++;
                    CameraRenderer camRenderer = new CameraRenderer();
                    result = camRenderer.Initialize(m_nDeviceRendererIDCounter, rendererInitializeParameters, ref  videoStream);
                    if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                    {
                        Log("GetCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Failed to Initialize CameraRenderer");
                        camRenderer.Cleanup(m_VideoDevice);
                        camRenderer = null;
                        result = TRESULT.TRINITY_RESULT_INITIALIZE_FAILED;
                    }
                    else
                    {
                        // Stored with the DeviceRenderer entries; Cleanup's type test sends it
                        // down the CameraRenderer branch.
                        m_DeviceRendererList.Add(camRenderer.RendererID, camRenderer);
                        renderer = camRenderer;
                    }

                }
                catch (Exception ex)
                {
                    renderer = null;
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                               "GetRenderer",
                                               (int)result,
                                               ex.Message,
                                               1,
                                               rendererInitializeParameters);
                    Log("GetCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.ToString());
                }
                Log("GetCameraRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_WARNING, "GetRenderer Exit with returnvalue -" + result);
                return result;
            }
        }
        #endregion IRMStreamDevice interface implementation
        #region IRMStreamDevice3 interface implementation
        public bool UniqueIDSpecified
        {
            get;
            set;
        }

        public string UniqueKey
        {
            get;
            set;
        }

        /// <summary>
        /// Forwards to the adapter, which fills syncOperationID by ref. The out parameter is set to
        /// -1 before the lock so every exit, including the null-adapter and exception paths, leaves
        /// a defined value. Exceptions are logged and returned as UNEXPECTED_ERROR without updating
        /// the last error info.
        /// </summary>
        public TRESULT InitializeSyncPlayback(SyncPlaybackInitParams syncPlaybackInfo, out int syncOperationID)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            string FUNC = "InitializeSyncPlayback";
            Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "InitializeSyncPlayback Entry");
            syncOperationID = -1;
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    result = m_VideoDevice.InitializeSyncPlayback(syncPlaybackInfo, ref syncOperationID);

                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.ToString());

                }
                return result;
            }
        }
        /// <summary>
        /// Straight pass-through to the adapter under lockThis; exceptions are logged and returned
        /// as UNEXPECTED_ERROR.
        /// </summary>
        public TRESULT SetSyncPlaybackParameter(SyncPlaybackInitParams syncPlaybackInfo)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            string FUNC = "SetSyncPlaybackParameter";
            Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "SetSyncPlaybackParameter Entry");
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    result = m_VideoDevice.SetSyncPlaybackParameter(syncPlaybackInfo);

                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.ToString());

                }
                return result;
            }
        }
        /// <summary>
        /// Same flow as GetRenderer, except that the worker asks the adapter to add a camera stream
        /// to the given sync playback operation. The resulting renderer goes into the same tables,
        /// so ReleaseRenderer and Cleanup handle it like any other.
        /// </summary>
        public TRESULT AddCameraToSyncplayback(int syncOperationID, string rendererInitializeParameters, ref IRMRenderer renderer)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            Log("AddCameraToSyncplayback", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "AddCameraToSyncplayback Entry");
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log("AddCameraToSyncplayback", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    DeviceRendererInitParameters initParams = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));
                    if (initParams == null)
                    {
                        Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "rendererInitializeParameters xls object serialization failed, Parame: " + rendererInitializeParameters);
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    initParams.openRetrievalStreamParameters.renderingOption = initParams.renderingOption;
                    initParams.openRetrievalStreamParameters.displayWindowHandle = (long)initParams.displayWindowHandle;
                    string strXML = null;
                    TrinityXmlSerializeHelper.SerializeToXmlString(initParams.openRetrievalStreamParameters, ref strXML);
                    m_videoStream = null;
                    m_OpParams.param1 = strXML;
                    m_OpParams.operation = OPERATIONS.ADD_CAMERA_SYNCPLAYBACK;
                    m_OpParams.type = OPERATIONS_TYPE.MAX_PRIOR;
                    // The sync ID travels to the worker in its own struct field alongside the
                    // stream XML.
                    m_OpParams.SyncOperationID = syncOperationID;
                    m_Result = TRESULT.TRINITY_RESULT_SUCCESS;
                    if (m_SyncProcessThread == null)
                    {
                        m_SyncProcessThread = new System.Threading.Thread(ProcessGeneralOperation);
                    }
                    m_GeneralOperationEvent.Reset();
                    m_SyncProcessThread.Start();
                    if ((m_GeneralOperationEvent.WaitOne(ONE_MIN, false)) == false)
                    {
                        m_videoStream = null;
                        Log("AddCameraToSyncplayback", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, "Long Delay::Thread aborted for " + m_VideoDevice.ToString());
                    }
                    if (m_SyncProcessThread != null)
                    {
                        try
                        {
                            m_SyncProcessThread.Abort();
                            m_SyncProcessThread = null;
                        }
                        catch (Exception Excep)
                        {
                            //Already running thread may exit abruptly.
                            m_SyncProcessThread = null;
                            m_videoStream = null;
                        }

                    }
                    // As in GetRenderer, a timeout leaves m_Result at SUCCESS, so the null stream
                    // is what fails this check.
                    if ((m_Result != TRESULT.TRINITY_RESULT_SUCCESS) || (m_videoStream == null))
                    {
                        Log("AddCameraToSyncplayback", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Device Adapter OpenStream Method Failed,or timed out");
                        return TRESULT.TRINITY_RESULT_NOT_LOADED;
                    }

                    (m_videoStream as ILocalVideoStreamBase).SetOpenStreamParams(strXML);

                    if (m_bCustomRenderingPreference == false)
                    {
                        m_nDeviceRendererIDCounter++;
                        DeviceRenderer DeviceRenderer = new DeviceRenderer(m_nDeviceRendererIDCounter, m_DeviceID);
                        result = DeviceRenderer.Initialize(ref m_videoStream, rendererInitializeParameters, m_DeviceType, m_DeviceAddress);
                        if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                        {
                            Log("AddCameraToSyncplayback", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Failed to Initialize DeviceRenderer");
                            DeviceRenderer.Cleanup(m_VideoDevice);
                            DeviceRenderer = null;
                            return TRESULT.TRINITY_RESULT_INITIALIZE_FAILED;
                        }
                        m_DeviceRendererList.Add(DeviceRenderer.RendererID, DeviceRenderer);
                        renderer = DeviceRenderer;
                    }
                    else
                    {
                        m_nDeviceRendererIDCounter++;
                        UInt32 rendererID = m_nDeviceRendererIDCounter;
                        DeviceCustomRenderer customDeviceRenderer = new DeviceCustomRenderer(rendererID, m_DeviceID);
                        result = customDeviceRenderer.Initialize(ref m_videoStream, rendererInitializeParameters, m_DeviceType, m_DeviceAddress);
                        if (result != TRESULT.TRINITY_RESULT_SUCCESS)
                        {
                            Log("AddCameraToSyncplayback", TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "Failed to Initialize DeviceCustomRenderer");
                            customDeviceRenderer.Cleanup();
                            customDeviceRenderer = null;
                            return TRESULT.TRINITY_RESULT_INITIALIZE_FAILED;
                        }
                        m_DeviceCustomRendererList.Add(rendererID, customDeviceRenderer);
                        renderer = customDeviceRenderer;
                    }
                    Log("AddCameraToSyncplayback", TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "GetRenderer Exit");
                    m_videoStream = null;
                    return result;
                }
                catch (Exception ex)
                {
                    renderer = null;
                    m_videoStream = null;
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(),
                                               "AddCameraToSyncplayback",
                                               (int)result,
                                               ex.Message,
                                               1,
                                               rendererInitializeParameters);
                    Log("GetRenderer", TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.Message);
                    return result;
                }
            }
        }
        /// <summary>
        /// Straight pass-through to the adapter under lockThis; exceptions are logged and returned
        /// as UNEXPECTED_ERROR.
        /// </summary>
        public TRESULT DisableSyncPlayback(int syncOperationID)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            string FUNC = "DisableSyncPlayback";
            Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "DisableSyncPlayback Entry");
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    result = m_VideoDevice.DisableSyncPlayback(syncOperationID);

                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.ToString());

                }
                return result;
            }
        }
        public TRESULT SetDSTPlaybackMode(bool bSetDSTPlaybackMode, string DSTSettings)
        {
            TRESULT result = TRESULT.TRINITY_RESULT_SUCCESS;
            string FUNC = "SetDSTPlaybackMode";
            Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_VERBOSE, "SetDSTPlaybackMode Entry");
            lock (lockThis)
            {
                try
                {
                    if (m_VideoDevice == null)
                    {
                        Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_ERROR, "ITrinityVideoDevice Reference is Null");
                        return TRESULT.TRINITY_RESULT_FAILED;
                    }
                    // The adapter must also implement IVideoDevice2; if it does not, the as-cast
                    // yields null, the call throws, and the catch returns UNEXPECTED_ERROR.
                    result = (m_VideoDevice as IVideoDevice2).SetDSTPlaybackMode(bSetDSTPlaybackMode, DSTSettings);

                }
                catch (Exception ex)
                {
                    result = TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR;
                    Log(FUNC, TRINITY_LOG_TYPE.TRINITY_LOG_CRITICAL, ex.ToString());

                }
                return result;
            }
        }
        #endregion

        #region IRMStreamDevice callbacks
        /// <summary>
        /// The renderer-params argument is ignored; capabilities are the device's own.
        /// </summary>
        TRESULT IRMStreamDevice2.GetCapabilities(string trinityDeviceRendererParams, ref string strCapabilities)
        {
            return GetCapabilities(ref strCapabilities);
        }

        TRESULT IRMStreamDevice2.GetTimelineData(string trinityDeviceRendererParams, string timelineDataCriteria, ref string timelineResult)
        {
            return GetTimelineData(timelineDataCriteria, ref timelineResult);
        }

        TRESULT IRMStreamDevice2.GetSnapshots(string trinityDeviceRendererParams, string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            return GetSnapshots(snapshotParameters, ref imageArray);
        }

        TRESULT IRMStreamDevice2.GetPeriodicSnapshots(string trinityDeviceRendererParams, string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            return GetPeriodicSnapshots(snapshotParameters, ref imageArray);
        }  
        #endregion

        #region IRMStreamDevice 3 callbacks
        /// <summary>
        /// Each IRMStreamDevice3 member drops the renderer-params argument and forwards to the
        /// public method of the same name.
        /// </summary>
        TRESULT IRMStreamDevice3.InitializeSyncPlayback(string trinityDeviceRendererParams, SyncPlaybackInitParams syncPlaybackInfo, out int syncOperationID)
        {
            return InitializeSyncPlayback(syncPlaybackInfo, out syncOperationID);
        }
        TRESULT IRMStreamDevice3.SetSyncPlaybackParameter(string trinityDeviceRendererParams, SyncPlaybackInitParams syncPlaybackInfo)
        {
            return SetSyncPlaybackParameter(syncPlaybackInfo);
        }
        TRESULT IRMStreamDevice3.AddCameraToSyncplayback(string trinityDeviceRendererParams, int syncOperationID, string rendererInitializeParameters, ref IRMRenderer renderer)
        {
            return AddCameraToSyncplayback(syncOperationID, rendererInitializeParameters, ref renderer);
        }

        TRESULT IRMStreamDevice3.DisableSyncPlayback(string trinityDeviceRendererParams, int syncOperationID)
        {
            return DisableSyncPlayback(syncOperationID);
        }

        TRESULT IRMStreamDevice3.SetDSTPlaybackMode(string trinityDeviceRendererParams, bool bSetDSTPlaybackMode, string DSTSettings)
        {
            return SetDSTPlaybackMode(bSetDSTPlaybackMode, DSTSettings);
        }

        #endregion
    }
}
