using System;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;

#region Trinity Namespaces
using Trinity.Common.Types;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Utilities;
using Trinity.ServiceAgent;
using Trinity.ServiceAgent.Types.XML;
using TrinityRenderingAdapterLib;
using Trinity.Runtime.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Rendering.Device;
#endregion

namespace Trinity.Services.RenderingManager
{
    //******************************************************************************************************
    // File     : DeviceRenderer.cs
    // Contents : Contains Device Renderer Class
    //******************************************************************************************************

    [ComDefaultInterface(typeof(IRMRenderer))]
    class DeviceRenderer : IRMRenderer3, IRMRenderer2, IRMRenderer
    {
        #region Member Variables

        /// <summary>
        /// COM rendering adapter created in Initialize; it draws into the display window and
        /// supplies the stream sink and renderer initializer given to the stream. Cleanup tears it
        /// down and releases it with FinalReleaseComObject. Display operations check it first and
        /// return TR_INVALID_ARG while it is null.
        /// </summary>
        private ITrinityRenderingAdapter m_RendererAdapter;
        /// <summary>
        /// Stream passed into Initialize; this renderer subscribes to its events and gives it
        /// m_RendererID. Playback operations forward to it and return TR_INVALID_ARG while it is
        /// null, so none of them work before Initialize or after Cleanup.
        /// </summary>
        private IVideoStream m_VideoStream;
        /// <summary>
        /// Gate for the CPU throttle handler: even while the handler is subscribed,
        /// OnPerformanceMonitoringEvent changes nothing unless this is true. Only EnableFpsControl
        /// sets it.
        /// </summary>
        bool m_bEnableFpsControl;
        /// <summary>
        /// Frames per second most recently accepted by the stream; the throttle handler returns
        /// early when a suggestion equals it, so a run of identical suggestions leads to no further
        /// calls.
        /// </summary>
        UInt16 m_nCurrentFps;
        /// <summary>
        /// Cap in frames per second for throttle suggestions: 30 after Initialize, replaced by
        /// SetMaxFps, and zero before Initialize, which the handler's cap check treats as no cap at
        /// all.
        /// </summary>
        UInt16 m_nMaxFps;
        /// <summary>
        /// Countdown used after a failed stream bitrate change: set to 20 on failure, decremented
        /// by each later throttle event, and the stream is tried again only once it is back at
        /// zero.
        /// </summary>
        int m_SkipFrames;
        uint m_RendererID;
        /// <summary>
        /// Annotation overlay, created in Initialize only when analytics is enabled in the init
        /// parameters; the retrieval-mode setter, Pause and ChangeAnnotationOption pause or resume
        /// it, and each of them checks it for null first.
        /// </summary>
        AnnotationRenderer mAnnotationRenderer;
        uint m_DeviceID;
        /// <summary>
        /// Device type and address given to Initialize; together with the video source they label
        /// each image returned by GetCurrentFrame.
        /// </summary>
        string m_DeviceType;
        string m_DeviceAddress;
        /// <summary>
        /// Reused container whose frameRate is serialized to XML and sent to the stream as a
        /// bitrate change. frameRate holds frames per second times 60, so 30 fps is 1800 and 25 fps
        /// is 1500, and the code divides by 60 to get fps back.
        /// </summary>
        BitRate m_bitRateMaxFps = new BitRate();
        /// <summary>
        /// Parsed init parameters from Initialize; VideoSource, GetCurrentFrame,
        /// ChangeAnnotationOption and GetInitializeParameters read them later and expect Initialize
        /// to have set this field.
        /// </summary>
        DeviceRendererInitParameters m_InitParams;
        ClipRendererCapabilities m_Capabilities;
        /// <summary>
        /// Backing field of the m_RetrievalMode property, starting as live. Assign through the
        /// property instead, so the annotation overlay is paused or resumed along with the mode.
        /// </summary>
        RetrievalMode CurrentRetrievalMode = RetrievalMode.RETRIEVAL_MODE_LIVE;
        /// <summary>
        /// Cached paused state returned by IsPaused. It is refreshed from the stream after most
        /// playback calls, set directly by Pause and Live, and forced to true by
        /// UnregisterForThrottling, which also makes the throttle handler ignore CPU events.
        /// </summary>
        bool m_bPaused;
        /// <summary>
        /// Last error detail; the catch blocks pass it by reference to ExceptionFormatter.Format,
        /// and GetLastErrorInfo returns it or serializes it to XML.
        /// </summary>
        TrinityErrorInfo m_xmlObjLastErrorInfo = new TrinityErrorInfo();
        /// <summary>
        /// The one lock for stream, adapter, overlay and fps state. Most public operations and the
        /// throttle handler hold it, so calls from different threads take effect one at a time.
        /// </summary>
        object m_lockForThisObj = new object();
        /// <summary>
        /// Created in the constructor and set to null by Cleanup; Log checks it, so log calls made
        /// after cleanup are dropped.
        /// </summary>
        ITrinityLogger m_Logger;
        /// <summary>
        /// Backing store for the explicit IRMRenderer2.RefID property; no other member reads or
        /// writes it.
        /// </summary>
        StreamDeviceKey _RefID;

        #endregion

        #region Properties

