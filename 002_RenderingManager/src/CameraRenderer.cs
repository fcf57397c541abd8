using System;
using System.Linq;
using Trinity.Runtime.Rendering;
using Trinity.Utilities;
using Trinity.ServiceAgent;
using Trinity.Common;
using Trinity.Common.Types;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Rendering.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Runtime.Types;
using ActivEyeAnalyticAdapter;
using Trinity.Runtime.Rendering.Device;
using System.Diagnostics;
using TrinityRenderingAdapterLib;
using TrinityServicesAnalyticsSinkManagerLib;
using TrinityGenericSinkManagerLib;
using System.Runtime.InteropServices;
using System.Reflection;

namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// Trinity Controller Camera Renderer Service Implementation 
    /// </summary>
    [ComDefaultInterface(typeof(IRMRenderer))]
    public class CameraRenderer : IRMRenderer4, IRMRenderer3, IRMRenderer2, IRMRenderer
    {
        /// <summary>
        /// Instance of trinity logger
        /// </summary>
        private ITrinityLogger mLogger = null;

        /// <summary>
        /// Instance of Trinity local video stream base
        /// </summary>
        private Trinity.Runtime.Rendering.IVideoStream mVideoStream = null;

        /// <summary>
        /// Stream Unique identifier
        /// </summary>
        private bool mStreamUniqueIDSpecified = false;

        /// <summary>
        /// Camera address
        /// </summary>
        private int mAddress = 0;

        /// <summary>
        /// Master device id
        /// </summary>
        private int mMasterID = 0;

        /// <summary>
        /// Last state accepted by PauseStreaming; cleared by StartRendering and Live.
        /// </summary>
        private bool mISPaused = false;

        /// <summary>
        /// Error occured in driver 
        /// </summary>
        private bool mErrorOccured = false;

        /// <summary>
        /// The error caused by local stream is temporary?
        /// </summary>
        private bool mRecoverableErrorOccurred = false;

        private TrinityAnalyticsSinkManager mSinkManager;

        /// <summary>
        /// UID for device
        /// </summary>
        private string mUniqueKey = "";
        private uint mRendererID;
        /// <summary>
        /// Receives the sink manager's packets; null while nobody has subscribed.
        /// </summary>
        private ITrinityVideoSink m_objVideoSinkInterface;
        private DeviceRendererInitParameters m_InitParams;
        /// <summary>
        /// Created only for out-of-process rendering; the fps methods need it.
        /// </summary>
        private ITrinityRenderingAdapter m_RendererAdapter;
        /// <summary>
        /// Taken by Cleanup, StopRendering, ChangeRetrievalParameters, EnableFpsControl and
        /// SetMaxFps only.
        /// </summary>
        private object m_lockForThisObj = new object();
        /// <summary>
        /// Created only when rendering is not out-of-process.
        /// </summary>
        private SinkManager m_objSinkManager;
        /// <summary>
        /// Plain frames per second, like m_nMaxFps: 30 after the three-argument Initialize, 0 after
        /// the other overload.
        /// </summary>
        private ushort m_nCurrentFps;
        private ushort m_nMaxFps;
        private StreamDeviceKey _RefID;
        
        public bool ErrorOccured
        {
            get
            {
                // Only a non-recoverable error counts here. A recoverable error leaves this false,
                // so StartRendering and Live are not blocked, and StartRendering can resume
                // through Live.
                if (mErrorOccured && mRecoverableErrorOccurred==false)
                    return true;
                else
                    return false;
            }
        }

        public uint RendererID
        {
            get { return mRendererID; }
        }

        /// <summary>
        /// Camera Controller Stream Renderer Constructor
        /// </summary>
        public CameraRenderer()
        {
            // create logger
            mLogger = new TrinityLogger();
            // The logger lives from construction until Cleanup, which sets it to null.
            mLogger.Initialize("CameraRenderer");
        }
        /// <summary>
        /// Holds the last frame rate sent to the stream, in frames per second times 60. SetMaxFps
        /// and EnableFpsControl both write it, and the value carries over between calls.
        /// </summary>
        private BitRate m_bitRateMaxFps = new BitRate();

        ~CameraRenderer()
        {
        }

        /// <summary>
        /// Releases the stream (closed through its device), the rendering adapter, the sink manager and the logger
        /// </summary>
        /// <param name="device"> device that opened the stream </param>
        public void Cleanup(IVideoDevice device)
        {
            // Holds the instance lock, as do StopRendering, ChangeRetrievalParameters,
            // EnableFpsControl and SetMaxFps; the other methods run without it.
            lock (m_lockForThisObj)
            {
                try
                {
                    // Without a device the stream is left open and still referenced, so a later
                    // Cleanup call with a device can still close it.
                    if (mVideoStream != null && device != null)
                    {
                        // Unsubscribing before closing keeps events raised during the close from
                        // reaching this renderer.
                        mVideoStream.OnStreamEventHandler -= OnStreamEventHandler;
                        // The device receives the reference by ref and closes the stream; the
                        // field is cleared afterwards whatever the device left in it.
                        device.CloseStream(ref mVideoStream);
                        mVideoStream = null;
                    }
                    if (m_RendererAdapter != null)
                    {
                        m_RendererAdapter.TearDown();
                        m_RendererAdapter = null;
                    }
                    if (m_objSinkManager != null)
                    {
                        // The sink manager is only unhooked and dropped; nothing here tears it
                        // down.
                        m_objSinkManager.OnPacketReceived -= m_objSinkManager_OnPacketReceived;
                        m_objSinkManager = null;
                    }
                    m_objVideoSinkInterface = null;
                }
                catch (Exception ex)
                {
                    Log("Cleanup", TRINITY_LOG_TYPE.Exception, ex.Message);
                }
                // The logger is released last and outside the try, so failures above can still be
                // logged through it. After this, Log falls back to Debugger.Log.
                if (mLogger != null)
                {
                    mLogger.Cleanup();
                    mLogger = null;
                }
            }
        }

        /// <summary>
        /// Subscribes a video sink for the raw video packets of the sink manager
        /// </summary>
        /// <param name="objVideoSinkInterface"> sink for the video packets </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT SubscribeForVideo(ITrinityVideoSink objVideoSinkInterface)
        {
            // Replaces any earlier sink, and null stops forwarding. Packets arrive only on the
            // sink-manager path of Initialize.
            m_objVideoSinkInterface = objVideoSinkInterface;
            return TRESULT.S_OK;
        }

        /// <summary>
        /// Stream Unique identifier
        /// </summary>
        public bool StreamUniqueIDSpecified
        {
            get
            {
                return mStreamUniqueIDSpecified;
            }
            set
            {
                mStreamUniqueIDSpecified = value;
            }
        }

        /// <summary>
        /// UID for device
        /// </summary>
        public string UniqueKey
        {
            get
            {
                return mUniqueKey;
            }
            set
            {
                mUniqueKey = value;
            }
        }
        /// <summary>
        /// Camera address
        /// </summary>
        public int CameraAddress
        {
            get
            {
                return mAddress;
            }
            set
            {
                mAddress = value;
            }
        }

        /// <summary>
        /// Master device id
        /// </summary>
        public int MasterDeviceID
        {
            get
            {
                return mMasterID;
            }
            set
            {
                mMasterID = value;
            }
        }

        /// <summary>
        /// Method to initialize video stream with a stream sink and renderer initializer
        /// </summary>
        /// <param name="streamSink"> Stream sink for the video stream </param>
        /// <param name="rendererInitializer"> Renderer initializer for the video stream </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT InitializeVideoStream(IStreamSink streamSink, IRendererInitializer rendererInitializer)
        {
            Trace.WriteLine("InitializeVideoStream: enter");
            TRESULT res = TRESULT.S_OK;
            try
            {
                if (streamSink == null)
                {
                    Trace.WriteLine("InitializeVideoStream: streamsink is null");
                }
                // Requires a stream bound by Initialize; with none, the call throws and E_FAIL is
                // returned. A null sink is traced above but still handed to the stream.
                res = mVideoStream.SetStreamSink(ref streamSink);
                if (res != TRESULT.S_OK)
                {
                    Log("Initialize", TRINITY_LOG_TYPE.Error, "Failed to Set Stream Sink ");
                    return res;
                }
                res = mVideoStream.SetRendererInitializer(ref rendererInitializer);
                if (res != TRESULT.S_OK)
                {
                    Log("Initialize", TRINITY_LOG_TYPE.Error, "Failed to Set Renderer Initializer");
                    return res;
                }
                Trace.WriteLine("InitializeVideoStream: exit");
                return res;
            }
            catch (Exception ex)
            {
                Log("Initialize", TRINITY_LOG_TYPE.Exception, ex.Message);
                return TRESULT.E_FAIL;
            }
        }

        /// <summary>
        /// Method to initialize monarch video stream
        /// </summary>
        /// <param name="rendererID"> renderer id </param>
        /// <param name="VideoStream"> monarch video stream dll </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT Initialize(uint rendererID, ref IVideoStream VideoStream)
        {
            Log("Initialize", TRINITY_LOG_TYPE.Debug, "Inside Initialize");
            TRESULT res = TRESULT.S_OK;
            try
            {
                // This overload only binds the stream; it creates no sink, adapter or sink
                // manager. Sinks must then come through InitializeVideoStream, the fps methods
                // return E_POINTER, and both fps limits stay 0.
                mVideoStream = VideoStream;
                mRendererID = rendererID;
                // A null VideoStream throws here; the exception is logged and rethrown.
                mVideoStream.SetRendererID(mRendererID);
                mVideoStream.OnStreamEventHandler += OnStreamEventHandler;
                return res;
            }
            catch (Exception ex)
            {
                Log("Initialize", TRINITY_LOG_TYPE.Exception, ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Method to initialize monarch video stream
        /// </summary>
        /// <param name="rendererID"> renderer id </param>
        /// <param name="rendererInitializeParameters"> initialization parameters </param>
        /// <param name="VideoStream"> monarch video stream dll </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT Initialize(uint rendererID, string rendererInitializeParameters, ref IVideoStream VideoStream)
        {
            Log("Initialize", TRINITY_LOG_TYPE.Debug, "Inside Initialize");
            TRESULT res = TRESULT.S_OK;
            try
            {
                // The parameters are deserialized before VideoStream is checked, so malformed XML
                // throws even when VideoStream is null.
                m_InitParams = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));
                if (VideoStream == null)
                {
                    Log("Initialize", TRINITY_LOG_TYPE.Error, "Failed to Initialize: ITrinityVideoStream object is NULL");
                    return TRESULT.E_INVALIDARG;
                }
                mVideoStream = VideoStream;
                mRendererID = rendererID;
                // Both limits start at 30 fps. EnableFpsControl(true) uses m_nMaxFps until
                // SetMaxFps changes it.
                m_nMaxFps = 30;
                m_nCurrentFps = 30;
                // The renderer id and the event subscription are set before either branch runs. An
                // early return from a failed branch therefore still leaves the stream bound and
                // subscribed, and Cleanup undoes both.
                mVideoStream.SetRendererID(rendererID);
                mVideoStream.OnStreamEventHandler += OnStreamEventHandler;
                IStreamSink streamSink = null;
                IRendererInitializer rendererInitializer =null;
                // Out-of-process rendering draws through the rendering adapter, which supplies
                // both the sink and the initializer. Otherwise a sink manager supplies them and
                // raises raw packets that are passed on to the subscribed video sink.
                if (m_InitParams.OutProcRendering)
                {
                    m_RendererAdapter = new TrinityRenderingAdapterClass();
                    if (m_RendererAdapter == null)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.Error, "Failed to load Rendering Adapter");
                        return TRESULT.E_POINTER;
                    }
                    bool bIsInitialized = m_RendererAdapter.Initialize(Convert.ToUInt32(m_InitParams.displayWindowHandle), m_InitParams.renderingOption, Convert.ToInt32(m_InitParams.colorCorrectionOption));
                    if (!bIsInitialized)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.Error, "Failed to initialize Rendering Adapter");
                        return TRESULT.E_POINTER;
                    }
                    m_RendererAdapter.GetStreamSink(ref streamSink);
                    if (streamSink == null)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.Error, "Failed to Get Stream Sink Interface object");
                        return TRESULT.E_POINTER;
                    }
                    res = mVideoStream.SetStreamSink(ref streamSink);
                    if (res != TRESULT.S_OK)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.Error, "Failed to Set Stream Sink ");
                        return res;
                    }
                    m_RendererAdapter.GetRenderingInitializer(ref rendererInitializer);
                    if (rendererInitializer == null)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.Error, "Failed to Get Renderer Initializer Interface object");
                        return TRESULT.E_POINTER;
                    }
                    res = mVideoStream.SetRendererInitializer(ref rendererInitializer);
                    if (res != TRESULT.S_OK)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.Error, "Failed to Set Renderer Initializer");
                        return res;
                    }
                }
                else
                {
                    m_objSinkManager = new SinkManagerClass();
                    m_objSinkManager.OnPacketReceived += m_objSinkManager_OnPacketReceived;
                    Object pStreamSinkRet = null;
                    Object pRenderingInitializer = null;
                    m_objSinkManager.GetRenderingObjects(ref pStreamSinkRet, ref pRenderingInitializer);
                    Trace.WriteLine("CameraRenderer::Initialize: GetRenderingObjects Completed");

                    // The 'as' casts give null when the returned objects lack these interfaces.
                    // InitializeVideoStream then passes the nulls on to the stream and only traces
                    // the missing sink.
                    streamSink = pStreamSinkRet as IStreamSink;
                    rendererInitializer = pRenderingInitializer as IRendererInitializer;
                    res = InitializeVideoStream(streamSink, rendererInitializer);
                }
                return res;
            }
            catch (Exception ex)
            {
                Log("Initialize", TRINITY_LOG_TYPE.Exception, ex.Message);
                // Exceptions are logged and then propagated, unlike most methods here, which turn
                // them into TRESULT codes.
                throw ex;
            }
        }

        /// <summary>
        /// Without a subscribed video sink the packet is dropped. Exceptions from the subscriber
        /// are logged so they do not reach the sink manager.
        /// </summary>
        void m_objSinkManager_OnPacketReceived(long imageDataPtr, long timeStamp, int imageHeight, int imageWidth)
        {
            Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Debug, "m_objSinkManager_OnPacketReceived: Enter");
            try
            {
                if (m_objVideoSinkInterface != null)
                {
                    m_objVideoSinkInterface.OnVideoPacketReceivedHandler(imageDataPtr, timeStamp, imageHeight, imageWidth);  
                }                
            }
            catch (Exception ex)
            {
                Log("m_objSinkManager_OnPacketReceived", TRINITY_LOG_TYPE.Exception, ex.Message);
            }
            Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Debug, "m_objSinkManager_OnPacketReceived: Exit");
        }

        /// <summary>
        /// Error and Notify Event
        /// </summary>
        public event RenderingManagerEvent OnRMRendererEvent;

        /// <summary>
        /// Method to get the last error information
        /// </summary>
        /// <param name="LastErrorInfo"> last error information </param>
        /// <returns> TRUE/FALSE on success </returns>
        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            return false;
        }

        /// <summary>
        /// Method to get the last error information
        /// </summary>
        /// <returns> Rendering Manager error information </returns>
        public TrinityErrorInfo GetLastErrorInfo()
        {
            return new TrinityErrorInfo();
        }

        /// <summary>
        /// Method to get renderer identifier
        /// </summary>
        /// <returns> Renderer identifier </returns>
        public uint GetID()
        {
            return mRendererID;
        }

        /// <summary>
        /// Method to get renderer initialization parameters
        /// </summary>
        /// <param name="intializeParameters"> renderer initialization parameters xml string </param>
        /// <returns> TRESULT.S_OK if Success </returns>
        public TRESULT GetInitializeParameters(ref string initializeParameters)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to get renderer configuration
        /// </summary>
        /// <param name="selector"> the type of the configuration , go to MSDN for selector help </param>
        /// <param name="configurationResult"> the configuration result in xml string </param>
        /// <returns> TRESULT.S_OK for sucess </returns>
        public TRESULT GetConfiguration(string selector, ref string configurationResult)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to get supported retrieval capabilities
        /// </summary>
        /// <param name="strCapabilities"> renderers capabilities information in xml string format </param>
        /// <returns> S_OK for Success </returns>
        public TRESULT GetCapabilities(ref string strCapabilities)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to get current renderer status
        /// </summary>
        /// <param name="renderingStatus"> renderer satus xml </param>
        /// <returns> TRESULT.S_OK if Success </returns>
        public TRESULT GetRenderingStatus(string selector, ref string renderingStatus)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to get source information
        /// </summary>
        /// <param name="videoSourceInfo"> source information in xml string format </param>
        /// <returns> TRESULT.S_OK if the function succeeds </returns>
        public TRESULT GetVideoSourceInfo(ref string videoSourceInfo)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to get current retrieval mode
        /// </summary>
        /// <returns> The Current retrieval mode, eg: Live, Playback </returns>
        public RetrievalMode GetCurrentRetrievalMode()
        {
            return RetrievalMode.MODE_NONE;
        }

        /// <summary>
        /// Method to determine whether the stream is paused 
        /// </summary>
        public bool IsPaused()
        {
            return mISPaused;
        }

        /// <summary>
        /// Method to check whether playback mode is on loop 
        /// </summary>
        public bool IsLooping()
        {
            return false;
        }

        /// <summary>
        /// Method to check whether playback mode is zoomed 
        /// </summary>
        public bool IsZoomed()
        {
            return false;
        }

        /// <summary>
        /// Method to get current bitrate
        /// </summary>
        /// <returns> current bit rate </returns>
        public string GetCurrentBitRate()
        {
            return "";
        }

        /// <summary>
        /// Method to start streaming
        /// </summary>
        /// <returns> TRESULT.S_OK if successful </returns>
        public TRESULT StartRendering()
        {
            Log("StartRendering", TRINITY_LOG_TYPE.Debug, "Inside StartStreaming");
            TRESULT res = TRESULT.S_OK;
            try
            {
                // A non-recoverable error reported by the stream blocks starting until a later
                // event clears it. The log text is the same as for a missing stream.
                if (mVideoStream == null || ErrorOccured == true)
                {
                    Log("StartRendering", TRINITY_LOG_TYPE.Error, "Stream object reference is NULL");
                    return TRESULT.E_POINTER;
                }
                // A recoverable error is handled by switching back to live rather than calling
                // StartStreaming again.
                if (mErrorOccured == true && mRecoverableErrorOccurred==true)
                {
                    res = Live();
                    return res;
                }
                res = mVideoStream.StartStreaming();
                if (res != TRESULT.S_OK)
                {
                    Log("StartRendering", TRINITY_LOG_TYPE.Error, "Stream failed to Start Streaming");
                    return res;
                }
                // Success clears the pause and error state; a failure leaves both as they were.
                mISPaused = false;
                mErrorOccured = false;
                return res;
            }
            catch (Exception ex)
            {
                Log("StartRendering", TRINITY_LOG_TYPE.Exception, ex.Message);
                return TRESULT.E_FAIL;
            }
        }

        /// <summary>
        /// Method to stop streaming
        /// </summary>
        /// <returns> TRESULT.S_OK if sucessful </returns>
        public TRESULT StopRendering()
        {
            lock (m_lockForThisObj)
            {
                TRESULT res = TRESULT.S_OK;
                try
                {
                    if (mVideoStream == null)
                    {
                        Log("StopRendering", TRINITY_LOG_TYPE.Error, "Stream object reference is NULL");
                        return TRESULT.E_POINTER;
                    }
                    // Stopping does not change the pause or error flags.
                    res = mVideoStream.StopStreaming();
                    if (res != TRESULT.S_OK)
                    {
                        Log("StopRendering", TRINITY_LOG_TYPE.Error, "Stream failed to Stop Streaming");
                        return res;
                    }
                    return res;
                }
                catch (Exception ex)
                {
                    Log("StopRendering", TRINITY_LOG_TYPE.Exception, ex.Message);
                    return TRESULT.E_FAIL;
                }
            }            
        }

        /// <summary>
        /// Method to change the current stream retrieval parameters
        /// </summary>
        /// <param name="retrievalParameters"> Retrieval parameters in xml string format </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT ChangeRetrievalParameters(string retrievalParameters)
        {
            Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.Information, retrievalParameters);
            lock (m_lockForThisObj)
            {
                TRESULT res = TRESULT.S_OK;
                try
                {
                    if (mVideoStream == null)
                    {
                        Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.Error, "Stream object reference is NULL");
                        return TRESULT.E_POINTER;
                    }
                    res = mVideoStream.ChangeRetrievalParameters(retrievalParameters);
                    if (res != TRESULT.S_OK)
                    {
                        Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.Error, "Stream failed to Change Retrieval Parameters");
                        return res;
                    }
                    return res;
                }
                catch (Exception ex)
                {
                    Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.Exception, ex.Message);
                    return TRESULT.E_FAIL;
                }
            }
        }

        /// <summary>
        /// Method to stream live
        /// </summary>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT Live()
        {
            Log("Live", TRINITY_LOG_TYPE.Debug, "Changing Stream Retrieval Type to Live");
            TRESULT res = TRESULT.S_OK;
            try
            {
                if (mVideoStream == null || ErrorOccured == true)
                {
                    Log("Live", TRINITY_LOG_TYPE.Error, "Stream object reference is NULL");
                    return TRESULT.E_POINTER;
                }
                res = mVideoStream.LiveStreaming();
                if (res != TRESULT.S_OK)
                {
                    Log("Live", TRINITY_LOG_TYPE.Error, "Stream failed to stream live");
                    return res;
                }
                Log("Live", TRINITY_LOG_TYPE.Debug, "Stream Retrieval Type changed to Live");
                mISPaused = false;
                // Only mErrorOccured is cleared. The leftover recoverable flag has no effect while
                // mErrorOccured is false.
                mErrorOccured = false;
                return res;
            }
            catch (Exception ex)
            {
                Log("Live", TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_FAIL;
            }
        }

        /// <summary>
        /// Method to Pause/Resume the stream
        /// </summary>
        /// <param name="bPause"> Flag to specify pause or resume </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT Pause(bool bPause)
        {
            Log("Pause", TRINITY_LOG_TYPE.Debug, "Pausing Stream");
            TRESULT res = TRESULT.S_OK;
            try
            {
                if (mVideoStream == null)
                {
                    Log("Pause", TRINITY_LOG_TYPE.Error, "Stream object reference is NULL");
                    return TRESULT.E_POINTER;
                }
                res = mVideoStream.PauseStreaming(bPause);
                if (res != TRESULT.S_OK)
                {
                    Log("Pause", TRINITY_LOG_TYPE.Error, "Stream failed to Pause");
                    return res;
                }
                Log("Pause", TRINITY_LOG_TYPE.Debug, "Stream paused");
                // Only a successful call records the new state; StartRendering and Live clear it
                // again.
                mISPaused = bPause;
                return res;
            }
            catch (Exception ex)
            {
                Log("Pause", TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_FAIL;
            }
        }

        /// <summary>
        /// Method to stream forward
        /// </summary>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT FastForward(string playbackSpeed)
        {
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                return mVideoStream.FastForward(playbackSpeed);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception,ex.ToString());
                // Exceptions also give E_POINTER, so the code alone does not tell a missing stream
                // from a failing one. The same holds for the other playback methods below.
                return TRESULT.E_POINTER;
            }
        }

        /// <summary>
        /// Method to stream reverse
        /// </summary>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT Reverse(string playbackSpeed)
        {
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                return mVideoStream.Reverse(playbackSpeed);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_POINTER;
            }
        }

        /// <summary>
        /// Method to stream smooth reverse
        /// </summary>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT SmoothReverse()
        {
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                return mVideoStream.SmoothReverse();
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_POINTER;
            }
        }

        /// <summary>
        /// Method to stream step by step forward or backward
        /// </summary>
        /// <param name="nOffset"> positive to step forward and negative to step backward</param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT Step(int nOffset)
        {
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                return mVideoStream.Step(nOffset);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_POINTER;
            }
        }
        
        /// <summary>
        /// Method to stream video from a specified position
        /// </summary>
        /// <param name="setPositionParameters"> the position to start the streaming </param>
        /// <returns> TRESULT.S_OK for success</returns>

        public TRESULT SetPlayPostion(string setPositionParameters)
        {
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                return mVideoStream.SetPlayPosition(setPositionParameters);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_POINTER;
            }
        }

        /// <summary>
        /// Method to skip an amout of time from the current position
        /// </summary>
        /// <param name="skipTime"> the time of skip from the current position </param>
        /// <returns> TRESULT.S_OK for success </returns>
        public TRESULT SkipFromCurrentPosition(double skipTime)
        {
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                // The cast truncates toward zero: 2.9 becomes 2 and -1.5 becomes -1.
                return mVideoStream.SkipFromCurrentPosition((long)skipTime);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_POINTER;
            }
        }

        /// <summary>
        /// Method to get the current playback position
        /// </summary>
        /// <param name="lastFrameTimestamp"> the timestamp of the last used frame </param>
        /// <returns> TRESULT.S_OK for success </returns>
        public TRESULT GetCurrentPosition(out DateTime lastFrameTimestamp)
        {
            // The out value must be assigned on every path, so a missing stream or an exception
            // reports the present time together with E_POINTER.
            lastFrameTimestamp = DateTime.Now;
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                return mVideoStream.GetCurrentPosition(out lastFrameTimestamp);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_POINTER;
            }
        }

        /// <summary>
        /// Method to set start and end time for loop playback
        /// </summary>
        /// <param name="startTime"> start time for loop playback </param>
        /// <param name="endTime"> end time for loop playback </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT SetLoopPlaybackParams(DateTime startTime, DateTime endTime)
        {
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                return mVideoStream.SetLoopPlaybackParams(startTime, endTime);
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_POINTER;
            }
        }

        /// <summary>
        /// Method to start loop playback
        /// </summary>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT StartLoopPlayback()
        {
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                return mVideoStream.StartLoopPlayback();
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_POINTER;
            }
        }

        /// <summary>
        /// Method to stop loop playback
        /// </summary>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT StopLoopPlayback()
        {
            try
            {
                if (mVideoStream == null)
                {
                    return TRESULT.E_POINTER;
                }
                return mVideoStream.StopLoopPlayback();
            }
            catch (Exception ex)
            {
                Log(MethodBase.GetCurrentMethod().Name, TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_POINTER;
            }
        }

        /// <summary>
        /// Method to change the bitrate
        /// </summary>
        /// <param name="strBitRate"> XML representation of BitRate </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT ChangeBitRate(string strBitRate)
        {
            TRESULT res = TRESULT.S_OK;
            try
            {
                if (mVideoStream == null)
                {
                    Log("ChangeBitRate", TRINITY_LOG_TYPE.Error, "Stream object reference is NULL");
                    return TRESULT.E_POINTER;
                }
                res = mVideoStream.ChangeBitRate(strBitRate);
                if (res != TRESULT.S_OK)
                {
                    Log("ChangeBitRate", TRINITY_LOG_TYPE.Error, "Stream failed to change BitRate");
                    return res;
                }
                return res;
            }
            catch (Exception ex)
            {
                Log("ChangeBitRate", TRINITY_LOG_TYPE.Exception, ex.Message);
                return TRESULT.E_FAIL;
            }
        }

        /// <summary>
        /// Method to refresh the video window
        /// </summary>
        /// <returns> TRESULT.S_OK if successful </returns>
        public TRESULT RefreshVideoWindow()
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to get the current frame from renderer
        /// </summary>
        /// <returns> TRESULT.S_OK if successful</returns>
        public TRESULT GetCurrentFrame(out ITrinityImage image)
        {
            // An empty image satisfies the out parameter; callers must check the result before
            // using it.
            image = new TrinityImage();
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to get and save the current frame
        /// </summary>
        /// <param name="filePath"> complete path for the image </param>
        /// <param name="imageFormat"> image format to be saved </param>
        /// <returns> TRESULT.S_OK if successful</returns>
        public TRESULT SaveCurrentFrame(string filePath, STANDARDIMAGEFORMAT imageFormat)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to perform digital PTZ
        /// </summary>
        /// <param name="PTZParams"> PTZ Parameter from the UI </param>
        /// <returns> TRESULT.S_OK if successful</returns>
        public TRESULT PerformDigitalPTZ(DigitalPTZConfiguration PTZParams)
        {
            return TRESULT.E_NOTIMPL;
        }
        /// <summary>
        /// Method to set color correction
        /// </summary>
        /// <param name="colorCorrectionParameters"> PTZ Parameter from the UI </param>
        /// <returns> TRESULT.S_OK if successful</returns>
        public TRESULT SetColorCorrection(string colorCorrectionParameters)
        {
            return TRESULT.E_NOTIMPL;
        }
        /// <summary>
        /// Method to mirror the video in the window 
        /// </summary>
        /// <returns> TRESULT.S_OK if the function succeeds </returns>
        public TRESULT MirrorView()
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to flip the video in the window
        /// </summary>
        /// <returns> TRESULT.S_OK if the function succeeds </returns>
        public TRESULT FlipView()
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to perform mouse wheel operation to do zooming 
        /// </summary>
        /// <param name="MouseX"> position of the mouse wheel </param>
        /// <param name="MouseY"> position of the mouse wheel </param>    
        /// <returns> TRESULT.S_OK if the function succeeds </returns>    
        public TRESULT GetMouseWheel(int MouseX, int MouseY)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to change the ImmerVision mode 
        /// </summary>
        /// <param name="modeINdex"> Mode Index passed by the user </param>
        /// <returns> TRESULT.S_OK if the function succeeds </returns>
        public TRESULT ChangeImmervisionMode(int modeINdex)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to save the current PTZ values of  quad view 
        /// </summary>
        /// <param name="strQuadPTZvalues"> XML Of QuadPTZValues struct with current PTZ values of all the faces </param>
        /// <returns> TRESULT.S_OK if the function succeeds </returns>
        public TRESULT SaveQuadPTZValues(ref string strQuadPTZvalues)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to start archive operation by rendering manager
        /// </summary>
        /// <param name="archieveParameters"> the parameters required for archiving in xml string format </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT StarArchiving(string archieveParameters)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to stop archive operation by rendering manager
        /// </summary>
        /// <returns> TRESULT.S_OK for success </returns>
        public TRESULT StopArchiving()
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to draw text over the streaming video
        /// </summary>
        /// <param name="textProp">parameters required for text rendering in xml string format</param>
        /// <param name="textID">text ID</param>
        /// <returns> TRESULT.S_OK for success </returns>
        public TRESULT DrawText(TextProperty textProp, out UInt32 textID)
        {
            // An out value is required, so 0 is returned alongside E_NOTIMPL.
            textID = 0;
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to modify display text over the streaming video
        /// </summary>
        /// <param name="textID">textID</param>
        /// <param name="textProp">modified parameters required for text rendering in xml string format</param>
        /// <returns> TRESULT.S_OK for success </returns>
        public TRESULT ModifyText(UInt32 textID, TextProperty textProp)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to remove display text
        /// </summary>
        /// <param name="textID">the textID returned from renderer when drawing the text </param>
        /// <returns> TRESULT.S_OK for success </returns>
        public TRESULT RemoveText(UInt32 textID)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to enable/disable Display Text Overlay
        /// </summary>
        /// <param name="bEnable"> Enable OSD option </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT TextOverlay(bool bEnable)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to enable/disable rendering time stamp
        /// </summary>
        /// <param name="bRenderTimeStamp"> Enable OSD option </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT RenderTimeStamp(bool bRenderTimeStamp)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to represent display with selected Aspect ratio Type
        /// </summary>
        /// <param name="iAspectRatio"> AspectRatio Type</param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectaRatioType)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Method to suspend or resume rendering
        /// </summary>
        /// <param name="bSuspend"> suspend flag </param>
        /// <returns> TRESULT.S_OK for success</returns>
        public TRESULT SuspendRendering(bool bSuspend)
        {
            Debug.WriteLine("Inside Suspend Rendering");
            try
            {
                TRESULT res = TRESULT.S_OK;
                // Without a stream there is nothing to suspend, and S_OK is returned.
                if (mVideoStream != null)
                {
                    res = mVideoStream.SuspendRendering(bSuspend);
                }
                return res;
            }
            catch (Exception ex)
            {
                Log("SuspendRendering", TRINITY_LOG_TYPE.Exception, ex.ToString());
                return TRESULT.E_FAIL;
            }
        }

        /// <summary>
        /// Stream Event Handler function
        /// </summary>
        /// <param name="EventMsg"> Stream Error and Notify event message in xml string format </param>
        public void OnStreamEventHandler(string EventMsg)
        {
            try
            {
                RenderingEventMsg eventMsg = TrinityXmlSerializeHelper.DeserializeXmlString(EventMsg, typeof(RenderingEventMsg)) as RenderingEventMsg;

                // Both flags are reset on every event. Any later event that is not an error, or a
                // message that does not parse, clears an earlier error state.
                mErrorOccured = false;
                mRecoverableErrorOccurred = false;
                if (eventMsg != null && eventMsg.type == RenderingEventTypes.eError)
                {
                    mErrorOccured = true;
                    // This flag decides whether StartRendering calls StartStreaming again or
                    // switches back to live.
                    mRecoverableErrorOccurred = eventMsg.IsRecoverable;
                }

                // Events reach subscribers only once StreamUniqueIDSpecified is set. Before that,
                // the error flags above are still updated but nothing is raised.
                if (mStreamUniqueIDSpecified == true && OnRMRendererEvent != null)
                {
                    // The source identity is replaced with this renderer's camera address, master
                    // device id and unique key, so subscribers see the camera rather than the
                    // stream's own ids.
                    eventMsg.sourceID = (uint)mAddress;
                    eventMsg.sourceParentID = (uint)mMasterID;

                    eventMsg.eventParam1 = mUniqueKey;
                    // The re-serialized XML replaces the original text in EventMsg, and that text
                    // is what gets forwarded.
                    TrinityXmlSerializeHelper.SerializeToXmlString(eventMsg, ref EventMsg);
                    OnRMRendererEvent(EventMsg);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are kept here so the stream that raised the event never sees them.
                Log("OnStreamEventHandler", TRINITY_LOG_TYPE.Exception, ex.ToString());
            }
        }

        /// <summary>
        /// Method to log the trace information
        /// </summary>
        /// <param name="functionName"> Name of the calling function </param>
        /// <param name="logType"> Log type </param>
        /// <param name="logMessage"> Log message </param>
        private void Log(string functionName, TRINITY_LOG_TYPE logType, string logMessage)
        {
            if (mLogger != null)
            {
                mLogger.Log(functionName, logType, logMessage);
            }
            else
            {
                // Used once Cleanup has released the logger. Debugger.Log delivers the message, at
                // level 5, only to an attached debugger.
                Debugger.Log(5, "In class - Camera renderer ", "Exception raised in Funtion - " + functionName + "\n LogType - " + logType + "\n Message - " + logMessage);
            }
        }
        /// <summary>
        /// Turns frame-rate control on the rendering adapter on or off and sends the matching rate
        /// to the stream. When enabled it uses the stored maximum m_nMaxFps; when disabled it
        /// always returns to 30 fps. Without the out-of-process adapter it returns E_POINTER. With
        /// a stream, the result is that of ChangeBitRate, but the adapter limit and m_nCurrentFps
        /// are set whatever the stream answers.
        /// </summary>
        public TRESULT EnableFpsControl(bool bFpsControlFlag)
        {
            lock (m_lockForThisObj)
            {
                TRESULT res = TRESULT.S_OK;
                ushort nMaxFps = 30*60;
                try
                {
                    res = TRESULT.S_OK;
                    // 1800 is 30 fps in the stream's units of frames per second times 60, the rate
                    // used when control is switched off.
                    nMaxFps = 1800;
                    if (m_RendererAdapter != null)
                    {
                        m_RendererAdapter.EnableFpsControl(Convert.ToInt32(bFpsControlFlag));
                        // toggle the bitrate //
                        if (bFpsControlFlag == true)
                        {
                            // With the default maximum of 30 this gives 1800. A maximum of 20 set
                            // through SetMaxFps gives 1200, and the adapter then gets 20.
                            nMaxFps = Convert.ToUInt16(m_nMaxFps * 60);
                        }
                        m_bitRateMaxFps.frameRate = Convert.ToUInt32(nMaxFps);
                        string strBitRate = "";
                        TrinityXmlSerializeHelper.SerializeToXmlString(m_bitRateMaxFps, ref strBitRate);
                        if (mVideoStream != null)
                        {
                            res = TRESULT.E_POINTER;
                            res = mVideoStream.ChangeBitRate(strBitRate);
                        }
                        // Dividing back by 60 gives the adapter plain frames per second, e.g. 1800
                        // / 60 = 30.
                        m_RendererAdapter.SetMaxFps(Convert.ToUInt16(nMaxFps / 60));
                        m_nCurrentFps = Convert.ToUInt16(nMaxFps / 60);
                    }
                    else
                    {
                        Log("EnableFpsControl", TRINITY_LOG_TYPE.Error, "m_RendererAdapter = null,Failed to Enable Fps Control");
                        res = TRESULT.E_POINTER;
                    }
                    return res;
                }
                catch (Exception ex)
                {
                    Log("EnableFpsControl", TRINITY_LOG_TYPE.Exception, ex.Message);
                    return TRESULT.E_FAIL;
                }
            }
        }
        /// <summary>
        /// Sets the frame-rate ceiling for both the video stream and the rendering adapter, under
        /// the instance lock. Only the out-of-process branch of Initialize creates the adapter;
        /// without it this returns E_POINTER and leaves the stream alone.
        /// </summary>
        public TRESULT SetMaxFps(ushort nMaxFps)
        {

            lock (m_lockForThisObj)
            {
                TRESULT res = TRESULT.S_OK;
                try
                {
                    res = TRESULT.S_OK;
                    if (m_RendererAdapter != null)
                    {
                        // The stream's bit-rate frameRate holds frames per second times 60, so a
                        // request of 15 fps becomes 900. The product is an int converted to
                        // ushort, so any request above 1092 fps (1093 × 60 = 65580) throws
                        // OverflowException here. That is outside the inner try, so the method
                        // returns E_FAIL with nothing changed.
                        m_bitRateMaxFps.frameRate = Convert.ToUInt16(nMaxFps * 60);
                        try
                        {
                            ushort nTempMaxFps = 1800;
                            // Zero and anything above 1800 (30 fps) are clamped to 1800, so
                            // SetMaxFps(0) and SetMaxFps(50) both end at 30 fps. Only 1 to 30 fps
                            // pass through unchanged.
                            if (m_bitRateMaxFps.frameRate > Convert.ToUInt32(nTempMaxFps) || m_bitRateMaxFps.frameRate == 0)
                            {
                                m_bitRateMaxFps.frameRate = Convert.ToUInt32(nTempMaxFps);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log("SetMaxFps", TRINITY_LOG_TYPE.Exception, "#### Exception in setting fps. " + ex.Message);
                        }
                        string strBitRate = "";
                        TrinityXmlSerializeHelper.SerializeToXmlString(m_bitRateMaxFps, ref strBitRate);
                        if (mVideoStream != null)
                        {
                            res = TRESULT.E_POINTER;
                            res = mVideoStream.ChangeBitRate(strBitRate);
                            // The current rate follows only a bit-rate change the stream accepted.
                            // The adapter limit and m_nMaxFps below are updated even when the
                            // stream refuses, and the returned code is the stream's result.
                            if (res == TRESULT.S_OK)
                            {
                                m_nCurrentFps = Convert.ToUInt16(m_bitRateMaxFps.frameRate / 60);
                            }
                        }
                        m_RendererAdapter.SetMaxFps(Convert.ToUInt16(m_bitRateMaxFps.frameRate / 60));
                        m_nMaxFps = Convert.ToUInt16(m_bitRateMaxFps.frameRate / 60);
                    }
                    else
                    {
                        Log("SetMaxFps", TRINITY_LOG_TYPE.Error, "m_RendererAdapter = null,Failed to Set MaxFps");
                        res = TRESULT.E_POINTER;
                    }
                    return res;
                }
                catch (Exception ex)
                {
                    Log("SetMaxFps", TRINITY_LOG_TYPE.Exception, ex.Message);
                    return TRESULT.E_FAIL;
                }
            }
        }
        public TRESULT EnableDiagnosticMode(bool bDiagnosticMode)
        {
            return TRESULT.E_NOTIMPL;
        }
        public TRESULT MuteAudio(bool bToggle)
        {
            return TRESULT.E_NOTIMPL;
        }
        public TRESULT SetVolume(int iVolume)
        {
            return TRESULT.E_NOTIMPL;
        }

        /// <summary>
        /// Annotation options are accepted and ignored.
        /// </summary>
        public void ChangeAnnotationOption(AnnotationOSDOption textDisplayFlags)
        {

        }

        /// <summary>
        /// Explicit implementation, reachable only through an IRMRenderer2 reference.
        /// </summary>
        StreamDeviceKey IRMRenderer2.RefID
        {
            get
            {
                return _RefID;
            }
            set
            {
                _RefID = value;
            }
        }
    }
}
