/*
 * Wraps one device video stream and the custom rendering adapter that the stream supplies, so they
 * can be driven through the IRMRenderer, IRMRenderer2 and IRMRenderer3 interfaces. Initialize must
 * run first: it stores the stream, hooks its events, gets the adapter from it and initializes that
 * adapter. After that, playback commands go to the stream, while display, overlay, frame and audio
 * commands go mostly to the adapter. Most commands return a TRESULT and write caught exceptions
 * into one shared last-error object, which GetLastErrorInfo serializes. EnableFpsControl,
 * SetMaxFps and the CPU-monitoring callback share the frame-rate fields under one lock and push
 * each new limit to both the stream and the adapter.
 */
#region "** Using"

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

using Trinity.Common.Types.ErrorTypes;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Common.Types;
using Trinity.Utilities;
using Trinity.Runtime;
using Trinity.Runtime.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Rendering.Device;
using Trinity.Services.RenderingManager.Sound;

#endregion

namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// COM sees IRMRenderer as the default interface of this class. One instance serves one
    /// renderer ID and device ID pair, fixed at construction. The stream and adapter references
    /// stay null until Initialize sets them, and most methods test for that and return
    /// TR_INVALID_INPUT rather than throwing.
    /// </summary>
    [ComDefaultInterface(typeof(IRMRenderer))]
    internal class DeviceCustomRenderer: IRMRenderer3, IRMRenderer2, IRMRenderer
    {
        #region "***** Declartions *****"
        /// <summary>
        /// The adapter comes from the stream's GetCustomRenderer during Initialize. While it is
        /// null, most adapter-based methods return TR_INVALID_INPUT. GetCapabilities instead
        /// returns TR_OK and leaves its output untouched.
        /// </summary>
        private IDeviceCustomRenderer                           m_RendererAdapter                               = null;
        /// <summary>
        /// This is the stream given to Initialize, and playback commands (start, stop, seek, speed,
        /// bitrate, loop) go to it. Cleanup releases it and sets it to null, after which each
        /// stream command takes its null-stream path.
        /// </summary>
        private IVideoStream 				                    m_VideoStream					                = null;
        /// <summary>
        /// This is true while fps control is enabled. OnPerformanceMonitoringEvent changes the rate
        /// only when this flag is set and an adapter exists.
        /// </summary>
        private bool                                            m_bEnableFpsControl                             = false;
        /// <summary>
        /// This holds the last frame rate, in frames per second, that was recorded as in effect.
        /// The CPU callback compares each suggestion with it and does nothing when they are equal.
        /// </summary>
        private ushort                                          m_nCurrentFps                                   = 0;
        /// <summary>
        /// This is the frame-rate cap in frames per second, stored by SetMaxFps after clamping to
        /// 1..30: 40 becomes 30, and 0 also becomes 30. The initial zero means no cap has been set,
        /// so EnableFpsControl falls back to 30 fps and the CPU callback does not clamp.
        /// </summary>
        private ushort                                          m_nMaxFps                                       = 0;
        /// <summary>
        /// This counts down the CPU-monitoring events to skip before the next stream bitrate change
        /// is retried. It is set to 20 after a failed change and lowered by one per event.
        /// </summary>
        private int					                            m_SkipFrames					                = 0;
        /// <summary>
        /// This bitrate message is reused for every fps change. Its frameRate holds the rate as
        /// frames per second times 60, so 1800 is 30 fps and 900 is 15 fps. It is serialized to XML
        /// and sent through the stream's ChangeBitRate.
        /// </summary>
        private BitRate                                         m_bitRateMaxFps                                 = new BitRate();
        /// <summary>
        /// This is a cached mode, not a live query. It is refreshed from the stream after
        /// Initialize, StartRendering, StopRendering and ChangeRetrievalParameters, and set
        /// directly by Live, Step, SetPlayPostion and SkipFromCurrentPosition. FastForward, Reverse
        /// and SmoothReverse leave it as it was.
        /// </summary>
        private RetrievalMode	                                m_RetrievalMode		                            = RetrievalMode.Live;
        private uint                                            m_RendererID                                    = 0;
        private uint                                            m_DeviceID                                      = 0;
		private string                                          m_DeviceType                                    = null;
        private string                                          m_DeviceAddress                                 = null;
		/// <summary>
		/// These are the init parameters deserialized from the XML given to Initialize. They are
		/// null before that call. GetInitializeParameters serializes them back, and VideoSource
		/// reads them.
		/// </summary>
		private DeviceRendererInitParameters                    m_InitParams				                    = null;
        private ClipRendererCapabilities                        m_Capabilities                                  = null;
        /// <summary>
        /// ExceptionFormatter fills this error record in the catch blocks, and GetLastErrorInfo
        /// hands it out as an object or as XML.
        /// </summary>
        private TrinityErrorInfo                                m_xmlObjLastErrorInfo                           = new TrinityErrorInfo();
        /// <summary>
        /// This is the cached pause flag. Besides answering IsPaused, it gates
        /// OnPerformanceMonitoringEvent, which returns at once while the flag is true.
        /// UnregisterForThrottling sets it to true, and stream commands such as StartRendering,
        /// Pause and Live overwrite it.
        /// </summary>
        private bool					                        m_bPaused						                = false;
        /// <summary>
        /// This lock serializes EnableFpsControl, SetMaxFps and the CPU callback, so their
        /// read-modify-write of m_nMaxFps, m_nCurrentFps, m_SkipFrames and m_bitRateMaxFps cannot
        /// interleave.
        /// </summary>
        private object                                          m_lockForThisObj                                = new object();
        /// <summary>
        /// SetVolume uses this wave sound device only as its fallback, when the adapter answers
        /// TR_ACTION_FAILED.
        /// </summary>
        private SoundDevice                                     m_objWaveSoundDevice = new SoundDevice(DeviceTypes.Wave);
        /// <summary>
        /// The constructor creates the logger and Cleanup sets it to null. Log checks for null, so
        /// messages written after Cleanup are dropped.
        /// </summary>
        private ITrinityLogger                                  m_Logger                                        = null;
        /// <summary>
        /// OnStreamEventHandler raises this event with each message the stream reports.
        /// </summary>
        public event RenderingManagerEvent                      OnRMRendererEvent;
        /// <summary>
        /// This backs IRMRenderer2.RefID. That property is implemented explicitly, so it can be
        /// reached only through that interface.
        /// </summary>
        private StreamDeviceKey _RefID;


        /// <summary>
        /// The value is fixed at construction. GetID returns the same value.
        /// </summary>
        public uint RendererID
        {
            get { return m_RendererID; }
        }
        public uint DeviceID
        {
            get { return m_DeviceID; }
        }

        /// <summary>
        /// This returns the video source from the retrieval-stream part of the init parameters,
        /// converted to int, or -1 when that part is absent. It reads m_InitParams without a null
        /// check, so read it only after Initialize has deserialized the parameters.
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

        #endregion

        #region "============ Constructor ============= "

        /// <summary>
        /// Only the IDs and the logger are set here; Initialize attaches the stream and the adapter
        /// later. The logger is named with this object's ToString() text, the same text the catch
        /// blocks pass to ExceptionFormatter as the component name.
        /// </summary>
        public DeviceCustomRenderer(uint RendererID, uint DeviceID)
        {
		    m_RendererID = RendererID;
            m_DeviceID = DeviceID;
            m_Logger = new TrinityLogger();
            m_Logger.Initialize(ToString());
        }
        #endregion

        #region "=============== Destructor ==============="

        /// <summary>
        /// The finalizer runs Cleanup on the finalizer thread. If Cleanup already ran explicitly,
        /// the stream and logger are null by then, so this run repeats only the unsubscribe and the
        /// pause flag.
        /// </summary>
        ~DeviceCustomRenderer()
        {
            Cleanup();
        }
        #endregion

        #region " Public Methods "

        /*
         * Function Name :UnregisterForThrottling
         *
         * Description: Unregisters the event which was registered for throttling
         *
         * Parameters:		
         *
         * Return Values:
         *
         */
        public void UnregisterForThrottling()
        {
            try
            {
                // A new delegate built from the same instance method compares equal to the one
                // EnableFpsControl added, so this removal matches the earlier subscription.
                RenderingLoadManager.PerformanceMonitoringEvent -= new HandlerForCPUMonitoring(this.OnPerformanceMonitoringEvent);
                Log("UnregisterForThrottling", TRINITY_LOG_TYPE.INFO, "Unregistering For Throttling");
                // The flag is set under the fps lock. Any CPU callback that starts after this
                // returns at its first check, even if it was raised before the handler was
                // removed.
                lock (m_lockForThisObj)
                {
                    m_bPaused = true;
                }
                Log("UnregisterForThrottling", TRINITY_LOG_TYPE.INFO, "Unregistered For Throttling");
            }
            catch (Exception ex)
            {
                Log("UnregisterForThrottling", TRINITY_LOG_TYPE.ERROR, "Exception :" + ex.Message);
            }
        }

        /*
         * Function Name :Cleanup
         *
         * Description:  Frees all the resources held by this object
         *
         * Parameters:		
         *
         * Return Values:
         *
         */
        public void Cleanup()
        {
            // Order matters here. Unsubscribing first stops new CPU callbacks from pushing bitrate
            // changes into a stream that is being released. The logger goes last so
            // UnregisterForThrottling can still log.
            try
            {
                UnregisterForThrottling();
                if (m_VideoStream != null)
                {
                    m_VideoStream.Cleanup();
                    m_VideoStream = null;
                }
                if (m_Logger != null)
                {
                    m_Logger.Cleanup();
                    m_Logger = null;
                }
            }
            catch (Exception ex)
            {
                // Failures here are recorded but not logged, and the steps after the failing one
                // are skipped. A stream that throws from Cleanup therefore keeps its reference,
                // and the logger keeps its own.
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Cleanup", (int)TRESULT.TR_UNDEFINED_ERROR, ex.Message);
            }

        }

        /*
         * Function Name :Initialize
         *
         * Description:   Initializes the renderer
         *
         * Parameters:		
         *		
         *
         * Return Values:
         *		
         */
        public TRESULT Initialize(ref IVideoStream VideoStream, string rendererInitializeParameters, string DeviceType, string DeviceAddress)
        {
	        Log("Initialize", TRINITY_LOG_TYPE.INFO, "Inside Initialize");
	        TRESULT rtCode  = TRESULT.TR_OK;

            try
            {
                // The init XML is deserialized before the null-stream check. m_InitParams is
                // therefore replaced even when Initialize then returns TR_INVALID_REFERENCE, and a
                // deserialization exception surfaces before the stream is looked at.
                m_DeviceType = DeviceType;
                m_DeviceAddress = DeviceAddress;
                // Store the Init Params - To be used in all other methods
                m_InitParams = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));

                // We have a valid Tests the ITrinityStream interface
                if (VideoStream == null)
                {
                    Log("Initialize", TRINITY_LOG_TYPE.ERROR, "Failed to Initialize: ITrinityVideoStream object is NULL");
                    return TRESULT.TR_INVALID_REFERENCE;
                }

                // Store a reference to the Stream
                m_VideoStream = VideoStream;
                ((ILocalVideoStreamBase)m_VideoStream).SetRendererID(m_RendererID);
                // Assign Stream Event handler function
                ((ILocalVideoStreamBase)m_VideoStream).OnStreamEventHandler += new OnStreamEvents(this.OnStreamEventHandler);
                
                // Obtain a Reference to the Renderer object
                m_VideoStream.GetCustomRenderer(ref m_RendererAdapter);

                // Tests the Renderer Interface - If a valid pointer is returned
                if (m_RendererAdapter == null)
                {
                    Log("Initialize", TRINITY_LOG_TYPE.ERROR, "Failed to load Rendering Adapter");

		            return TRESULT.TR_RENDERING_ADAPTER_NOT_SET;
                }

                // The adapter receives the same raw XML that was deserialized above. Any non-OK
                // code is reported as TR_RENDERING_ADAPTER_NOT_SET, but m_RendererAdapter stays
                // set, so adapter-based methods will still call it later.
                rtCode = m_RendererAdapter.Initialize(rendererInitializeParameters);
                if (rtCode != TRESULT.TR_OK)
                {
                    Log("Initialize", TRINITY_LOG_TYPE.ERROR, "Failed to initialize Rendering Adapter");
                    return TRESULT.TR_RENDERING_ADAPTER_NOT_SET;
                }
                // The cached mode and pause flag are taken from the stream only after both the
                // stream and the adapter have been set up successfully.
                m_RetrievalMode = m_VideoStream.GetCurrentRetrievalMode();
                m_bPaused = m_VideoStream.IsPaused();
                return rtCode;
            }
	        catch(Exception objException)
	        {
		        // Unlike the other commands, Initialize does not fill the last-error record or
		        // return a code on exceptions. It logs at FATAL and rethrows, so callers must be
		        // ready to catch.
		        Log("Initialize", TRINITY_LOG_TYPE.FATAL, objException.Message);
                throw objException;
	        }

        }

        /*
         * Function Name :Log
         *
         * Description: Logs a message to the logging component
         *              
         *		
         * Parameters:		
         *		strFunName [In] - Name of the function that calls this method
         *      sLogType   [In] - FATAL / ERROR / INFO / DEBUG
         *      strLogMsg  [In] - The message to be logged.
         *
         * Return Values:
         *		
         */

        internal void Log(string strFunName, TRINITY_LOG_TYPE sLogType, string strLogMsg)
        {
            // The null check matters because Cleanup sets the logger to null while later calls,
            // including the finalizer's Cleanup, still route messages through here.
            if (m_Logger != null)
            {
                m_Logger.Log(strFunName, sLogType, strLogMsg);
            }
        }

        /*
         * Function Name :GetLastErrorInfo
         *
         * Description:  Serializes the last error to the supplied reference
         *
         * Parameters:		
         *		LastErrorInfo  [in/out]: On return, will store the Serialized Error Structure
         *
         * Return Values:
         *      True  - On Success
         *      False - On failure (If Serialization fails)
         *
         *		
         */
        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            bool bRet = true;

            // The method returns false when there is no error object, when the serializer reports
            // failure, or when it throws. LastErrorInfo is written only by the serializer.
            try
            {
                if (m_xmlObjLastErrorInfo != null)
                {
                    bRet = TrinityXmlSerializeHelper.SerializeToXmlString(m_xmlObjLastErrorInfo, ref LastErrorInfo);
                }
                else
                {
                    bRet = false;
                };
                return bRet;
            }
            catch (Exception objException)
            {
                Log("GetLastErrorInfo", TRINITY_LOG_TYPE.FATAL, objException.Message);
                return false;
            }
        }

        public TrinityErrorInfo GetLastErrorInfo()
        {
            // This returns the same object the catch blocks write into. Both branches amount to
            // returning the field, including when it is null.
            if (m_xmlObjLastErrorInfo != null)
            {
                return m_xmlObjLastErrorInfo;
            }

            return null;
        }
        /*
         * Function Name :GetID
         *
         * Description:   returns the ID of this instance
         *
         * Parameters:		
         *		
         *
         * Return Values:
         *		The renderer ID
         */
        public uint GetID()
        {
            return m_RendererID;
        }

        /*
         * Function Name :GetInitializeParameters
         *
         * Description:   Returns the Intialize Paramters provided during initialization
         *
         * Parameters:		
         *		initializeParameters [In/Out]: strng reference to store the serialized Parameters Xml
         *
         * Return Values:
         *		
         */
        public TRESULT GetInitializeParameters(ref string initializeParameters)
        {
	        Log("GetInitializeParameters", TRINITY_LOG_TYPE.INFO, "Inside GetInitializeParameters");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                // Tests the Validity of Class-Level Init Params
                if (m_InitParams == null)
                {
			        Log("GetInitializeParameters", TRINITY_LOG_TYPE.ERROR, "Initialize Parameters not available");
			        xErrorCode = TRESULT.TR_INVALID_INPUT;
			        return xErrorCode;
		        }

                bool bRet = TrinityXmlSerializeHelper.SerializeToXmlString(m_InitParams, ref initializeParameters);
                if (!bRet)
		        {
			        Log("GetInitializeParameters", TRINITY_LOG_TYPE.ERROR,"TrinityXmlSerializeHelper Failed to Serialize Init Params");
			        xErrorCode = TRESULT.TR_INVALID_INPUT;;
		        }
		        return xErrorCode;

            }
	        catch(Exception objException)
	        {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetInitializeParameters", (int)TRESULT.TR_UNDEFINED_ERROR, objException.Message);
		        Log("GetInitializeParameters", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }

        }

        /*
         * Function Name :GetCapabilities
         *
         * Description:   Retrieves Renderer capabilities
         *
         * Parameters:		
         *		strCapabilities  [In/Out]  On return, stores the serialized capabilities Xml (format specified in Appendix)
         *
         * Return Values:
         *		
         */
        public TRESULT GetCapabilities(ref string strCapabilities)
        {
	        Log("GetCapabilities", TRINITY_LOG_TYPE.INFO, "Inside GetCapabilities");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                // Capabilities come entirely from the adapter. With no adapter the method returns
                // TR_OK and leaves strCapabilities as it was, so the code alone does not show that
                // nothing was filled in.
                if (m_RendererAdapter != null)
                {
                    xErrorCode = m_RendererAdapter.GetRenderingCapabilities(ref strCapabilities);
                    if (xErrorCode != TRESULT.TR_OK)
                    {
                        Log("GetCapabilities", TRINITY_LOG_TYPE.ERROR, "Failed to get Stream Capabilities");
                        return xErrorCode;
                    }
                }

                return xErrorCode;
	        }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetCapabilities", (int)TRESULT.TR_UNDEFINED_ERROR, objException.Message);
		        Log("GetCapabilities", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :GetRenderingStatus
         *		
         * Description:   Allows an application to retrieve the current status of a specified part of 
                           a video stream while the stream is rendered.
         *		
         * Parameters:		
         *		selector	  [In] : Selects the part of the Stream.Possible values
                                  StreamInfo , AudioInfo , VideoInfo , ClockSync, BufferedPosition;
         *		renderingStatus[In/Out] :   Left unchanged
         *      
         *      
         * Return Values:
         *		
         * Remarks:        Function is not yet implemented
         *
         */
        public TRESULT GetRenderingStatus(string selector, ref string renderingStatus)
        {
            return TRESULT.TR_ACTION_FAILED;
        }

        /*
         * Function Name :GetVideoSourceInfo
         *		
         * Description:   Returns the information regarding the open Source data container.
         *		
         * Parameters:		
         *      videoSourceInfo [In/Out] : Left unchanged
         *		
         * Return Values:
         *		
         * Remarks:        Function is not yet implemented
         *
         */
        public TRESULT GetVideoSourceInfo(ref string videoSourceInfo)
        {
            return TRESULT.TR_ACTION_FAILED;
        }

        /*
         * Function Name :GetConfiguration
         *		
         * Description:   Returns Configuration Information
         *		
         * Parameters:		
         *		selector	  [In] : Chooses the part of the stream state to return as defined earlier in 
                                  GetStateVars.
         *		configurationResult[In/Out] :   Left unchanged
         *      
         * Return Values:
         *		
         * Remarks:        Function is not yet implemented
         *
         */
        public TRESULT GetConfiguration(string selector, ref string configurationResult)
        {
            return TRESULT.TR_ACTION_FAILED;
        }

        /*
         * Function Name :GetCurrentRetrievalMode
         *
         * Description:   Returns Current Retrieval Model
         *
         * Parameters:		
         *		
         *
         * Return Values:
         *		
         */
        public RetrievalMode GetCurrentRetrievalMode()
        {
            Log("GetCurrentRetrievalMode", TRINITY_LOG_TYPE.INFO, "Retrieval Mode: " + Convert.ToString(m_RetrievalMode));
            // This returns the cached field without asking the stream; see m_RetrievalMode for
            // which commands refresh it.
            return m_RetrievalMode;
        }

        /*
         * Function Name :IsPaused
         *
         * Description:   Returns Pause Status
         *
         * Parameters:		
         *		
         *
         * Return Values:
         *		
         */
        public bool IsPaused()
        {
            Log("IsPaused", TRINITY_LOG_TYPE.INFO, "Paused: " + Convert.ToString(m_bPaused));
            // The value is cached. After UnregisterForThrottling it reports true even if the
            // stream itself is still playing, until a command such as StartRendering or Pause
            // refreshes it.
            return m_bPaused;
        }

        public string GetCurrentBitRate()
        {
            // With no stream attached this returns null. Otherwise it returns the stream's own
            // bitrate string, and any exception from the stream reaches the caller because there
            // is no catch here.
            if (m_VideoStream == null)
            {
                Log("GetCurrentBitRate", TRINITY_LOG_TYPE.ERROR, "Stream object reference is NULL");
                return null;
            }

            return m_VideoStream.GetCurrentBitRate();
        }

        /*
         * Function Name :StartRendering
         *
         * Description:   starts playing the audio video data from the open retrieval source
         *
         * Parameters:		
         *		
         *
         * Return Values:
         *		
         */
        public TRESULT StartRendering()
        {
	        Log("StartRendering", TRINITY_LOG_TYPE.INFO, "Inside StartStreaming");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

                if (m_VideoStream == null)
                {
			        Log("StartRendering", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // The cached mode and pause flag are refreshed only when the stream accepts the
		        // start; on a failure code they keep their earlier values.
		        xErrorCode = m_VideoStream.StartStreaming();
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("StartRendering", TRINITY_LOG_TYPE.ERROR, "Stream failed to Start Streaming");
			        return xErrorCode;
		        }
                m_RetrievalMode = m_VideoStream.GetCurrentRetrievalMode();
                m_bPaused = m_VideoStream.IsPaused();
                return xErrorCode;
	        }
	        catch(Exception objException)
	        {
		        // Most commands share this failure pattern: record the exception in the last-error
		        // object, log it as FATAL and return TR_UNDEFINED_ERROR. No exception leaves these
		        // methods.
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "StartRendering", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
                Log("StartRendering", TRINITY_LOG_TYPE.FATAL, objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }
        /*
         * Function Name :StopRendering
         *
         * Description:   stops playing the audio video data from the open retrieval source
         *
         * Parameters:		
         *		
         *
         * Return Values:
         *		
         */
        public TRESULT StopRendering()
        {
	        Log("StopRendering", TRINITY_LOG_TYPE.INFO, "Inside StopRendering");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
                {
			        Log("StopRendering", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // As in StartRendering, the cached state is re-read from the stream only after the
		        // stop succeeds. A stopped stream may report any mode, so nothing is assumed here.
		        xErrorCode = m_VideoStream.StopStreaming();
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("StopRendering", TRINITY_LOG_TYPE.ERROR, "Stream failed to Stop Streaming");
			        return xErrorCode;
		        }
                m_RetrievalMode = m_VideoStream.GetCurrentRetrievalMode();
                m_bPaused = m_VideoStream.IsPaused();
                return xErrorCode;
	        }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "StopRendering", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("StopRendering", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :ChangeRetrievalParameters
         *
         * Description:   Changes the Open Stream Input Parameter
         *
         * Parameters:		
         *		retrievalParameters: OpenStreamInputParameters (format specified in XSD)
         *
         * Return Values:
         *		
         */
        public TRESULT ChangeRetrievalParameters(string retrievalParameters)
        {
	        Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.DEBUG, retrievalParameters);
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
		        {
			        Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // The new parameters go to the stream as unparsed XML, and m_InitParams is not
		        // updated. GetInitializeParameters keeps returning the values from Initialize.
		        xErrorCode = m_VideoStream.ChangeRetrievalParameters(retrievalParameters);
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.ERROR,"Stream failed to Change Retrieval Parameters");
			        return xErrorCode;
		        }
                // Changing the retrieval parameters can switch between live and playback, which is
                // why both cached values are re-read here.
                m_RetrievalMode = m_VideoStream.GetCurrentRetrievalMode();
                m_bPaused = m_VideoStream.IsPaused();
                return xErrorCode;

            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "ChangeRetrievalParameters", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message, 1, retrievalParameters);
		        Log("ChangeRetrievalParameters", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :Live
         *
         * Description:   Changes the function to retrievae data from the open source to retrieval paramters
         *
         * Parameters:		
         *		
         *
         * Return Values:
         *		
         */
        public TRESULT Live()
        {
	        Log("Live", TRINITY_LOG_TYPE.INFO, "Changing Stream Retrieval Type to Live");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
                {
			        Log("Live", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // Live does not query the stream afterwards. It assumes the result of success:
		        // mode Live and not paused.
		        xErrorCode = m_VideoStream.LiveStreaming();
                if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("Live", TRINITY_LOG_TYPE.ERROR, "Stream failed to stream live");
			        return xErrorCode;
		        }
                m_RetrievalMode = RetrievalMode.Live;
		        m_bPaused = false;
		        return xErrorCode;

            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Live", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
                Log("Live", TRINITY_LOG_TYPE.FATAL, objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :Pause
         *
         * Description:   Pauses stream
         *
         * Parameters:		
         *		bPause[In] - True to Pause, False to resume
         *
         * Return Values:
         *		
         */
        public TRESULT Pause(bool bPause)
        {
	        Log("Pause", TRINITY_LOG_TYPE.INFO, "Pausing Stream");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
		        {
			        Log("Pause", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // bPause true pauses and false resumes. The cached flag takes the requested value
		        // only after the stream accepts it. Because m_bPaused gates the CPU callback,
		        // resuming also lets throttling updates through again while the handler is
		        // attached.
		        xErrorCode = m_VideoStream.PauseStreaming(bPause);
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("Pause", TRINITY_LOG_TYPE.ERROR,"Stream failed to Pause");
			        return xErrorCode;
		        }
		        m_bPaused = bPause;

		        return xErrorCode;

            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Pause", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("Pause", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }

        }

        /*
         * Function Name :FastForward
         *
         * Description:   All Trinity Stream to fast forward playback
         *
         * Parameters:		
         *		playbackSpeed [In] - PlaySpeedParameter (format specified in XSD)
         *
         * Return Values:
         *		
         */
        public TRESULT FastForward(string playbackSpeed)
        {
	        Log("FastForward", TRINITY_LOG_TYPE.DEBUG, "PlaybackSpeed: " +  playbackSpeed);
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
		        {
			        Log("FastForward", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // The speed XML goes to the stream unparsed, and the cached mode and pause state
		        // are not touched. IsPaused and GetCurrentRetrievalMode can therefore lag behind
		        // the stream after this call.
		        xErrorCode = m_VideoStream.FastForward(playbackSpeed);
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("FastForward", TRINITY_LOG_TYPE.ERROR, "Stream failed to Fast Forward");
			        return xErrorCode;
		        }
                return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "FastForward", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message, 1, playbackSpeed);
		        Log("FastForward", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :Reverse
         *
         * Description:   All Trinity Stream to play video in reverse
         *
         * Parameters:		
         *		playbackSpeed[In] - PlaySpeedParameter (format specified in XSD)
         *
         * Return Values:
         *		
         */
        public TRESULT Reverse(string playbackSpeed)
        {
	        Log("Reverse", TRINITY_LOG_TYPE.DEBUG, "PlaybackSpeed: " +  playbackSpeed);

	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
                {
			        Log("Reverse", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // Reverse works like FastForward: the stream gets the speed XML as given and the
		        // cached state is left alone.
		        xErrorCode = m_VideoStream.Reverse(playbackSpeed);
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("Reverse", TRINITY_LOG_TYPE.ERROR,"Stream failed to play Reverse");
			        return xErrorCode;
		        }
                return xErrorCode;

            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Reverse", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message, 1, playbackSpeed);
		        Log("Reverse", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :SmoothReverse
         *
         * Description:   All Trinity Stream to reverse play the stream
         *
         * Parameters:		
         *		
         *
         * Return Values:
         *		
         */
        public TRESULT SmoothReverse()
        {
	        Log("SmoothReverse", TRINITY_LOG_TYPE.INFO, "Smooth Reverse Play");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
		        {
			        Log("SmoothReverse", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // SmoothReverse takes no speed argument and, like the other speed commands, leaves
		        // the cached mode and pause flag unchanged.
		        xErrorCode = m_VideoStream.SmoothReverse();
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("SmoothReverse", TRINITY_LOG_TYPE.ERROR,"Stream failed to do Smooth Reverse play");
			        return xErrorCode;
		        }
                return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SmoothReverse", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("SmoothReverse", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :Step
         *
         * Description:   Step forward or back one frame
         *
         * Parameters:		
         *		nOffset[In] - It specifies the frame offset to step
         *
         * Return Values:
         *		
         */
        public TRESULT Step(int nOffset)
        {
	        Log("Step", TRINITY_LOG_TYPE.INFO, "Performing Step operation");

	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
		        {
			        Log("Step", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // nOffset goes to the stream unchanged, so its sign and size are the stream's to
		        // interpret.
		        xErrorCode = m_VideoStream.Step(nOffset);
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("Step", TRINITY_LOG_TYPE.ERROR,"Stream failed to Step");
			        return xErrorCode;
		        }
                // A successful step is taken to mean playback mode. The pause state is read back
                // from the stream instead of assumed, because stepping may pause playback.
                m_RetrievalMode = RetrievalMode.Playback;
                m_bPaused = m_VideoStream.IsPaused();
                return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Step", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message, 1, nOffset);
		        Log("Step", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :SetPlayPostion
         *
         * Description:   Set Play Position of stream
         *
         * Parameters:		
         *		setPositionParameters[In] - SetPositionParameters (format specified in XSD)
         *
         * Return Values:
         *		
         */
        public TRESULT SetPlayPostion(string setPositionParameters)
        {
	        Log("SetPlayPostion", TRINITY_LOG_TYPE.DEBUG, setPositionParameters);
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
		        {
			        Log("SetPlayPostion", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        xErrorCode = m_VideoStream.SetPlayPosition(setPositionParameters);
		        if (xErrorCode != TRESULT.TR_OK)
                {
			        Log("SetPlayPostion", TRINITY_LOG_TYPE.ERROR,"Stream failed to play from specfied position");
			        return xErrorCode;
		        }
                // Only the mode is updated here. The pause flag keeps its cached value, unlike
                // Step, which re-reads it.
                m_RetrievalMode = RetrievalMode.Playback;
                return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetPlayPostion", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message, 1, setPositionParameters);
		        Log("SetPlayPostion", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :SkipFromCurrentPosition
         *
         * Description:   Skip from the current position
         *
         * Parameters:		
         *		skipTime[In] - double skip time
         *
         * Return Values:
         *		
         */
        public TRESULT SkipFromCurrentPosition(double skipTime)
        {
	        Log("SkipFromCurrentPosition", TRINITY_LOG_TYPE.INFO, "Inside SkipFromCurrentPosition");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
                {
			        Log("SkipFromCurrentPosition", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }

		        // The double is truncated toward zero when cast to long, so 2.9 becomes 2 and -1.5
		        // becomes -1. Fractional parts never reach the stream.
		        xErrorCode = m_VideoStream.SkipFromCurrentPosition((long)skipTime);
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("SkipFromCurrentPosition", TRINITY_LOG_TYPE.ERROR,"Stream failed to play from specfied position");
			        return xErrorCode;
		        }
		        m_RetrievalMode = RetrievalMode.Playback;
		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SkipFromCurrentPosition", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("SkipFromCurrentPosition", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }
        /*
         * Function Name :GetCurrentPosition
         *
         * Description:   Get the Current Postion of stream
         *
         * Parameters:		
         *		lastFrameTimestamp[Out] - timestamp of the last frame
         *
         * Return Values:
         *		
         */
        public TRESULT GetCurrentPosition(out DateTime lastFrameTimestamp)
        {
	        Log("GetCurrentPosition", TRINITY_LOG_TYPE.INFO, "Inside GetCurrentPosition");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_VideoStream == null)
                {
                    Log("GetCurrentPosition", TRINITY_LOG_TYPE.ERROR, "Stream object reference is NULL");
                    // An out parameter must be assigned on every path, so the failure paths fill
                    // in the current local time. The timestamp means nothing unless the result is
                    // TR_OK.
                    lastFrameTimestamp = DateTime.Now;
                    return TRESULT.TR_INVALID_INPUT;
                }

		        xErrorCode = m_VideoStream.GetCurrentPosition(out lastFrameTimestamp);
		        if (xErrorCode != TRESULT.TR_OK)
		        {
			        Log("GetCurrentPosition", TRINITY_LOG_TYPE.ERROR,"Stream failed to play from specfied position");
			        return xErrorCode;
		        }
		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetCurrentPosition", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("GetCurrentPosition", TRINITY_LOG_TYPE.FATAL,objException.Message);
                lastFrameTimestamp = DateTime.Now;
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :ChangeBitRate
         *
         * Description:   Changes the stream bitrate
         *
         * Parameters:		
         *		strBitRate[In] - Serialized Xml specifying the new Bit Rate
         *
         * Return Values:
         *      
         */
        public TRESULT ChangeBitRate(string strBitRate)
        {
	        Log("ChangeBitRate", TRINITY_LOG_TYPE.DEBUG, strBitRate);
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

		        if (m_VideoStream == null)
                {
			        Log("ChangeBitRate", TRINITY_LOG_TYPE.ERROR,"Stream object reference is NULL");
			        return TRESULT.TR_INVALID_INPUT;
		        }
		        // The caller's XML goes straight to the stream. The fps methods send their own
		        // BitRate message through the same stream call, so a later EnableFpsControl,
		        // SetMaxFps or CPU callback can replace the frame rate set here.
		        xErrorCode = m_VideoStream.ChangeBitRate(strBitRate);
		        if (xErrorCode != TRESULT.TR_OK)
                {
			        Log("ChangeBitRate", TRINITY_LOG_TYPE.ERROR,"Stream failed to change BitRate");
			        return xErrorCode;
		        }
		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "ChangeBitRate", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("ChangeBitRate", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :RefreshVideoWindow
         *
         * Description:   Refreshes the Video Window
         *
         * Parameters:		
         *		
         *
         * Return Values:
         *		
         */
        public TRESULT RefreshVideoWindow()
        {
	        Log("RefreshVideoWindow", TRINITY_LOG_TYPE.INFO, "Inside RefreshVideoWindow");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

                if (m_RendererAdapter == null)
                {
                    Log("RefreshVideoWindow", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // The adapter call returns nothing, so TR_OK here means only that it did not
                // throw.
                m_RendererAdapter.RefreshVideoWindow();
		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "RefreshVideoWindow", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("RefreshVideoWindow", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }

        }

        /*
         * Function Name :GetCurrentFrame
         *
         * Description:	    Gets the current frame in ITrinityImage format. The interpretation of the image varies
         *                  depending on the setting of the mode Flag. parameter
         *             
         *               
         * Parameters:		
         *		image       [Out]   A frame of Rendering Conatianer interface that is populated by this method        
         *                  
         *               
         * Return Values:
         *		
         */              
        public TRESULT GetCurrentFrame(out ITrinityImage image)
        {
	        Log("GetCurrentFrame", TRINITY_LOG_TYPE.INFO, "Inside GetCurrentFrame");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

                if (m_RendererAdapter == null)
                {
                    Log("GetCurrentFrame", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter reference is null");
                    image = null;
                    return TRESULT.TR_INVALID_INPUT;
                }

                // On both failure paths image is set to null, so the out parameter is always
                // assigned. On success it holds whatever the adapter produced.
                m_RendererAdapter.GetCurrentFrame(out image);

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        xErrorCode = TRESULT.TR_UNDEFINED_ERROR;
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetCurrentFrame", (int)xErrorCode ,objException.Message);
		        Log("GetCurrentFrame", TRINITY_LOG_TYPE.FATAL,objException.Message);
                image = null;
                return xErrorCode;
	        }
        }

        /*
         * Function Name :SaveCurrentFrame
         *
         * Description:	    Saves the Current frame to specfied file location in the specified standard format
         *		
         * Parameters:		
         *		filePath[In] - File Path of the saved file       
         *      imageFormat[In] - Image of the format to save the current frame in
         *
         * Return Values:
         *		
         * Remarks:        Function is not yet implemented
         */
        public TRESULT SaveCurrentFrame(string filePath, STANDARDIMAGEFORMAT imageFormat)
        {
	        Log("SaveCurrentFrame", TRINITY_LOG_TYPE.INFO, "Inside SaveCurrentFrame: Note - No Implementation");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        xErrorCode = TRESULT.TR_ACTION_FAILED;

	        return xErrorCode;
        }

        /*
         * Function Name :PerformDigitalPTZ
         *
         * Description:	    Performs digital pant, tilt and zoom on the specifed frame based on the formats provided
         *              
         *		
         * Parameters:		
         *		PTZParams[In] -  PTZ Configuration
         *
         * Return Values:
         *		
         */
        public TRESULT PerformDigitalPTZ(DigitalPTZConfiguration PTZParams)
        {
	        Log("PerformDigitalPTZ", TRINITY_LOG_TYPE.INFO, "Inside Perform PTZ");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

                if (m_RendererAdapter == null)
                {
                    Log("PerformDigitalPTZ", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // The adapter's outcome is not checked or returned; TR_OK means only that no
                // exception occurred.
                m_RendererAdapter.PerformDigitalPTZ(PTZParams);

                return xErrorCode;

            }
	        catch(Exception objException)
	        {
		        // The catch adds the requested PTZ operation to the error record, so the logged
		        // failure says which operation was attempted.
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "PerformDigitalPTZ", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message, 1, PTZParams.ptzOperation);
		        Log("PerformDigitalPTZ", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :SetColorCorrection
         *
         * Description:	    Performs Color correction such as brightness, gamma, contrast, AE and AWB
         *		
         * Parameters:		
         *		colorCorrectionParameters[In] -  Serialized ColorCorrectionparameters Xml (Format specified in Xsd)
         *
         * Return Values:
         *		
         */
        public TRESULT SetColorCorrection(string colorCorrectionParameters)
        {
	        Log("SetColorCorrection", TRINITY_LOG_TYPE.INFO, colorCorrectionParameters);
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {

                if (m_RendererAdapter == null)
                {
                    Log("SetColorCorrection", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // The colour-correction XML goes to the adapter as given. As with PTZ, the result
                // code reflects only whether an exception occurred.
                m_RendererAdapter.SetColorCorrection(colorCorrectionParameters);

                return xErrorCode;

            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetColorCorrection", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message, 1, colorCorrectionParameters);
		        Log("SetColorCorrection", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :MirrorView
         *
         * Description:	    Performs Mirror operation in the specfied view before displaying
         *		
         * Parameters:		
         *		       
         *
         * Return Values:
         *		
         */
        public TRESULT MirrorView()
        {
	        Log("MirrorView", TRINITY_LOG_TYPE.INFO, "Inside Mirrow View");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("MirrorView", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // Mirroring is done entirely by the adapter, which receives no parameters, so the
                // stream is not involved.
                m_RendererAdapter.MirrorView();

		        return xErrorCode;

            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "MirrorView", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("MirrorView", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }

        /*
         * Function Name :FlipView
         *
         * Description:	    Performs Flip operation in the specfied view before displaying
         *		
         * Parameters:		
         *		       
         *
         * Return Values:
         *		
         */
        public TRESULT FlipView()
        {
	        Log("FlipView", TRINITY_LOG_TYPE.INFO, "Inside Flip View");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("FlipView", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // Flipping works like MirrorView: a parameterless adapter call whose success is
                // inferred from the absence of an exception.
                m_RendererAdapter.FlipView();

		        return xErrorCode;

            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "FlipView", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("FlipView", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
        }
        /*
         * Function Name :GetMouseWheel
         *
         * Description:	    Not supported by this renderer
         *		
         * Parameters:		
         *		       
         *
         * Return Values:
         *		
         */
        public TRESULT GetMouseWheel(int MouseX, int MouseY)
        {

            return TRESULT.TR_ACTION_FAILED;
        }

        /*
         * Function Name :ChangeImmervisionMode
         *
         * Description:	    Methods to vary IM projection and view mode on the fly
         *		
         * Parameters:		                   
         *      modeIndex[In] - mode index
         *
         * Return Values:
         *		
         */
        public TRESULT ChangeImmervisionMode(int modeIndex)
        {

            return TRESULT.TR_ACTION_FAILED;
        }

        /*
         * Function Name :SaveQuadPTZValues
         *
         * Description:	    Methods to Save QuadView PTZ Values
         *		
         * Parameters:		                   
         *      strQuadPTZvalues[In/Out] - Left unchanged
         *
         * Return Values:
         *		
         */
        public TRESULT SaveQuadPTZValues(ref string strQuadPTZvalues)
        {
            return TRESULT.TR_ACTION_FAILED;
        }
        /*
         * Function Name :StarArchiving
         *
         * Description:	    Start Archiving
         *		
         * Parameters:		
         *		parameters[in],         

         * Return Values:
         *		
         */
		public TRESULT StarArchiving(string archieveParameters)
		{
            Log("StarArchiving", TRINITY_LOG_TYPE.DEBUG, archieveParameters);
			TRESULT						xErrorCode				= TRESULT.TR_OK;
			xErrorCode = TRESULT.TR_ACTION_FAILED;
			Log("StarArchiving", TRINITY_LOG_TYPE.ERROR,"Archiving is not implemented");
			return xErrorCode;
		}

        /*
         * Function Name :StopArchiving
         *
         * Description:	    Stop Archiving
         *		
         * Parameters:		                  

         * Return Values:
         *		
         */
		public TRESULT StopArchiving()
		{
	        Log("StopArchiving", TRINITY_LOG_TYPE.INFO, "Inside StopArchiving");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;
			xErrorCode = TRESULT.TR_ACTION_FAILED;
			Log("StopArchiving", TRINITY_LOG_TYPE.ERROR,"Archiving is not implemented");
			return xErrorCode;
		}

        /*
         * Function Name :SetLoopPlaybackParams
         *
         * Description:	    
         *		
         * Parameters:		
         *		startTime,endTime         

         * Return Values:
         *		
         */
        public TRESULT SetLoopPlaybackParams(DateTime startTime, DateTime endTime)
        {
            Log("SetLoopPlaybackParams", TRINITY_LOG_TYPE.INFO, "Inside SetLoopPlaybackParams");
            TRESULT xErrorCode = TRESULT.TR_OK;

            try
            {
                if (m_VideoStream == null)
                {
                    Log("SetLoopPlaybackParams", TRINITY_LOG_TYPE.ERROR, "Video Stream object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // The start and end times go to the stream as given. This class does not check
                // their order or store them.
                xErrorCode = m_VideoStream.SetLoopPlaybackParams(startTime, endTime);
                if (xErrorCode != TRESULT.TR_OK)
                {
                    Log("SetLoopPlaybackParams", TRINITY_LOG_TYPE.ERROR, "SetLoopPlaybackParams is failed");
                    return xErrorCode;
                }
                return xErrorCode;
            }
            catch (Exception objException)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetLoopPlaybackParams", (int)TRESULT.TR_UNDEFINED_ERROR, objException.Message);
                Log("SetLoopPlaybackParams", TRINITY_LOG_TYPE.FATAL, objException.Message);
                return TRESULT.TR_UNDEFINED_ERROR;
            }
        }

        /*
         * Function Name :StartLoopPlayback
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT StartLoopPlayback()
        {
            Log("StartLoopPlayback", TRINITY_LOG_TYPE.INFO, "Inside StartLoopPlayback");
            TRESULT xErrorCode = TRESULT.TR_OK;

            try
            {
                if (m_VideoStream == null)
                {
                    Log("StartLoopPlayback", TRINITY_LOG_TYPE.ERROR, "Video Stream object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // This class keeps no loop state of its own. The range set by
                // SetLoopPlaybackParams and the looping flag both live in the stream, which
                // IsLooping asks.
                xErrorCode = m_VideoStream.StartLoopPlayback();
                if (xErrorCode != TRESULT.TR_OK)
                {
                    Log("StartLoopPlayback", TRINITY_LOG_TYPE.ERROR, "StartLoopPlayback is failed");
                    return xErrorCode;
                }
                return xErrorCode;
            }
            catch (Exception objException)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "StartLoopPlayback", (int)TRESULT.TR_UNDEFINED_ERROR, objException.Message);
                Log("StartLoopPlayback", TRINITY_LOG_TYPE.FATAL, objException.Message);
                return TRESULT.TR_UNDEFINED_ERROR;
            }
        }

        /*
         * Function Name :StopLoopPlayback
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT StopLoopPlayback()
        {
            Log("StopLoopPlayback", TRINITY_LOG_TYPE.INFO, "Inside StopLoopPlayback");
            TRESULT xErrorCode = TRESULT.TR_OK;

            try
            {
                if (m_VideoStream == null)
                {
                    Log("StopLoopPlayback", TRINITY_LOG_TYPE.ERROR, "Video Stream object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // Stopping the loop does not touch the cached mode or pause flag.
                xErrorCode = m_VideoStream.StopLoopPlayback();
                if (xErrorCode != TRESULT.TR_OK)
                {
                    Log("StopLoopPlayback", TRINITY_LOG_TYPE.ERROR, "StopLoopPlayback is failed");
                    return xErrorCode;
                }
                return xErrorCode;
            }
            catch (Exception objException)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "StopLoopPlayback", (int)TRESULT.TR_UNDEFINED_ERROR, objException.Message);
                Log("StopLoopPlayback", TRINITY_LOG_TYPE.FATAL, objException.Message);
                return TRESULT.TR_UNDEFINED_ERROR;
            }
        }

        public bool IsLooping()
        {
            try
            {
                // A missing stream and an exception both give false, so false does not tell "not
                // looping" apart from "unknown".
                if (m_VideoStream != null)
                {
                    return m_VideoStream.IsLooping();
                }
                return false;
            }
            catch (Exception objException)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "IsLooping", (int)TRESULT.TR_UNDEFINED_ERROR, objException.Message);
                Log("IsLooping", TRINITY_LOG_TYPE.FATAL, objException.Message);
                return false;
            }
        }

        public bool IsZoomed()
        {
            try
            {
                // Not implimented for DeviceCustomRenderer.cs
                return false;
            }
            catch (Exception objException)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "IsZoomed", (int)TRESULT.TR_UNDEFINED_ERROR, objException.Message);
                Log("IsZoomed- Not implimented for DeviceCustomRenderer.cs", TRINITY_LOG_TYPE.FATAL, objException.Message);
                return false;
            }
        }

        /*
         * Function Name :DrawText
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT DrawText(TextProperty textProp, out uint textID)
	    {
	        Log("DrawText", TRINITY_LOG_TYPE.INFO, "Inside Draw Text");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("DrawText", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    textID = 0;
                    return TRESULT.TR_INVALID_INPUT;
                }

                // The adapter assigns the text ID, which ModifyText and RemoveText take later. On
                // the failure paths the ID is 0.
                xErrorCode = m_RendererAdapter.DrawText(textProp, out textID);

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "DrawText", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("DrawText", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        textID = 0;
                return TRESULT.TR_UNDEFINED_ERROR;
	        }
	    }

        /*
         * Function Name :ModifyText
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT ModifyText(uint textID, TextProperty textProp)
	    {
	        Log("ModifyText", TRINITY_LOG_TYPE.INFO, "Inside Modify Text");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("ModifyText", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // ModifyText passes the full uint ID to the adapter, unlike RemoveText.
                xErrorCode = m_RendererAdapter.ModifyText(textID, textProp);

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "ModifyText", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("ModifyText", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
	    }

        /*
         * Function Name :RemoveText
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT RemoveText(uint textID)
	    {
	        Log("RemoveText", TRINITY_LOG_TYPE.INFO, "Inside Remove Text");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("RemoveText", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // The ID is narrowed to ushort for the adapter, so IDs above 65535 lose their high
                // bits unless overflow checking is enabled (65536 becomes 0).
                xErrorCode = m_RendererAdapter.RemoveText((ushort)textID);

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "RemoveText", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("RemoveText", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
	    }

        /*
         * Function Name :TextOverlay
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT TextOverlay(bool bEnable)
	    {
	        Log("TextOverlay", TRINITY_LOG_TYPE.INFO, "Inside Text Overlay Enalble");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("TextOverlay", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // Unlike the view operations above, this and the following overlay methods return
                // the adapter's own result code.
                xErrorCode = m_RendererAdapter.TextOverlay(bEnable);

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "TextOverlay", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("TextOverlay", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
	    }

        /*
         * Function Name :RenderTimeStamp
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT RenderTimeStamp(bool bRenderTimeStamp)
	    {
	        Log("RenderTimeStamp", TRINITY_LOG_TYPE.INFO, "Inside Render TimeStamp ");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("RenderTimeStamp", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // The flag is forwarded to the adapter as given, and its result code is returned
                // unchanged.
                xErrorCode = m_RendererAdapter.RenderTimeStamp(bRenderTimeStamp);

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "RenderTimeStamp", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("RenderTimeStamp", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
	    }

        /*
         * Function Name :MaintainAspectRatio
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectaRatioType)
	    {
	        Log("MaintainAspectRatio", TRINITY_LOG_TYPE.INFO, "Inside MaintainAspectRatio ");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("MaintainAspectRatio", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                // The aspect-ratio choice goes to the adapter, and its result code is returned
                // unchanged.
                xErrorCode = m_RendererAdapter.MaintainAspectRatio(aspectaRatioType);

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "MaintainAspectRatio", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("MaintainAspectRatio", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
	    }

        /*
         * Function Name :SuspendRendering
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT SuspendRendering(bool bSuspend)
	    {
	        // No Trace 

	        try
	        {
                TRESULT xErrorCode = TRESULT.TR_OK;

                // With no stream attached this still reports TR_OK. Only the exception path logs
                // anything.
                if (m_VideoStream != null)
                { 
                    xErrorCode = m_VideoStream.SuspendRendering(bSuspend);
                }

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SuspendRendering", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("SuspendRendering", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
	    }

        /*
         * Function Name :EnableDiagnosticMode
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT EnableDiagnosticMode(bool bDiagnosticMode)
	    {
            //Not implementied for this renderer
            return TRESULT.TR_ACTION_FAILED;
	    }

        /*
         * Function Name :EnableFpsControl
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT EnableFpsControl(bool bFpsControlFlag)
	    {
            lock (m_lockForThisObj)
            {
                TRESULT xErrorCode = TRESULT.TR_OK;
                // 1800 is in the fps-times-60 unit, that is 30 fps. It is used when control is
                // being disabled and when no cap has been set.
                ushort usMaxFps = 1800; // DEFAULT_MAX_FPS
                string strXml;
                try
                {
                    if (m_RendererAdapter != null)
                    {
                        // The adapter is told first and the stored flag follows, so an exception
                        // from the adapter leaves m_bEnableFpsControl unchanged.
                        m_RendererAdapter.EnableFpsControl(bFpsControlFlag);

                        m_bEnableFpsControl = bFpsControlFlag;

                        if (true == bFpsControlFlag)
                        {
                            // Removing before adding keeps exactly one subscription from this
                            // method, even when EnableFpsControl(true) is called repeatedly.
                            RenderingLoadManager.PerformanceMonitoringEvent -= new HandlerForCPUMonitoring(OnPerformanceMonitoringEvent);
                            RenderingLoadManager.PerformanceMonitoringEvent += new HandlerForCPUMonitoring(OnPerformanceMonitoringEvent);
                            // With a cap from SetMaxFps (1..30 fps), the starting rate is the cap;
                            // 20 fps gives 1200. Without a cap it stays at 1800, that is 30 fps.
                            if (m_nMaxFps > 0)
                                usMaxFps = Convert.ToUInt16(m_nMaxFps * 60);
                        }
                        else
                        {
                            // Disabling detaches the callback, and because usMaxFps keeps its 1800
                            // default, the rate is reset to 30 fps regardless of any cap.
                            RenderingLoadManager.PerformanceMonitoringEvent -= new HandlerForCPUMonitoring(OnPerformanceMonitoringEvent);
                        }

                        // The stream's result becomes the return value. The adapter cap and
                        // m_nCurrentFps below are updated whether or not the stream accepted the
                        // change; 1200 gives SetMaxFps(20) and a current rate of 20. With no
                        // stream the method returns TR_OK.
                        m_bitRateMaxFps.frameRate = Convert.ToUInt32(usMaxFps);
                        strXml = "";
                        TrinityXmlSerializeHelper.SerializeToXmlString(m_bitRateMaxFps, ref strXml);
                        if (m_VideoStream != null)
                        {
                            xErrorCode = TRESULT.TR_INVALID_INPUT;
                            xErrorCode = m_VideoStream.ChangeBitRate(strXml);
                        }
                        m_RendererAdapter.SetMaxFps(Convert.ToUInt16(usMaxFps/60));
                        m_nCurrentFps = Convert.ToUInt16(usMaxFps / 60);
                    }
                    else
                    {
                        Log("EnableFpsControl", TRINITY_LOG_TYPE.ERROR, "m_RendererAdapter = null,Failed to Enable Fps Control");
                        xErrorCode = TRESULT.TR_INVALID_INPUT;
                    }
                    return xErrorCode;
                }
                catch (Exception objException)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "EnableFpsControl", (int)TRESULT.TR_UNDEFINED_ERROR, objException.Message);
                    Log("EnableFpsControl", TRINITY_LOG_TYPE.FATAL, objException.Message);
                    return TRESULT.TR_UNDEFINED_ERROR;
                }
            }
	    }

        /*
         * Function Name :SetMaxFps
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT SetMaxFps(ushort nMaxFps)
        {
            lock (m_lockForThisObj)
            {
                TRESULT xErrorCode = TRESULT.TR_OK;
                string strXml;
                try
                {
                    // The cap is pushed to the stream and the adapter even while fps control is
                    // disabled, since m_bEnableFpsControl is not checked here.
                    if (m_RendererAdapter != null)
                    {
                        // This converts to the fps-times-60 unit. Convert.ToUInt16 throws
                        // OverflowException above 1092 fps, because 1093 × 60 exceeds 65535. That
                        // exception escapes the inner try, and the outer catch turns it into
                        // TR_UNDEFINED_ERROR.
                        m_bitRateMaxFps.frameRate = Convert.ToUInt16(nMaxFps * 60);

                        try
                        {
                            ushort usMaxFps = 1800;
                            // Zero or anything above 1800 becomes 1800, so SetMaxFps(0) and
                            // SetMaxFps(45) both give a 30 fps cap, while SetMaxFps(15) keeps 900.
                            if (m_bitRateMaxFps.frameRate > usMaxFps || m_bitRateMaxFps.frameRate == 0)
                            {
                                m_bitRateMaxFps.frameRate = Convert.ToUInt32(usMaxFps);
                            }
                        }
                        catch (Exception exMaxFps)
                        {
                            Log("SetMaxFps", TRINITY_LOG_TYPE.FATAL, "#### Exception in setting fps. " + exMaxFps.Message);
                        }

                        strXml = "";
                        TrinityXmlSerializeHelper.SerializeToXmlString(m_bitRateMaxFps, ref strXml);
                        if (m_VideoStream != null)
                        {
                            xErrorCode = TRESULT.TR_INVALID_INPUT;
                            xErrorCode = m_VideoStream.ChangeBitRate(strXml);
                            // m_nCurrentFps advances only when the stream accepts the change. The
                            // adapter and m_nMaxFps below are updated regardless, so the cap can
                            // differ from the rate actually in effect.
                            if (xErrorCode == TRESULT.TR_OK)
                            {
                                m_nCurrentFps = Convert.ToUInt16(m_bitRateMaxFps.frameRate / 60);
                            }
                        }
                        m_RendererAdapter.SetMaxFps(Convert.ToUInt16(m_bitRateMaxFps.frameRate / 60));
                        // The stored cap is in plain frames per second, for example 900 / 60 = 15.
                        // EnableFpsControl and the CPU callback read it.
                        m_nMaxFps = Convert.ToUInt16(m_bitRateMaxFps.frameRate / 60);
                    }
                    else
                    {
                        Log("SetMaxFps", TRINITY_LOG_TYPE.ERROR, "m_RendererAdapter = null,Failed to Set MaxFps");
                        xErrorCode = TRESULT.TR_INVALID_INPUT;
                    }
                    return xErrorCode;
                }
                catch (Exception objException)
                {
                    ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetMaxFps", (int)TRESULT.TR_UNDEFINED_ERROR, objException.Message);
                    Log("SetMaxFps", TRINITY_LOG_TYPE.FATAL, objException.Message);
                    return TRESULT.TR_UNDEFINED_ERROR;
                }
            }
        }

        /*
         * Function Name :MuteAudio
         *
         * Description:	   
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT MuteAudio(bool bToggle)
	    {
	        Log("MuteAudio", TRINITY_LOG_TYPE.INFO, "Inside MuteAudio");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("MuteAudio", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }
                // The stream is tried first. If there is no stream, or the stream answers
                // TR_ACTION_FAILED, the adapter does the mute instead. The adapter null check
                // above runs first, so a missing adapter fails the call even if the stream could
                // mute.
                xErrorCode = (m_VideoStream != null) ? m_VideoStream.MuteAudio(bToggle) : TRESULT.TR_ACTION_FAILED;
                if(xErrorCode == TRESULT.TR_ACTION_FAILED)
                    xErrorCode = m_RendererAdapter.MuteAudio(bToggle);

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "MuteAudio", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("MuteAudio", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
	        }
	    }

        /*
         * Function Name :SetVolume
         *
         * Description:	    
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public TRESULT SetVolume(int iVolume)
	    {
	        Log("SetVolume", TRINITY_LOG_TYPE.INFO, "Inside SetVolume");
	        TRESULT						xErrorCode				= TRESULT.TR_OK;

	        try
	        {
                if (m_RendererAdapter == null)
                {
                    Log("SetVolume", TRINITY_LOG_TYPE.ERROR, "Rendering Adapter object reference is NULL");
                    return TRESULT.TR_INVALID_INPUT;
                }

                xErrorCode = m_RendererAdapter.SetVolume(iVolume);
                // When the adapter cannot set the volume, the wave device gets a 0–100 volume
                // scaled by 655: 50 gives 32750 and 100 gives 65500. The method still returns the
                // adapter's TR_ACTION_FAILED after this fallback. Inputs outside 0–100 leave the
                // ushort range, and the cast wraps unless overflow checking is on; 101 gives 619.
                if (xErrorCode == TRESULT.TR_ACTION_FAILED)
                {
                    // Calculate the volume in the 0 to 65535 ( Ushort retricted value which is required by the sound device).
                    m_objWaveSoundDevice.Volumne = (ushort)(655 * iVolume);
                }

		        return xErrorCode;
            }
	        catch(Exception objException)
	        {
		        ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetVolume", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
		        Log("SetVolume", TRINITY_LOG_TYPE.FATAL,objException.Message);
		        return TRESULT.TR_UNDEFINED_ERROR;
            }
            
        }

        /*
         * Function Name :OnStreamEventHandler
         *
         * Description:	   Forwards stream events to the renderer event subscribers
         *		
         * Parameters:		               

         * Return Values:
         *		
         */
        public void OnStreamEventHandler(string EventMsg)
        {
	        // Notify renderer event
	        if (OnRMRendererEvent != null)
	        {
                // Initialize registers this handler on the stream. Messages are passed on
                // unchanged, and with no subscribers they are dropped.
                OnRMRendererEvent(EventMsg);
	        }
        }

        /// <summary>
        /// EnableFpsControl(true) attaches this throttling callback to RenderingLoadManager. The
        /// callback bounds the suggested rate by the cap and, when the result differs from the
        /// current rate, sends it to the stream and the adapter. currentCpu plays no part in the
        /// decision.
        /// </summary>
        public void OnPerformanceMonitoringEvent(float currentCpu, int suggestedfps)
		{
			try
			{
                // The pause flag is read before the lock is taken, so a paused or unregistered
                // renderer returns without contending with EnableFpsControl or SetMaxFps.
                if (m_bPaused == true)
                    return;

				TRESULT xErrorCode = TRESULT.TR_OK;
				lock(m_lockForThisObj)
				{
                    // Getting the input
                    if (suggestedfps > m_nMaxFps && m_nMaxFps > 0)
                    {
                        // For example, with a cap of 20 a suggestion of 25 becomes 20. With no cap
                        // (0) the suggestion passes through unchanged, even above 30 fps.
                        suggestedfps = m_nMaxFps;
                    }

                    // The comparison uses the clamped value, so repeated suggestions above the cap
                    // cost nothing once the cap rate is in effect.
                    if (m_nCurrentFps == suggestedfps)
                        return;

                    // Changing the Rendering currentFps
                    if (m_RendererAdapter != null && m_bEnableFpsControl == true)
                    {
                        // Convert.ToUInt16 throws for a negative suggestion or one above 1092. The
                        // catch below records and logs that, and no rate changes.
                        m_bitRateMaxFps.frameRate = Convert.ToUInt16(suggestedfps * 60);
                        string strXml = "";
                        TrinityXmlSerializeHelper.SerializeToXmlString(m_bitRateMaxFps, ref strXml);

                        // After a failed stream change, the next 20 events skip the stream and
                        // update only the adapter, then one retry is made. A failure sets 20,
                        // twenty events count it down to 0, and the twenty-first tries again.
                        // Those events get through because m_nCurrentFps was not updated.
                        if (m_SkipFrames == 0)
                        {
                            if (m_VideoStream != null)
                            {
                                xErrorCode = TRESULT.TR_INVALID_INPUT;
                                xErrorCode = m_VideoStream.ChangeBitRate(strXml);
                            }
                            // With no stream, the code is still TR_OK, so the rate is recorded as
                            // current without any stream call.
                            if (xErrorCode == TRESULT.TR_OK)
                            {
                                m_nCurrentFps = Convert.ToUInt16(suggestedfps);
                                m_SkipFrames = 0;
                            }
                            else
                            {
                                // To stop spamming of the logs.
                                m_SkipFrames = 20;
                            }
                        }
                        else if (m_SkipFrames > 0)
                        {
                            --m_SkipFrames;
                        }

                        // The adapter always gets the new rate, even while stream updates are
                        // skipped or have failed. The display rate and the stream rate can
                        // therefore differ until a retry succeeds.
                        m_RendererAdapter.SetMaxFps(Convert.ToUInt16(suggestedfps));
                    }
				}
			}
			catch(Exception objException)
			{
				// The handler returns void, so failures show up only through the last-error record
				// and the log.
				ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "SetMaxFps", (int)TRESULT.TR_UNDEFINED_ERROR,objException.Message);
				Log("OnPerformanceMonitoringEvent", TRINITY_LOG_TYPE.FATAL,objException.Message);
			}

		}

        #endregion

        /*
         * Function Name : StreamUniqueIDSpecified
         *
         * Description	: Gets the flag which indicates whether StreamUniqueID is specified or not.
         *
         *-------------------------------------------------------------------------
         * Parameters: N/A
         *      
         * Return Values: Always false for this renderer
        */
        public bool StreamUniqueIDSpecified
        {
            // Assignments are ignored, so the getter keeps returning false whatever a caller sets.
            set { }
            get { return false; }
        }


        /*
         * Function Name : CameraAddress
         *
         * Description	: Gets the camera address of the device
         *
         *-------------------------------------------------------------------------
         * Parameters: N/A
         *      
         * Return Values: Always zero for this renderer
        */
        public int CameraAddress
        {
            // The value set is discarded; reads always give 0.
            set { }
            get { return 0; }
        }

        /*
         * Function Name : MasterDeviceID
         *
         * Description	: Gets or sets the device id of the master camera he device(use case for a 
         *                quad view where each view is treated as a camera and only one
         *                of the view needs to communicate with the hardware for PTZ. 
         *
         *-------------------------------------------------------------------------
         * Parameters: N/A
         *      
         * Return Values: Always 0 (zero) for this renderer.
        */
        public int MasterDeviceID
        {
            get { return 0; }
            // As with CameraAddress, the setter does nothing and the getter is constant.
            set { }
        }

        /*
         * Function Name : UniqueKey
         *
         * Description	: Gets the UniqueKey of the device instance.
         *
         *-------------------------------------------------------------------------
         * Parameters: N/A
         *      
         * Return Values: Always an Empty String for this renderer
        */
        public string UniqueKey
        {
            // The setter discards its value, so every read gives the empty string literal.
            set { }
            get { return ""; }
        }

        /// <summary>
        /// This always reads false, whatever has been written into m_xmlObjLastErrorInfo. Use the
        /// result codes or GetLastErrorInfo to detect failures.
        /// </summary>
        public bool ErrorOccured
        {
            get { return false; }
        }

        /// <summary>
        /// The annotation options are accepted and ignored; nothing is passed to the adapter or the
        /// stream.
        /// </summary>
        public void ChangeAnnotationOption(AnnotationOSDOption textDisplayFlags)
        {
        }

        StreamDeviceKey IRMRenderer2.RefID
        {
            // The key is stored and returned as given, with no checks and no use elsewhere in this
            // class.
            get { return _RefID; }
            set { _RefID = value; }
        }
    }
}