        /// <summary>
        /// RendererID and DeviceID are set once in the constructor; RendererID is also handed to
        /// the stream in Initialize so the stream knows which renderer it feeds.
        /// </summary>
        public uint RendererID
        {
            get
            {
                return m_RendererID;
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
        /// Returns the configured video source converted to int, or -1 when the init parameters
        /// hold no open-retrieval block. m_InitParams itself is dereferenced, so this expects
        /// Initialize to have run.
        /// </summary>
        public int VideoSource
        {
            get
            {
                if (m_InitParams.openRetrievalStreamParameters != null)
                {
                    return Convert.ToInt32(m_InitParams.openRetrievalStreamParameters.videoSource);
                }
                return -1;
            }
        }

        /// <summary>
        /// The setter has a side effect on the annotation overlay: switching to live resumes it and
        /// any other mode pauses it. Overlay failures are logged and swallowed, so assigning a mode
        /// never throws from here.
        /// </summary>
        public RetrievalMode m_RetrievalMode
        {
            get
            {
                return CurrentRetrievalMode;
            }
            set
            {
                // The new mode is stored before the overlay is touched, so the mode change stands
                // even when PauseAnnotation throws.
                CurrentRetrievalMode = value;
                if (mAnnotationRenderer != null)
                {
                    if (CurrentRetrievalMode == RetrievalMode.RETRIEVAL_MODE_LIVE)
                    {
                        try
                        {
                            mAnnotationRenderer.PauseAnnotation(false);
                        }
                        catch (Exception)
                        {
                            Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to PauseAnnotation");
                        }
                    }
                    else
                    {
                        try
                        {
                            mAnnotationRenderer.PauseAnnotation(true);
                        }
                        catch (Exception)
                        {
                            Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to PauseAnnotation");
                        }
                    }
                }
            }
        }

        #endregion

        #region ctor - dtor

        //Ctor
        //Create Logger
        public DeviceRenderer(uint RendererID, uint DeviceID)
        {
            m_RendererID = RendererID;
            m_DeviceID = DeviceID;
            // The logger exists from construction on, so Log works before Initialize; after
            // Cleanup nulls it, Log does nothing.
            m_Logger = new TrinityLogger();
            m_Logger.Initialize(this.ToString());
            // Fps control starts off, and the CPU event is not subscribed until
            // EnableFpsControl(true) is called.
            m_bEnableFpsControl = false;
        }

        //Dtor
        ~DeviceRenderer()
        {
            // The finalizer runs the same teardown as Cleanup(). Each resource is released behind
            // a null check and then nulled, so an object that was already cleaned up passes
            // through without releasing anything twice.
            Cleanup();
        }

        #endregion

        #region MemberMethods

        #region Base Class Implementation

        /// <summary>
        /// Detaches the throttle handler from RenderingLoadManager and marks the renderer paused,
        /// so an event already on its way returns at the handler's first check. Exceptions are
        /// logged rather than thrown, which lets both Cleanup overloads call this first without a
        /// guard.
        /// </summary>
        public void UnregisterForThrottling()
        {
            try
            {
                // Removal uses a new delegate for the same instance and method; delegate removal
                // matches on target and method, so this removes the handler added in
                // EnableFpsControl.
                RenderingLoadManager.PerformanceMonitoringEvent -= new HandlerForCPUMonitoring(OnPerformanceMonitoringEvent);
                Log("UnregisterForThrottling", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Unregistering For Throttling");
                lock (m_lockForThisObj)
                {
                    // After this, IsPaused reports true and the throttle handler stops changing
                    // fps, even if the stream itself is still running.
                    m_bPaused = true;
                }
                Log("UnregisterForThrottling", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Unregistered For Throttling");
            }
            catch (Exception ex)
            {
                Log("UnregisterForThrottling", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Exception :" + ex.Message);
            }
        }

        //Cleanup all member variables
        public void Cleanup()
        {
            // Throttling is detached before any resource is released, so CPU events stop driving
            // fps changes while the stream and adapter are being torn down.
            UnregisterForThrottling();
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream != null)
                    {
                        // Unsubscribing before the stream is cleaned up means events raised during
                        // the stream's teardown no longer reach OnRMRendererEvent subscribers.
                        m_VideoStream.OnStreamEventHandler -= new OnStreamEvents(OnStreamEventHandler);
                        /* Once the stream is closed. It will termimate the device component */
                        m_VideoStream.Cleanup();
                        m_VideoStream = null;
                    }
                    if (mAnnotationRenderer != null)
                    {
                        // The overlay, which Initialize gave the adapter's stream sink, is cleaned
                        // up before the adapter is torn down.
                        mAnnotationRenderer.Cleanup();
                        mAnnotationRenderer = null;
                    }
                    if (m_RendererAdapter != null)
                    {
                        m_RendererAdapter.TearDown();
                        // FinalReleaseComObject drops the runtime callable wrapper's reference
                        // count to zero, so the native adapter is released now instead of whenever
                        // the wrapper is collected.
                        Marshal.FinalReleaseComObject(m_RendererAdapter);
                        m_RendererAdapter = null;
                    }
                    if (m_Logger != null)
                    {
                        // The logger is released last so that UnregisterForThrottling, which runs
                        // first, can still write its log lines.
                        m_Logger.Cleanup();
                        m_Logger = null;
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the teardown at the failing step; the resources after it
                    // in the sequence keep their references, and the error is recorded with
                    // TR_OUTOFMEMORY instead of being thrown.
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Cleanup", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                }
            }
        }

        /// <summary>
        /// Same teardown as Cleanup(), except that the stream is returned through the device's
        /// CloseStream instead of its own Cleanup. With a null device the stream reference and its
        /// event subscription are left as they are, while the overlay, adapter and logger are still
        /// released. Here the try also encloses the lock.
        /// </summary>
        public void Cleanup(IVideoDevice device)
        {
            try
            {
                UnregisterForThrottling();
                lock (m_lockForThisObj)
                {
                    if ((m_VideoStream != null) && (device != null))
                    {
                        m_VideoStream.OnStreamEventHandler -= new OnStreamEvents(OnStreamEventHandler);
                        // CloseStream receives the field by reference; the field is set to null
                        // afterwards whatever the device left in it.
                        device.CloseStream(ref m_VideoStream);
                        m_VideoStream = null;
                    }
                    if (mAnnotationRenderer != null)
                    {
                        mAnnotationRenderer.Cleanup();
                        mAnnotationRenderer = null;
                    }
                    if (m_RendererAdapter != null)
                    {
                        m_RendererAdapter.TearDown();
                        Marshal.FinalReleaseComObject(m_RendererAdapter);
                        m_RendererAdapter = null;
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
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Cleanup", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
            }
        }

        //Initialize Member Variables To Default Value
        public TRESULT Initialize(ref IVideoStream VideoStream, string rendererInitializeParameters, string DeviceType, string DeviceAddress)
        {
            Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside Initialize");
            TRESULT tResult = TRESULT.TR_OK;
            // All setup happens under the lock in this order: parse parameters, attach the stream,
            // create and initialize the adapter, give the adapter's sink and renderer initializer
            // to the stream, then copy mode and pause state from the stream. An early return
            // leaves the steps already done in place, for Cleanup to release.
            lock (m_lockForThisObj)
            {
                try
                {
                    m_DeviceType = DeviceType;
                    m_DeviceAddress = DeviceAddress;
                    // The XML string is deserialized into DeviceRendererInitParameters; a
                    // malformed string throws and reaches the catch at the end, which rethrows it.
                    m_InitParams = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));
                    // If open-retrieval parameters exist but carry no bitrate, a frame rate of
                    // 1800 is filled in, which is 30 fps at the fps-times-60 scale and matches the
                    // fps defaults set just below.
                    if (m_InitParams.openRetrievalStreamParameters != null && m_InitParams.openRetrievalStreamParameters.bitRate == null)
                    {
                        m_InitParams.openRetrievalStreamParameters.bitRate = new BitRate();
                        m_InitParams.openRetrievalStreamParameters.bitRate.frameRate = 1800;
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "##### Bitrate is null ");
                    }
                    // Both fps values start at 30; EnableFpsControl scales m_nMaxFps by 60, and
                    // the throttle handler compares its suggestions with m_nCurrentFps.
                    m_nMaxFps = 30;
                    m_nCurrentFps = 30;
                    // A null stream ends Initialize with TR_NO_INTERFACE before anything is
                    // subscribed or created.
                    if (VideoStream == null)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to Initialize: ITrinityVideoStream object is NULL");
                        return TRESULT.TR_NO_INTERFACE;
                    }
                    m_VideoStream = VideoStream;
                    // The stream is tagged with this renderer's ID, and its events are routed
                    // through OnStreamEventHandler to OnRMRendererEvent subscribers.
                    m_VideoStream.SetRendererID(m_RendererID);
                    m_VideoStream.OnStreamEventHandler += new OnStreamEvents(OnStreamEventHandler);
                    m_RendererAdapter = new TrinityRenderingAdapterClass();
                    if (m_RendererAdapter == null)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to load Rendering Adapter");
                        return TRESULT.TR_RENDERING_ADAPTER_INIT_FAILED;
                    }
                    // Dewarp settings come straight from the init parameters; the dewarp type is
                    // converted to int for the adapter struct.
                    _DewarpParameters dewarpParam = new _DewarpParameters();
                    dewarpParam.nType = Convert.ToInt32(m_InitParams.DewarpType);
                    dewarpParam.nCamPos = m_InitParams.CamPos;
                    dewarpParam.nViewType = m_InitParams.ViewType;
                    dewarpParam.RPL = m_InitParams.LensID;
                    // Quad values are filled in only when the flag is set; otherwise QuadValues
                    // keeps the default of the newly created struct.
                    if (m_InitParams.HasQuadPTZValues)
                    {

                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, "HasQuadPTZValues is enabled");
                        dewarpParam.bHasQuadValues = Convert.ToInt32(m_InitParams.HasQuadPTZValues);
                        dewarpParam.QuadValues = new _QuadModePTZValues();
                        // A non-empty QuadPTZValues string is parsed as QuadModePTZValues, the XML
                        // shape SaveQuadPTZValues produces, so saved views come back on the next
                        // Initialize. If parsing yields null, the new struct is passed on with its
                        // default values.
                        if (m_InitParams.QuadPTZValues != null && m_InitParams.QuadPTZValues.Length > 0)
                        {
                            QuadModePTZValues quadParams = (QuadModePTZValues)TrinityXmlSerializeHelper.DeserializeXmlString(m_InitParams.QuadPTZValues, typeof(QuadModePTZValues));
                            if (quadParams != null)
                            {
                                dewarpParam.QuadValues.pan1 = quadParams.Pan1;
                                dewarpParam.QuadValues.pan2 = quadParams.Pan2;
                                dewarpParam.QuadValues.pan3 = quadParams.Pan3;
                                dewarpParam.QuadValues.pan4 = quadParams.Pan4;
                                dewarpParam.QuadValues.tilt1 = quadParams.Tilt1;
                                dewarpParam.QuadValues.tilt2 = quadParams.Tilt2;
                                dewarpParam.QuadValues.tilt3 = quadParams.Tilt3;
                                dewarpParam.QuadValues.tilt4 = quadParams.Tilt4;
                                dewarpParam.QuadValues.zoom1 = quadParams.Zoom1;
                                dewarpParam.QuadValues.zoom2 = quadParams.Zoom2;
                                dewarpParam.QuadValues.zoom3 = quadParams.Zoom3;
                                dewarpParam.QuadValues.zoom4 = quadParams.Zoom4;
                                Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, "immervision ::loaded saved quad ptz coordinates");
                            }
                        }
                        else
                        {
                            // With no saved values every one of the four views starts at pan 0,
                            // tilt 0 and zoom 180.
                            dewarpParam.QuadValues.pan1 = 0;
                            dewarpParam.QuadValues.pan2 = 0;
                            dewarpParam.QuadValues.pan3 = 0;
                            dewarpParam.QuadValues.pan4 = 0;
                            dewarpParam.QuadValues.tilt1 = 0;
                            dewarpParam.QuadValues.tilt2 = 0;
                            dewarpParam.QuadValues.tilt3 = 0;
                            dewarpParam.QuadValues.tilt4 = 0;
                            dewarpParam.QuadValues.zoom1 = 180;
                            dewarpParam.QuadValues.zoom2 = 180;
                            dewarpParam.QuadValues.zoom3 = 180;
                            dewarpParam.QuadValues.zoom4 = 180;
                        }
                    }
                    // The adapter is initialized with the window handle, rendering option, colour
                    // correction option and dewarp settings; a false result ends Initialize with
                    // TR_RENDERING_ADAPTER_INIT_FAILED.
                    bool bRet = m_RendererAdapter.Initialize2(Convert.ToUInt32(m_InitParams.displayWindowHandle), m_InitParams.renderingOption, Convert.ToInt32(m_InitParams.colorCorrectionOption), dewarpParam);
                    if (!bRet)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to initialize Rendering Adapter");
                        return TRESULT.TR_RENDERING_ADAPTER_INIT_FAILED;
                    }
                    //******* Stream *********
                    IStreamSink StreamSink = null;
                    // The adapter supplies the sink that the stream writes into; SetStreamSink
                    // links the two, and a failure code from it is returned unchanged.
                    m_RendererAdapter.GetStreamSink(ref StreamSink);
                    if (StreamSink == null)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to Get Stream Sink Interface object");
                        return TRESULT.TR_RENDERING_ADAPTER_INIT_FAILED;
                    }
                    tResult = m_VideoStream.SetStreamSink(ref StreamSink);
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to Set Stream Sink ");
                        return tResult;
                    }
                    //End Stream

                    // *************  Start Annotation Rnder **************

                    if ((m_InitParams.AnnotationInitParams != null) && (m_InitParams.AnnotationInitParams.IsAnalyticsEnabled))
                    {
                        // The overlay is created only once and reused if it already exists; it
                        // gets the same stream sink as the stream. An error while initializing it
                        // is logged and Initialize carries on without failing.
                        if (mAnnotationRenderer == null)
                        {
                            mAnnotationRenderer = new AnnotationRenderer();
                        }
                        try
                        {
                            mAnnotationRenderer.Initialize(StreamSink, m_InitParams);
                        }
                        catch (Exception ex)
                        {
                            Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to Set AnnotationRenderer Initializer : " + ex.Message);
                        }
                    }

                    //************  End Annotation Render **************
                    IRendererInitializer RenderInit = null;
                    // The renderer initializer is handed to the stream after the sink; a null
                    // initializer or a failing SetRendererInitializer ends Initialize with an
                    // error code.
                    m_RendererAdapter.GetRenderingInitializer(ref RenderInit);
                    if (RenderInit == null)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to Get Renderer Initializer Interface object");
                        return TRESULT.TR_RENDERING_ADAPTER_INIT_FAILED;
                    }
                    tResult = m_VideoStream.SetRendererInitializer(ref RenderInit);
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to Set Renderer Initializer");
                        return tResult;
                    }

                    // Assigned through the property, so the overlay is paused or resumed to match
                    // the mode the stream reports; the paused flag is copied from the stream as
                    // well.
                    m_RetrievalMode = m_VideoStream.GetCurrentRetrievalMode();
                    m_bPaused = m_VideoStream.IsPaused();
                    return tResult;
                }
                catch (Exception ex)
                {
                    // Unlike most methods here, Initialize logs an unexpected exception and
                    // rethrows it, instead of recording last-error info and returning
                    // TR_OUTOFMEMORY.
                    Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    throw ex;
                }
            }
        }

        #endregion

        #region Internal

        /// <summary>
        /// Converts the public PTZ configuration into the adapter struct. A NORMALRECT operation
        /// turns corner coordinates into origin plus size: left 0.2, right 0.7, top 0.1, bottom 0.4
        /// become fLeft 0.2, fTop 0.1, fWidth 0.5, fHeight 0.3. For other operations the rectangle
        /// keeps its default.
        /// </summary>
        internal _DigitalPTZConfiguration FormatPTZParams(Trinity.Common.Types.DigitalPTZConfiguration ptzParams)
        {
            try
            {
                _DigitalPTZConfiguration internalPTZParams = new _DigitalPTZConfiguration();

                internalPTZParams.ptzOperation = ptzParams.ptzOperation;
                if (ptzParams.ptzOperation == Trinity.Common.Types.enumPTZOperation.CD_PTZ_NORMALRECT)
                {
                    internalPTZParams.normalizedRect = new _NormalizedRect();
                    internalPTZParams.normalizedRect.fLeft = (float)ptzParams.normalizedRect.left;
                    internalPTZParams.normalizedRect.fTop = (float)ptzParams.normalizedRect.top;
                    internalPTZParams.normalizedRect.fHeight = (float)(ptzParams.normalizedRect.bottom - ptzParams.normalizedRect.top);
                    internalPTZParams.normalizedRect.fWidth = (float)(ptzParams.normalizedRect.right - ptzParams.normalizedRect.left);
                }
                // Speed is copied for every operation type; exceptions are rethrown to
                // PerformDigitalPTZ, which records them.
                internalPTZParams.nSpeed = (int)ptzParams.nSpeed;
                return internalPTZParams;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deserializes the colour correction XML and copies it into the adapter struct, turning
        /// booleans into 1 or 0 for blur, sharpen, deinterlace, enable and reset. An ROI given as
        /// corners becomes origin plus size in the same way as the PTZ rectangle; without an ROI,
        /// RoiRect keeps its default.
        /// </summary>
        internal _ColorCorrection FormatColorCorrectionParams(string strColorParams)
        {
            try
            {
                ColorCorrectionParameters ccParams = (ColorCorrectionParameters)TrinityXmlSerializeHelper.DeserializeXmlString(strColorParams, typeof(ColorCorrectionParameters));
                _ColorCorrection internalCCParams = new _ColorCorrection();

                internalCCParams.bBlur = Convert.ToInt32(ccParams.blur);
                internalCCParams.bSharpness = Convert.ToInt32(ccParams.sharpen);
                internalCCParams.nBrightness = (float)ccParams.brightness;
                internalCCParams.nContrast = (float)ccParams.contrast;
                internalCCParams.nHue = ccParams.hue;
                internalCCParams.nSaturation = (float)ccParams.saturation;
                internalCCParams.bDeinterlacingFlag = Convert.ToInt32(ccParams.deinterlace);
                internalCCParams.nDeinterOption = ccParams.deinterlaceType;
                if (ccParams.ROI != null)
                {
                    internalCCParams.RoiRect = new _NormalizedRect();
                    internalCCParams.RoiRect.fLeft = ccParams.ROI.fLeft;
                    internalCCParams.RoiRect.fTop = ccParams.ROI.fTop;
                    internalCCParams.RoiRect.fHeight = ccParams.ROI.fBottom - ccParams.ROI.fTop;
                    internalCCParams.RoiRect.fWidth = ccParams.ROI.fRight - ccParams.ROI.fLeft;
                }
                internalCCParams.bEnable = Convert.ToInt32(ccParams.enable);
                internalCCParams.bReset = Convert.ToInt32(ccParams.reset);
                return internalCCParams;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Every log call in this class goes through here, so after Cleanup has nulled the logger
        /// all logging is skipped.
        /// </summary>
        internal void Log(string strFunName, TRINITY_LOG_TYPE sLogType, string strLogMsg)
        {
            if (m_Logger != null)
                m_Logger.Log(strFunName, sLogType, strLogMsg);
        }

        #endregion

        #region IRMRenderer Implementation

        /// <summary>
        /// Serializes the last error detail into LastErrorInfo; returns false if the detail is
        /// null, if serialization fails, or if it throws.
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
                Log("GetLastErrorInfo", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the stored error object itself, not a copy; the null check gives the same result
        /// as returning the field directly.
        /// </summary>
        public TrinityErrorInfo GetLastErrorInfo()
        {
            if (m_xmlObjLastErrorInfo != null)
                return m_xmlObjLastErrorInfo;
            return null;
        }

        /// <summary>
        /// Returns the same value as the RendererID property.
        /// </summary>
        public UInt32 GetID()
        {
            return m_RendererID;
        }

        /// <summary>
        /// Serializes the parsed init parameters back to XML, including any bitrate Initialize
        /// filled in. Before Initialize, or if serialization fails, it returns TR_INVALID_ARG. It
        /// does not take the lock.
        /// </summary>
        public TRESULT GetInitializeParameters(ref string initializeParameters)
        {
            Log("GetInitializeParameters", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside GetInitializeParameters");
            TRESULT tResult = TRESULT.TR_OK;
            try
            {
                if (m_InitParams == null)
                {
                    Log("GetInitializeParameters", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Initialize Parameters not available");
                    tResult = TRESULT.TR_INVALID_ARG;
                    return tResult;
                }
                bool bRet = TrinityXmlSerializeHelper.SerializeToXmlString(m_InitParams, ref initializeParameters);
                if (!bRet)
                {
                    Log("GetInitializeParameters", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "TrinityXmlSerializeHelper Failed to Serialize Init Params");
                    tResult = TRESULT.TR_INVALID_ARG;
                }
                return tResult;
            }
            catch (Exception ex)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetInitializeParameters", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                Log("GetInitializeParameters", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                return TRESULT.TR_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Builds a capabilities XML under the lock. The stream gets the first chance to answer in
        /// full; failing that, stream capabilities and adapter flags are combined into a
        /// DeviceRenderingCapabilities document.
        /// </summary>
        public TRESULT GetCapabilities(ref string strCapabilities)
        {
            Log("GetCapabilities", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside GetCapabilities");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    DeviceRenderingCapabilities deviceRenderingCapabilities = new DeviceRenderingCapabilities();
                    if (m_VideoStream != null)
                    {
                        string strXmlCapabilites = null;
                        // If the stream answers GetAllCapabilities with TR_OK and a non-null
                        // string, that string is returned as is and no adapter flags are added.
                        tResult = m_VideoStream.CustomFn("GetAllCapabilities", ref strCapabilities);
                        if (tResult == TRESULT.TR_OK && strCapabilities != null)
                            return TRESULT.TR_OK;

                        // Fallback path: any text CustomFn wrote into strCapabilities is
                        // overwritten by the serialization at the end.
                        tResult = m_VideoStream.GetCapabilities(ref strXmlCapabilites);
                        if (tResult != TRESULT.TR_OK)
                        {
                            Log("GetCapabilities", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to get Stream Capabilities");
                        }
                        else
                        {
                            deviceRenderingCapabilities.videoStreamCapabilities = (streamCapabilities)TrinityXmlSerializeHelper.DeserializeXmlString(strXmlCapabilites, typeof(streamCapabilities));
                        }

                    }
                    if (m_RendererAdapter != null)
                    {
                        // Adapter flags are integers, and Convert.ToBoolean turns any non-zero
                        // value into true; audio rendering is reported as unsupported whatever the
                        // adapter says.
                        _AdapterCapabilities AdapterCaps = new _AdapterCapabilities();
                        m_RendererAdapter.GetAdapterCapabilities(ref AdapterCaps);

                        // Renderer Specific Caps
                        deviceRenderingCapabilities.supportAudioRendering = false;
                        deviceRenderingCapabilities.supportDigitalPTZ = Convert.ToBoolean(AdapterCaps.bPTZ);
                        deviceRenderingCapabilities.supportImageCapture = Convert.ToBoolean(AdapterCaps.bImageCapture);
                        deviceRenderingCapabilities.supportTextoverlay = Convert.ToBoolean(AdapterCaps.bTextoverlay);
                        deviceRenderingCapabilities.supportAspectRatio = Convert.ToBoolean(AdapterCaps.bAspectRatio);
                        deviceRenderingCapabilities.supportBlur = Convert.ToBoolean(AdapterCaps.bBlur);
                        deviceRenderingCapabilities.supportBrightness = Convert.ToBoolean(AdapterCaps.bBrightness);
                        deviceRenderingCapabilities.supportContrast = Convert.ToBoolean(AdapterCaps.bContrast);
                        deviceRenderingCapabilities.supportDeinterlacing = Convert.ToBoolean(AdapterCaps.bDeinterlacing);
                        deviceRenderingCapabilities.supportFlip = Convert.ToBoolean(AdapterCaps.bFlip);
                        deviceRenderingCapabilities.supportHue = Convert.ToBoolean(AdapterCaps.bHue);
                        deviceRenderingCapabilities.supportMirror = Convert.ToBoolean(AdapterCaps.bMirror);
                        deviceRenderingCapabilities.supportOriginalsize = Convert.ToBoolean(AdapterCaps.bOriginalsize);
                        deviceRenderingCapabilities.supportSaturation = Convert.ToBoolean(AdapterCaps.bSaturation);
                        deviceRenderingCapabilities.supportSharpness = Convert.ToBoolean(AdapterCaps.bSharpness);
                    }

                    // The XML is produced even when the stream's GetCapabilities failed; the
                    // returned code is that call's result, or TR_OK when there is no stream.
                    TrinityXmlSerializeHelper.SerializeToXmlString(deviceRenderingCapabilities, ref strCapabilities);
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetCapabilities", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("GetCapabilities", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Returns TR_NODATA for every selector and leaves renderingStatus unchanged.
        /// </summary>
        public TRESULT GetRenderingStatus(string selector, ref string renderingStatus)
        {
            return TRESULT.TR_NODATA;

        }

        /// <summary>
        /// Returns TR_NODATA and leaves videoSourceInfo unchanged.
        /// </summary>
        public TRESULT GetVideoSourceInfo(ref string videoSourceInfo)
        {
            return TRESULT.TR_NODATA;
        }

        /// <summary>
        /// Returns TR_NODATA for every selector and leaves configurationResult unchanged.
        /// </summary>
        public TRESULT GetConfiguration(string selector, ref string configurationResult)
        {
            return TRESULT.TR_NODATA;
        }

        /// <summary>
        /// Returns the cached mode without asking the stream; it is only as current as the last
        /// operation that refreshed it.
        /// </summary>
        public RetrievalMode GetCurrentRetrievalMode()
        {
            Log("GetCurrentRetrievalMode", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Retrieval Mode: " + Convert.ToString(m_RetrievalMode));
            return m_RetrievalMode;
        }

        /// <summary>
        /// Returns the cached flag without asking the stream; UnregisterForThrottling also sets it
        /// to true.
        /// </summary>
        public bool IsPaused()
        {
            Log("IsPaused", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Paused: " + Convert.ToString(m_bPaused));
            return m_bPaused;
        }

        /// <summary>
        /// Passes through to the stream under the lock; returns null with no stream.
        /// </summary>
        public string GetCurrentBitRate()
        {
            lock (m_lockForThisObj)
            {
                if (m_VideoStream == null)
                {
                    Log("GetCurrentBitRate", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                    return null;
                }
                return m_VideoStream.GetCurrentBitRate();
            }
        }

        /// <summary>
        /// Starts the stream, copies its mode and pause state back, then mutes audio. The code
        /// returned on success is MuteAudio's, which is TR_OK unless muting threw.
        /// </summary>
        public TRESULT StartRendering()
        {
            Log("StartRendering", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside StartStreaming");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("StartRendering", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.StartStreaming();
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("StartRendering", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to Start Streaming");
                        return tResult;
                    }
                    m_RetrievalMode = m_VideoStream.GetCurrentRetrievalMode();
                    m_bPaused = m_VideoStream.IsPaused();
                    // Audio is muted every time rendering starts; a later MuteAudio(false) is
                    // needed to hear it.
                    tResult = MuteAudio(true);
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "StartRendering", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("StartRendering", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Stops the stream and copies its mode and pause state back; it leaves the adapter and
        /// overlay as they are.
        /// </summary>
        public TRESULT StopRendering()
        {
            Log("StopRendering", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside StopRendering");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("StopRendering", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.StopStreaming();
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("StopRendering", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to Stop Streaming");
                        return tResult;
                    }
                    m_RetrievalMode = m_VideoStream.GetCurrentRetrievalMode();
                    m_bPaused = m_VideoStream.IsPaused();
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "StopRendering", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("StopRendering", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Logs the parameter string at warning level, forwards it to the stream, then copies mode
        /// and pause state back. On an exception the parameter string is added to the recorded
        /// error.
        /// </summary>
        public TRESULT ChangeRetrievalParameters(string retrievalParameters)
        {
            Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_WARN, retrievalParameters);
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.ChangeRetrievalParameters(retrievalParameters);
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to Change Retrieval Parameters");
                        return tResult;
                    }
                    m_RetrievalMode = m_VideoStream.GetCurrentRetrievalMode();
                    m_bPaused = m_VideoStream.IsPaused();
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "ChangeRetrievalParameters", (int)TRESULT.TR_OUTOFMEMORY, ex.Message, 1, retrievalParameters);
                    Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Switches the stream to live, restarts the adapter if there is one, and marks the
        /// renderer live and unpaused.
        /// </summary>
        public TRESULT Live()
        {
            Log("Live", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Changing Stream Retrieval Type to Live");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("Live", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.LiveStreaming();
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("Live", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to stream live");
                        return tResult;
                    }
                    // The adapter is optional here; without it the stream still goes live and the
                    // result is TR_OK.
                    if (m_RendererAdapter != null)
                    {
                        m_RendererAdapter.Run();
                    }
                    // Goes through the property, so the annotation overlay resumes.
                    m_RetrievalMode = RetrievalMode.RETRIEVAL_MODE_LIVE;
                    m_bPaused = false;
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Live", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("Live", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Pauses or resumes the stream, then the adapter and the overlay to match. A stream
        /// failure returns before the adapter, overlay or cached flag are touched.
        /// </summary>
        public TRESULT Pause(bool bPause)
        {
            Log("Pause", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Pausing Stream");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("Pause", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.PauseStreaming(bPause);
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("Pause", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to Pause");
                        return tResult;
                    }
                    if (m_RendererAdapter != null)
                    {
                        if (bPause)
                            m_RendererAdapter.Pause();
                        else
                            m_RendererAdapter.Run();
                    }

                    // An overlay failure is logged only, so the pause still counts as successful.
                    if (mAnnotationRenderer != null)
                    {
                        try
                        {
                            mAnnotationRenderer.PauseAnnotation(bPause);
                        }
                        catch (Exception)
                        {
                            Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to do Pause Annotation");
                        }
                    }
                    // While paused, the throttle handler ignores CPU events, so fps stays where it
                    // was until Pause(false) or Live.
                    m_bPaused = bPause;
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Pause", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("Pause", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Passes the speed string to the stream; the cached mode and paused flag are left
        /// unchanged.
        /// </summary>
        public TRESULT FastForward(string playbackSpeed)
        {
            Log("FastForward", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_WARN, "PlaybackSpeed: " + playbackSpeed);
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("FastForward", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.FastForward(playbackSpeed);
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("FastForward", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to Fast Forward");
                        return tResult;
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "FastForward", (int)TRESULT.TR_OUTOFMEMORY, ex.Message, 1, playbackSpeed);
                    Log("FastForward", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// After a successful reverse, the cached mode becomes playback, which pauses the overlay,
        /// and audio is muted; the returned code comes from MuteAudio.
        /// </summary>
        public TRESULT Reverse(string playbackSpeed)
        {
            Log("Reverse", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_WARN, "PlaybackSpeed: " + playbackSpeed);
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("Reverse", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.Reverse(playbackSpeed);
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("Reverse", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to play Reverse");
                        return tResult;
                    }
                    m_RetrievalMode = RetrievalMode.RETRIEVAL_MODE_PLAYBACK;
                    tResult = MuteAudio(true);
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Reverse", (int)TRESULT.TR_OUTOFMEMORY, ex.Message, 1, playbackSpeed);
                    Log("Reverse", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Unlike Reverse, the cached mode is left unchanged; audio is still muted after success.
        /// </summary>
        public TRESULT SmoothReverse()
        {
            Log("SmoothReverse", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Smooth Reverse Play");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("SmoothReverse", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.SmoothReverse();
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("SmoothReverse", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to do Smooth Reverse play");
                        return tResult;
                    }
                    tResult = MuteAudio(true);
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SmoothReverse", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("SmoothReverse", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Steps by nOffset through the stream, then marks the mode as playback and copies the
        /// paused state from the stream.
        /// </summary>
        public TRESULT Step(int nOffset)
        {
            Log("Step", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Performing Step operation");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("Step", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.Step(nOffset);
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("Step", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to Step");
                        return tResult;
                    }
                    m_RetrievalMode = RetrievalMode.RETRIEVAL_MODE_PLAYBACK;
                    m_bPaused = m_VideoStream.IsPaused();
                    return tResult;

                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Step", (int)TRESULT.TR_OUTOFMEMORY, ex.Message, 1, nOffset);
                    Log("Step", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Forwards the position string and marks the mode as playback on success; the string is
        /// added to the recorded error if an exception occurs.
        /// </summary>
        public TRESULT SetPlayPostion(string setPositionParameters)
        {
            Log("SetPlayPostion", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_WARN, setPositionParameters);
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("SetPlayPostion", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }

                    tResult = m_VideoStream.SetPlayPosition(setPositionParameters);

                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("SetPlayPostion", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to play from specfied position");
                        return tResult;
                    }
                    m_RetrievalMode = RetrievalMode.RETRIEVAL_MODE_PLAYBACK;
                    return tResult;

                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetPlayPostion", (int)TRESULT.TR_OUTOFMEMORY, ex.Message, 1, setPositionParameters);
                    Log("SetPlayPostion", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// The cast to long truncates toward zero: 2.9 becomes 2 and -1.5 becomes -1, so fractions
        /// of the skip time are dropped. Success marks the mode as playback.
        /// </summary>
        public TRESULT SkipFromCurrentPosition(Double skipTime)
        {
            Log("SkipFromCurrentPosition", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside SkipFromCurrentPosition");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("SkipFromCurrentPosition", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }

                    tResult = m_VideoStream.SkipFromCurrentPosition((long)skipTime);

                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("SkipFromCurrentPosition", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to play from specfied position");
                        return tResult;
                    }
                    m_RetrievalMode = RetrievalMode.RETRIEVAL_MODE_PLAYBACK;
                    return tResult;

                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SkipFromCurrentPosition", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("SkipFromCurrentPosition", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }

        }

        /// <summary>
        /// The out value must always be assigned, so without a stream or after an exception it
        /// receives the current local time; callers must check the returned code before using the
        /// timestamp.
        /// </summary>
        public TRESULT GetCurrentPosition(out DateTime lastFrameTimestamp)
        {
            Log("GetCurrentPosition", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside GetCurrentPosition");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("GetCurrentPosition", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        lastFrameTimestamp = DateTime.Now;
                        return TRESULT.TR_INVALID_ARG;
                    }

                    tResult = m_VideoStream.GetCurrentPosition(out lastFrameTimestamp);

                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("GetCurrentPosition", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to play from specfied position");
                        return tResult;
                    }
                    return tResult;

                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetCurrentPosition", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("GetCurrentPosition", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    lastFrameTimestamp = DateTime.Now;
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }

        }

        /// <summary>
        /// Passes the XML bitrate through to the stream; m_nCurrentFps and m_bitRateMaxFps are not
        /// updated, so the throttle handler does not see this change.
        /// </summary>
        public TRESULT ChangeBitRate(string strBitRate)
        {
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("ChangeBitRate", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.ChangeBitRate(strBitRate);
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("ChangeBitRate", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream failed to change BitRate");
                        return tResult;
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "ChangeBitRate", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("ChangeBitRate", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Needs the adapter, then also sends a RefreshVideoWindow custom call to the stream if one
        /// is present; the result of that call is ignored.
        /// </summary>
        public TRESULT RefreshVideoWindow()
        {
            Log("RefreshVideoWindow", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside RefreshVideoWindow");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("RefreshVideoWindow", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.RefreshVideoWindow();
                    if (m_VideoStream != null)
                    {
                        string strData = "";
                        m_VideoStream.CustomFn("RefreshVideoWindow", ref strData);
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "RefreshVideoWindow", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("RefreshVideoWindow", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Grabs the displayed frame from the adapter and wraps it in a new TrinityImage. Every
        /// failure sets image to null and returns TR_INVALID_ARG, or TR_OUTOFMEMORY after an
        /// exception.
        /// </summary>
        public TRESULT GetCurrentFrame(out ITrinityImage image)
        {
            Log("GetCurrentFrame", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside GetCurrentFrame");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("GetCurrentFrame", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter reference is null");
                        image = null;
                        return TRESULT.TR_INVALID_ARG;
                    }
                    _TRINITYBITMAPINFOHEADER RAbitmapInfoHeader = new _TRINITYBITMAPINFOHEADER();
                    Int32 lFrameBitMap = 0;
                    VMRFrame frame = null;
                    // The adapter fills in a frame object; its header and a pointer to its pixel
                    // data, held as a 32-bit integer, are read next.
                    m_RendererAdapter.GetCurrentFrame(ref frame);
                    if (frame != null)
                    {
                        frame.GetImageHeader(ref RAbitmapInfoHeader);
                        frame.GetImageData(ref lFrameBitMap);
                    }
                    else
                    {
                        Log("GetCurrentFrame", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to get frame VMRFrame from Rendering Adapter ");
                        image = null;
                        return TRESULT.TR_INVALID_ARG;
                    }
                    // A zero data pointer means no bitmap, so the frame is cleaned up and no image
                    // is returned.
                    if (lFrameBitMap == 0)
                    {
                        Log("GetCurrentFrame", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to get frame bitmap from Rendering Adapter ");
                        frame.Cleanup();
                        image = null;
                        return TRESULT.TR_INVALID_ARG;
                    }

                    // The adapter's header struct is copied field by field into the image's header
                    // type.
                    image = new TrinityImage();

                    TRINITY_BITMAPINFOHEADER bitmapInfoHeader = new TRINITY_BITMAPINFOHEADER();
                    //COPY BITMAPINFOHEADER
                    bitmapInfoHeader.biBitCount = RAbitmapInfoHeader.biBitCount;
                    bitmapInfoHeader.biClrImportant = RAbitmapInfoHeader.biClrImportant;
                    bitmapInfoHeader.biClrUsed = RAbitmapInfoHeader.biClrUsed;
                    bitmapInfoHeader.biCompression = RAbitmapInfoHeader.biCompression;
                    bitmapInfoHeader.biHeight = RAbitmapInfoHeader.biHeight;
                    bitmapInfoHeader.biPlanes = RAbitmapInfoHeader.biPlanes;
                    bitmapInfoHeader.biSize = RAbitmapInfoHeader.biSize;
                    bitmapInfoHeader.biSizeImage = RAbitmapInfoHeader.biSizeImage;
                    bitmapInfoHeader.biWidth = RAbitmapInfoHeader.biWidth;
                    bitmapInfoHeader.biXPelsPerMeter = RAbitmapInfoHeader.biXPelsPerMeter;
                    bitmapInfoHeader.biYPelsPerMeter = RAbitmapInfoHeader.biYPelsPerMeter;

                    //COPY BITMAPINFO-DATA
                    IntPtr ptrBitMap = new IntPtr(lFrameBitMap);
                    // The pointer read from this frame goes to SetImageBitmap before frame.Cleanup
                    // runs further down; keep that order.
                    bool bRet = image.SetImageBitmap(bitmapInfoHeader, ptrBitMap);
                    if (bRet)
                    {
                        image.SetImageType(IMAGETYPE.IMAGETYPE_BITMAP);
                        // Labels the image with device type, address, video source and the current
                        // time; this requires open-retrieval parameters in the init parameters.
                        image.SetVideoSourceInfo(m_DeviceType, m_DeviceAddress, m_InitParams.openRetrievalStreamParameters.videoSource, DateTime.Now);
                    }
                    else
                    {
                        Log("GetCurrentFrame", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Trinity Image SetImageBitmap failed ");
                        frame.Cleanup();
                        image = null;
                        return TRESULT.TR_INVALID_ARG;
                    }

                    // The frame is cleaned up on every path that obtained one without an
                    // exception, including the failure branches above.
                    frame.Cleanup();
                    frame = null;
                    return tResult;
                }
                catch (Exception ex)
                {
                    tResult = TRESULT.TR_OUTOFMEMORY;
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetCurrentFrame", (int)tResult, ex.Message);
                    Log("GetCurrentFrame", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    image = null;
                    return tResult;
                }
            }
        }

        /// <summary>
        /// Saving frames is not supported here; TR_NODATA is returned and nothing is written to
        /// filePath.
        /// </summary>
        public TRESULT SaveCurrentFrame(string filePath, STANDARDIMAGEFORMAT imageFormat)
        {
            //SaveCurrentFrame no implementation
            Log("SaveCurrentFrame", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside SaveCurrentFrame: Note - No Implementation");
            TRESULT tResult = TRESULT.TR_OK;

            tResult = TRESULT.TR_NODATA;
            return tResult;
        }

        /// <summary>
        /// Converts the configuration with FormatPTZParams and passes it to the adapter; a
        /// conversion exception is recorded with the PTZ operation.
        /// </summary>
        public TRESULT PerformDigitalPTZ(DigitalPTZConfiguration PTZParams)
        {
            Log("PerformDigitalPTZ", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside Perform PTZ");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("PerformDigitalPTZ", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.PerformDigitalPTZ(FormatPTZParams(PTZParams));
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "PerformDigitalPTZ", (int)TRESULT.TR_OUTOFMEMORY, ex.Message, 1, PTZParams.ptzOperation);
                    Log("PerformDigitalPTZ", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Parses the colour correction XML via FormatColorCorrectionParams and applies it through
        /// the adapter; malformed XML ends in the catch, which records the parameter string.
        /// </summary>
        public TRESULT SetColorCorrection(string colorCorrectionParameters)
        {
            Log("SetColorCorrection", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, colorCorrectionParameters);
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("SetColorCorrection", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.PerformColorCorrection(FormatColorCorrectionParams(colorCorrectionParameters));
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetColorCorrection", (int)TRESULT.TR_OUTOFMEMORY, ex.Message, 1, colorCorrectionParameters);
                    Log("SetColorCorrection", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Passes a mirror request to the adapter; the result is TR_OK unless the adapter is
        /// missing or throws.
        /// </summary>
        public TRESULT MirrorView()
        {
            Log("MirrorView", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside Mirrow View");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("MirrorView", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.Mirror();
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "MirrorView", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("MirrorView", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Passes a flip request to the adapter, with the same result rules as MirrorView.
        /// </summary>
        public TRESULT FlipView()
        {
            Log("FlipView", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside Flip View");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("FlipView", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.Flip();
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "FlipView", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("FlipView", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Reads the four current pan, tilt and zoom views from the adapter and returns them as
        /// QuadModePTZValues XML, the form Initialize accepts in QuadPTZValues. The serializer's
        /// result is not checked, so TR_OK is returned whenever nothing throws.
        /// </summary>
        public TRESULT SaveQuadPTZValues(ref string strQuadPTZvalues)
        {
            Log("SaveQuadPTZValues", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside SaveQuadPTZValues");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("SaveQuadPTZValues", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    QuadModePTZValues internalValues = new QuadModePTZValues();
                    Log("SaveQuadPTZValues", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Calling RenderingAdapter.SaveQuadPTZValues");
                    _QuadModePTZValues quadParams = new _QuadModePTZValues();
                    m_RendererAdapter.SaveQuadPTZValues(ref quadParams);
                    Log("SaveQuadPTZValues", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "After Calling RenderingAdapter.SaveQuadPTZValues");
                    internalValues.Pan1 = quadParams.pan1;
                    internalValues.Tilt1 = quadParams.tilt1;
                    internalValues.Zoom1 = quadParams.zoom1;
                    internalValues.Pan2 = quadParams.pan2;
                    internalValues.Tilt2 = quadParams.tilt2;
                    internalValues.Zoom2 = quadParams.zoom2;
                    internalValues.Pan3 = quadParams.pan3;
                    internalValues.Tilt3 = quadParams.tilt3;
                    internalValues.Zoom3 = quadParams.zoom3;
                    internalValues.Pan4 = quadParams.pan4;
                    internalValues.Tilt4 = quadParams.tilt4;
                    internalValues.Zoom4 = quadParams.zoom4;
                    Log("SaveQuadPTZValues", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "serializing the quadparams");
                    TrinityXmlSerializeHelper.SerializeToXmlString(internalValues, ref strQuadPTZvalues);
                    Log("SaveQuadPTZValues", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "SaveQuadPTZValues exiting");
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SaveQuadPTZValues", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("SaveQuadPTZValues", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Passes modeIndex to the adapter unchanged; no range check happens here.
        /// </summary>
        public TRESULT ChangeImmervisionMode(int modeIndex)
        {
            Log("ChangeImmervisionMode", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside ChangeImmervisionMode");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("ChangeImmervisionMode", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.ChangeImmervisionMode(modeIndex);
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "ChangeImmervisionMode", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("ChangeImmervisionMode", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Passes the mouse coordinates to the adapter; nothing comes back apart from the status
        /// code.
        /// </summary>
        public TRESULT GetMouseWheel(Int32 MouseX, Int32 MouseY)
        {
            Log("GetMouseWheel", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside GetMouseWheel");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("GetMouseWheel", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.GetMouseWheel(MouseX, MouseY);
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetMouseWheel", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("GetMouseWheel", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        #region Clip Operations

        /// <summary>
        /// Archiving is not supported: it logs an error and returns TR_NODATA without looking at
        /// the parameters.
        /// </summary>
        public TRESULT StarArchiving(string archieveParameters)
        {
            Log("StarArchiving", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_WARN, archieveParameters);
            TRESULT tResult = TRESULT.TR_OK;

            tResult = TRESULT.TR_NODATA;
            Log("StarArchiving", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Archiving is not implemented");
            return tResult;
        }

        /// <summary>
        /// Returns TR_NODATA with an error log, in the same way as StarArchiving.
        /// </summary>
        public TRESULT StopArchiving()
        {
            Log("StopArchiving", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside StopArchiving");
            TRESULT tResult = TRESULT.TR_OK;

            tResult = TRESULT.TR_NODATA;
            Log("StopArchiving", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Archiving is not implemented");
            return tResult;
        }

        #endregion

        #region Loop Mode

        /// <summary>
        /// Forwards the loop start and end times to the stream; no ordering check of the two times
        /// happens here.
        /// </summary>
        public TRESULT SetLoopPlaybackParams(DateTime startTime, DateTime endTime)
        {
            Log("SetLoopPlaybackParams", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside SetLoopPlaybackParams");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("SetLoopPlaybackParams", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Video Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.SetLoopPlaybackParams(startTime, endTime);
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("SetLoopPlaybackParams", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "SetLoopPlaybackParams is failed");
                        return tResult;
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetLoopPlaybackParams", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("SetLoopPlaybackParams", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Starts looped playback through the stream.
        /// </summary>
        public TRESULT StartLoopPlayback()
        {
            Log("StartLoopPlayback", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside StartLoopPlayback");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("StartLoopPlayback", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Video Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    // The mode is set to playback before the stream call, so it stays playback,
                    // with the overlay paused, even when StartLoopPlayback fails.
                    m_RetrievalMode = RetrievalMode.RETRIEVAL_MODE_PLAYBACK;
                    tResult = m_VideoStream.StartLoopPlayback();
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("StartLoopPlayback", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "StartLoopPlayback is failed");
                        return tResult;
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, ToString(), "StartLoopPlayback", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("StartLoopPlayback", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Stops looping through the stream; the cached mode is not changed.
        /// </summary>
        public TRESULT StopLoopPlayback()
        {
            Log("StopLoopPlayback", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside StopLoopPlayback");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream == null)
                    {
                        Log("StopLoopPlayback", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Video Stream object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    tResult = m_VideoStream.StopLoopPlayback();
                    if (tResult != TRESULT.TR_OK)
                    {
                        Log("StopLoopPlayback", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "StopLoopPlayback is failed");
                        return tResult;
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "StopLoopPlayback", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("StopLoopPlayback", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Reports false without a stream or on an exception; otherwise it returns the stream's
        /// answer.
        /// </summary>
        public Boolean IsLooping()
        {
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_VideoStream != null)
                    {
                        return m_VideoStream.IsLooping();
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "IsLooping", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("IsLooping", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return false;
                }
            }
        }
        #endregion
        #region IsZoomed

        /// <summary>
        /// The adapter reports zoom as an integer, and any positive value counts as zoomed; without
        /// an adapter, or after an exception, the answer is false.
        /// </summary>
        public Boolean IsZoomed()
        {
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter != null)
                    {
                        Int32 zoomed = 0;
                        m_RendererAdapter.IsZoomed(ref zoomed);
                        if (zoomed > 0)
                            return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "IsZoomed", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("IsZoomed", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return false;
                }
            }
        }

        #endregion
        #region Text Overlay

        /// <summary>
        /// Copies the public text properties into the adapter struct and draws them. The adapter
        /// returns a 16-bit identity that is widened into textID; every failure path sets textID to
        /// 0.
        /// </summary>
        public TRESULT DrawText(TextProperty textProp, out UInt32 textID)
        {
            Log("DrawText", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside Draw Text");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("DrawText", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        textID = 0;
                        return TRESULT.TR_INVALID_ARG;
                    }
                    _TextProperty internalTextProp = new _TextProperty();
                    internalTextProp.Color = textProp.Color;
                    // Booleans become 0 or 1 as Int16, and the text definition enum is cast to
                    // uint to serve as the struct's Identity.
                    internalTextProp.DisplayFlag = Convert.ToInt16(textProp.bShow);
                    internalTextProp.Fontname = textProp.Fontname;
                    internalTextProp.FontSize = textProp.FontSize;
                    internalTextProp.PosX = textProp.PosX;
                    internalTextProp.PosY = textProp.PosY;
                    internalTextProp.Text = textProp.Text;
                    internalTextProp.FontStyle = textProp.FontStyle;
                    internalTextProp.Identity = (uint)textProp.eTextDefinition;
                    internalTextProp.bFill = Convert.ToInt16(textProp.bFill);
                    internalTextProp.eGdiObject = textProp.eGdiObject;
                    internalTextProp.eGeomType = textProp.eGeomType;
                    internalTextProp.rRect.fLeft = textProp.rRect.left;
                    internalTextProp.rRect.fTop = textProp.rRect.top;
                    // Math.Abs keeps sizes positive when corners are swapped: left 0.8, right 0.3
                    // gives width 0.5, while fLeft stays 0.8.
                    internalTextProp.rRect.fHeight = Math.Abs((textProp.rRect.bottom - textProp.rRect.top));
                    internalTextProp.rRect.fWidth = Math.Abs((textProp.rRect.right - textProp.rRect.left));
                    ushort identity = 0;
                    m_RendererAdapter.DrawTxt(internalTextProp, ref identity);
                    textID = identity;
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "DrawText", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("DrawText", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    textID = 0;
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Applies the same property conversion as DrawText to an existing text item; when the
        /// adapter reports false, TR_INVALID_ARG is returned.
        /// </summary>
        public TRESULT ModifyText(UInt32 textID, TextProperty textProp)
        {
            Log("ModifyText", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside Modify Text");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("ModifyText", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    bool boolRet = false;
                    _TextProperty internalTextProp = new _TextProperty();
                    internalTextProp.Color = textProp.Color;
                    internalTextProp.DisplayFlag = Convert.ToInt16(textProp.bShow);
                    internalTextProp.Fontname = textProp.Fontname;
                    internalTextProp.FontSize = textProp.FontSize;
                    internalTextProp.PosX = textProp.PosX;
                    internalTextProp.PosY = textProp.PosY;
                    internalTextProp.Text = textProp.Text;
                    internalTextProp.FontStyle = textProp.FontStyle;
                    internalTextProp.Identity = (uint)textProp.eTextDefinition;
                    internalTextProp.bFill = Convert.ToInt16(textProp.bFill);
                    internalTextProp.eGdiObject = textProp.eGdiObject;
                    internalTextProp.eGeomType = textProp.eGeomType;
                    internalTextProp.rRect.fLeft = textProp.rRect.left;
                    internalTextProp.rRect.fTop = textProp.rRect.top;
                    internalTextProp.rRect.fHeight = Math.Abs((textProp.rRect.bottom - textProp.rRect.top));
                    internalTextProp.rRect.fWidth = Math.Abs((textProp.rRect.right - textProp.rRect.left));
                    // The ID is narrowed to ushort; in the default unchecked context 65536 becomes
                    // 0, so only IDs returned by DrawText make sense here.
                    m_RendererAdapter.ModifyText(internalTextProp, (ushort)textID, ref boolRet);
                    if (!boolRet)
                        tResult = TRESULT.TR_INVALID_ARG;

                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "ModifyText", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("ModifyText", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Removes the text item by its 16-bit ID, narrowed in the same way as in ModifyText; an
        /// adapter refusal becomes TR_INVALID_ARG.
        /// </summary>
        public TRESULT RemoveText(UInt32 textID)
        {
            Log("RemoveText", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside Remove Text");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("RemoveText", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    bool boolRet = false;
                    m_RendererAdapter.RemoveText((ushort)textID, ref boolRet);
                    if (!boolRet)
                        tResult = TRESULT.TR_INVALID_ARG;

                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "RemoveText", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("RemoveText", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Shows or hides all overlay text, passing the flag to the adapter as 1 or 0.
        /// </summary>
        public TRESULT TextOverlay(Boolean bEnable)
        {
            Log("TextOverlay", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside Text Overlay Enalble");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("TextOverlay", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.ShowText(Convert.ToInt32(bEnable));
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "TextOverlay", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("TextOverlay", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Switches the adapter's timestamp drawing on or off, passing the flag as 1 or 0.
        /// </summary>
        public TRESULT RenderTimeStamp(Boolean bRenderTimeStamp)
        {
            Log("RenderTimeStamp", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside Render TimeStamp ");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("RenderTimeStamp", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.RenderTimeStamp(Convert.ToInt32(bRenderTimeStamp));
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "RenderTimeStamp", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("RenderTimeStamp", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        #endregion
        #region Aspect Ratio Performance

        /// <summary>
        /// The enum is passed to the adapter as its underlying integer value.
        /// </summary>
        public TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectaRatioType)
        {
            Log("MaintainAspectRatio", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_DEBUG, "Inside MaintainAspectRatio ");
            TRESULT tResult = TRESULT.TR_OK;
            lock (m_lockForThisObj)
            {
                try
                {
                    if (m_RendererAdapter == null)
                    {
                        Log("MaintainAspectRatio", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Rendering Adapter object reference is NULL");
                        return TRESULT.TR_INVALID_ARG;
                    }
                    m_RendererAdapter.MaintainAspectRatio(Convert.ToInt32(aspectaRatioType));
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "MaintainAspectRatio", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("MaintainAspectRatio", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Without a stream this returns TR_OK and does nothing; otherwise it returns the stream's
        /// result.
        /// </summary>
        public TRESULT SuspendRendering(bool bSuspend)
        {
            lock (m_lockForThisObj)
            {
                try
                {
                    TRESULT tResult = TRESULT.TR_OK;
                    if (m_VideoStream != null)
                    {
                        tResult = m_VideoStream.SuspendRendering(bSuspend);
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SuspendRendering", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("SuspendRendering", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        #endregion
        #region Diagnostic Mode

        /// <summary>
        /// Without an adapter this returns TR_OK and does nothing, unlike most adapter operations
        /// here, which return TR_INVALID_ARG.
        /// </summary>
        public TRESULT EnableDiagnosticMode(bool bDiagnosticMode)
        {
            lock (m_lockForThisObj)
            {
                try
                {
                    TRESULT tResult = TRESULT.TR_OK;
                    if (m_RendererAdapter != null)
                    {
                        m_RendererAdapter.EnableDiangosticMode(Convert.ToInt32(bDiagnosticMode));
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "EnableDiagnosticMode", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("EnableDiagnosticMode", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        #endregion

        #region Fps Control

        /// <summary>
        /// Switches throttling on or off, then sets both the stream bitrate and the adapter's fps
        /// limit. On, it subscribes to CPU events and starts from m_nMaxFps; off, it unsubscribes
        /// and falls back to 30 fps. With no adapter nothing changes and TR_INVALID_ARG is
        /// returned.
        /// </summary>
        public TRESULT EnableFpsControl(bool bFpsControlFlag)
        {
            lock (m_lockForThisObj)
            {
                try
                {
                    TRESULT tResult = TRESULT.TR_OK;
                    // 1800 is 30 fps at the fps-times-60 scale, the value used when control is
                    // turned off.
                    UInt16 nFps = 1800;
                    if (m_RendererAdapter != null)
                    {
                        m_RendererAdapter.EnableFpsControl(Convert.ToInt32(bFpsControlFlag));
                        m_bEnableFpsControl = bFpsControlFlag;
                        if (bFpsControlFlag)
                        {
                            // Removing before adding keeps only one subscription even if control
                            // is enabled twice.
                            RenderingLoadManager.PerformanceMonitoringEvent -= new HandlerForCPUMonitoring(OnPerformanceMonitoringEvent);
                            RenderingLoadManager.PerformanceMonitoringEvent += new HandlerForCPUMonitoring(OnPerformanceMonitoringEvent);
                            // m_nMaxFps is 30 after Initialize and at most 30 after SetMaxFps, so
                            // the product stays within 1800 here; for example a cap of 20 gives
                            // 1200.
                            nFps = Convert.ToUInt16(m_nMaxFps * 60);
                        }
                        else
                        {
                            RenderingLoadManager.PerformanceMonitoringEvent -= new HandlerForCPUMonitoring(OnPerformanceMonitoringEvent);
                        }
                        m_bitRateMaxFps.frameRate = Convert.ToUInt32(nFps);
                        //Convert the fps to bitrate
                        string strBitRate = "";
                        TrinityXmlSerializeHelper.SerializeToXmlString(m_bitRateMaxFps, ref strBitRate);
                        if (m_VideoStream != null)
                        {
                            // Without a stream the result stays TR_OK; with one, its ChangeBitRate
                            // result is returned, while the adapter limit and m_nCurrentFps below
                            // are still updated.
                            tResult = TRESULT.TR_INVALID_ARG;
                            tResult = m_VideoStream.ChangeBitRate(strBitRate);
                        }
                        // The division brings the value back to fps: 1800 / 60 = 30.
                        m_RendererAdapter.SetMaxFps(Convert.ToUInt16(nFps / 60));
                        m_nCurrentFps = Convert.ToUInt16(nFps / 60);
                    }
                    else
                    {
                        Log("EnableFpsControl", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "m_RendererAdapter = null,Failed to Enable Fps Control");
                        tResult = TRESULT.TR_INVALID_ARG;
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "EnableFpsControl", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("EnableFpsControl", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        /// <summary>
        /// Sets the fps cap for the stream, the adapter and the throttle handler. The value is
        /// scaled by 60 and clamped to 1800, so anything above 30 fps, and zero, becomes 30: 25
        /// gives 1500 and 25 fps, 40 gives 2400, clamped to 1800, and 30 fps.
        /// </summary>
        public TRESULT SetMaxFps(UInt16 nMaxFps)
        {
            lock (m_lockForThisObj)
            {
                try
                {
                    TRESULT tResult = TRESULT.TR_OK;
                    // The scaling just below happens outside the inner try: with nMaxFps 1093 or
                    // more the product exceeds 65535, Convert.ToUInt16 throws, and the outer catch
                    // returns TR_OUTOFMEMORY with nothing changed.
                    if (m_RendererAdapter != null)
                    {
                        //Convert the fps to bitrate
                        m_bitRateMaxFps.frameRate = Convert.ToUInt16(nMaxFps * 60);
                        // Zero is treated like an over-limit value, so the cap can never be zero
                        // after this method.
                        try
                        {
                            UInt32 maxFPS = 1800;
                            if ((m_bitRateMaxFps.frameRate > maxFPS) || (m_bitRateMaxFps.frameRate == 0))
                                m_bitRateMaxFps.frameRate = maxFPS;
                        }
                        catch (Exception ex)
                        {
                            Log("SetMaxFps", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, "#### Exception in setting fps. " + ex.Message);
                        }
                        string strBitRate = "";
                        TrinityXmlSerializeHelper.SerializeToXmlString(m_bitRateMaxFps, ref strBitRate);
                        if (m_VideoStream != null)
                        {
                            tResult = TRESULT.TR_INVALID_ARG;
                            tResult = m_VideoStream.ChangeBitRate(strBitRate);
                            // m_nCurrentFps only follows a stream change that succeeded, while the
                            // adapter limit and m_nMaxFps below are updated regardless.
                            if (tResult == TRESULT.TR_OK)
                                m_nCurrentFps = Convert.ToUInt16(m_bitRateMaxFps.frameRate / 60);
                        }
                        m_RendererAdapter.SetMaxFps(Convert.ToUInt16(m_bitRateMaxFps.frameRate / 60));
                        m_nMaxFps = Convert.ToUInt16(m_bitRateMaxFps.frameRate / 60);
                    }
                    else
                    {
                        Log("SetMaxFps", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "m_RendererAdapter = null,Failed to Set MaxFps");
                        tResult = TRESULT.TR_INVALID_ARG;
                    }
                    return tResult;
                }
                catch (Exception ex)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetMaxFps", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                    Log("SetMaxFps", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                    return TRESULT.TR_OUTOFMEMORY;
                }
            }
        }

        #endregion


        /// <summary>
        /// Mutes or unmutes both the stream and the adapter. The stream's result is overwritten, so
        /// TR_OK is returned whenever neither call throws; with no stream or adapter the call
        /// throws and TR_OUTOFMEMORY is returned. It does not take the lock.
        /// </summary>
        public TRESULT MuteAudio(bool bToggle)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                trResult = m_VideoStream.MuteAudio(bToggle);
                m_RendererAdapter.MuteAudio(Convert.ToInt32(bToggle));
                trResult = TRESULT.TR_OK;
            }
            catch (Exception ex)
            {
                Log("MuteAudio", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                return TRESULT.TR_OUTOFMEMORY;
            }
            return trResult;
        }

        /// <summary>
        /// Passes the volume to the adapter without the lock or any range check; an exception
        /// becomes TR_OUTOFMEMORY.
        /// </summary>
        public TRESULT SetVolume(int iVolume)
        {
            TRESULT trResult = TRESULT.TR_OK;
            try
            {
                m_RendererAdapter.SetVolume(iVolume);

            }
            catch (Exception ex)
            {
                Log("SetVolume", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
                return TRESULT.TR_OUTOFMEMORY;
            }
            return trResult;
        }

        #region Stream Events

        /// <summary>
        /// Subscribed to the stream in Initialize; passes each event string on to OnRMRendererEvent
        /// subscribers, logging any exception they throw. It runs without the lock.
        /// </summary>
        public void OnStreamEventHandler(string EventMsg)
        {
            try
            {
                if (OnRMRendererEvent != null)
                {
                    OnRMRendererEvent(EventMsg);
                }
            }
            catch (Exception ex)
            {
                Log("OnStreamEventHandler", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
            }
        }

        #endregion

        #region CPU Events
        /// <summary>
        /// Handles a CPU load event by applying the suggested fps to the stream and adapter when
        /// fps control is on. Example with cap 30 and current 30: a suggestion of 45 is capped to
        /// 30 and returns early, while 15 sets frameRate to 900 and asks the stream for that
        /// bitrate.
        /// </summary>
        public void OnPerformanceMonitoringEvent(float currentCpu, int suggestedfps)
        {
            // The paused flag is checked before the lock is taken, so a paused or unregistered
            // renderer returns without waiting for the lock.
            if (m_bPaused)
                return;
            try
            {
                TRESULT tResult = TRESULT.TR_OK;
                string strBitRate;
                bool lockTaken = false;
                try
                {
                    // Monitor.Enter with lockTaken gives the same protection as lock, and the
                    // finally below also releases it on the early return.
                    Monitor.Enter(m_lockForThisObj, ref lockTaken);
                    // A cap of zero, as before Initialize, leaves suggestions uncapped.
                    if ((suggestedfps > m_nMaxFps) && (m_nMaxFps > 0))
                        suggestedfps = m_nMaxFps;
                    // A suggestion equal to the fps already accepted returns with nothing changed.
                    if (m_nCurrentFps == suggestedfps)
                        return;//Already set -return
                    if ((m_RendererAdapter != null) && (m_bEnableFpsControl))
                    {
                        //Convert the fps to bitrate
                        m_bitRateMaxFps.frameRate = Convert.ToUInt16(suggestedfps * 60);
                        strBitRate = "";
                        TrinityXmlSerializeHelper.SerializeToXmlString(m_bitRateMaxFps, ref strBitRate);
                        // The stream is asked only when no skip countdown is running; a missing
                        // stream leaves the result at TR_OK, which counts as accepted.
                        if (m_SkipFrames == 0)
                        {
                            if (m_VideoStream != null)
                            {
                                tResult = TRESULT.TR_INVALID_ARG;
                                tResult = m_VideoStream.ChangeBitRate(strBitRate);
                            }
                            // TR_NODATA counts as accepted too, so m_nCurrentFps moves to the
                            // suggestion and later identical suggestions return early.
                            if ((tResult == TRESULT.TR_OK) || (tResult == TRESULT.TR_NODATA))
                            {
                                m_nCurrentFps = Convert.ToUInt16(suggestedfps);
                                m_SkipFrames = 0;
                            }
                            else
                            {
                                // After a refusal the next 20 events skip the stream;
                                // m_nCurrentFps stays unchanged, so the same suggestion keeps
                                // reaching this code and counts down.
                                m_SkipFrames = 20;
                            }
                        }
                        else
                        {
                            if (m_SkipFrames > 0) m_SkipFrames--;
                        }
                        // The adapter's limit follows every suggestion that gets this far, even
                        // while the stream is being skipped or has refused.
                        m_RendererAdapter.SetMaxFps(Convert.ToUInt16(suggestedfps));
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(m_lockForThisObj);
                }

            }
            catch (Exception ex)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetMaxFps", (int)TRESULT.TR_OUTOFMEMORY, ex.Message);
                Log("OnPerformanceMonitoringEvent", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_INFO, ex.Message);
            }
        }
        #endregion
        #endregion
        #endregion

        #region MSLA Annotation Related.

        /// <summary>
        /// Routes an annotation display change either to the stream or to the local overlay. It
        /// expects Initialize to have set m_InitParams, and does nothing but log when there is no
        /// stream.
        /// </summary>
        public void ChangeAnnotationOption(AnnotationOSDOption textDisplayFlags)
        {

            bool lockTaken = false;
            try
            {
                Monitor.Enter(m_lockForThisObj, ref lockTaken);

                if (m_VideoStream == null)
                {
                    Log("ChangeAnnotationOption", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Stream object reference is NULL");
                    return;
                }

                // With a standalone analytics server component the stream itself handles the
                // option; otherwise the local overlay, if one exists, is used.
                if ((m_InitParams.AnnotationInitParams != null) && m_InitParams.AnnotationInitParams.IsStanAloneAnalyticsServerComponent)
                {
                    m_VideoStream.ChangeAnnotationOption(textDisplayFlags);
                }
                else if (mAnnotationRenderer != null)
                {
                    try
                    {
                        // The overlay's streaming is started each time, then paused when
                        // annotation is disabled and resumed when it is enabled; failures are
                        // logged only.
                        mAnnotationRenderer.StartAnnotationStreaming();
                        mAnnotationRenderer.PauseAnnotation(!textDisplayFlags.EnableAnnotation);
                    }
                    catch (Exception)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_LEVEL_ERROR, "Failed to Change AnnotationOptions");
                    }
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(m_lockForThisObj);
            }
        }

        /// <summary>
        /// These properties return fixed values: false, 0, 0 and an empty string, and their setters
        /// discard what they are given.
        /// </summary>
        public bool StreamUniqueIDSpecified
        {
            get
            {
                return false;
            }
            set
            {
                return;
            }
        }
        public int CameraAddress
        {
            get
            {
                return 0;
            }
            set
            {
                return;
            }
        }
        public int MasterDeviceID
        {
            get
            {
                return 0;
            }
            set
            {
                return;
            }
        }
        public string UniqueKey
        {
            get
            {
                return "";
            }
            set
            {
                return;
            }
        }
        /// <summary>
        /// Always false, whatever errors were recorded in m_xmlObjLastErrorInfo.
        /// </summary>
        public bool ErrorOccured
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Explicit implementation, so RefID is reachable only through an IRMRenderer2 reference;
        /// it stores and returns _RefID unchanged.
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

        /// <summary>
        /// Raised by OnStreamEventHandler with each event string from the stream.
        /// </summary>
        public event RenderingManagerEvent OnRMRendererEvent;

        #endregion
    }
}
