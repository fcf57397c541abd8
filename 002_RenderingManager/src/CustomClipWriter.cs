/*
 * Wraps an ICustomClipWriter supplied by the caller so it can be driven through IRMClipWriter
 * under a given writer ID and device ID. Initialize subscribes to the wrapped writer's two events
 * and initializes it with the XML parameters and both IDs. It then parses the same XML into
 * clipExportInitParams and only after that stores the writer. StartClipGeneration,
 * CancelClipGeneration and GetProgress forward to the stored writer and return TR_ERROR_ENODATA
 * until one has been stored. Stream events are rewritten to name this writer as source and the
 * device as parent before being raised through OnRMClipWriterEvent; custom-writer events pass
 * through unchanged. Exceptions in the forwarding methods are recorded in a TrinityErrorInfo,
 * logged and returned as TR_EXCEPTION.
 */
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Device;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;
using System;
namespace Trinity.Services.RenderingManager
{
    internal class CustomClipWriter : IRMClipWriter
    {

        #region Private Member Variables

        /// <summary>
        /// Null until Initialize succeeds and again after Cleanup; each forwarding method checks it
        /// before calling through.
        /// </summary>
        private ICustomClipWriter m_CustomClipWriter = null;
        /// <summary>
        /// Parsed copy of the init XML, read by VideoSource; null until Initialize gets past
        /// deserialization.
        /// </summary>
        private clipExportInitParams m_clipInitParam = null;
        private uint m_ClipWriterID;
        private uint m_DeviceID;
        private string m_DeviceType;
        private string m_DeviceAddress;
        private ITrinityLogger m_Logger;

        #endregion

        #region Public Member Variables

        public uint ClipWriterID
        {
            get
            {
                return m_ClipWriterID;
            }
        }

        public uint DeviceID
        {
            get
            {
               return m_DeviceID;
            }
        }
       public int VideoSource
        {
            get
            {
                // Before the parameters are parsed this reports -1; afterwards videoSource goes
                // through Convert.ToInt32, which throws if the value can't be converted.
                if (m_clipInitParam != null)
                {
                    return Convert.ToInt32(m_clipInitParam.videoSource);
                }
                return -1;
            }
        }

        /// <summary>
        /// The single outgoing channel for both kinds of inner event.
        /// </summary>
        public event RenderingManagerEvent OnRMClipWriterEvent;

        #endregion

        public uint GetID()
        {
            return m_ClipWriterID;
        }

        private TrinityErrorInfo m_xmlObjLastErrorInfo = new TrinityErrorInfo();

        #region Constructor / Destructor

        public CustomClipWriter(uint clipWriterId, uint DeviceID)
        {
            m_ClipWriterID = clipWriterId;
            m_DeviceID = DeviceID;
            // Each instance gets its own logger, named after this object's ToString.
            m_Logger = new TrinityLogger();
            m_Logger.Initialize(this.ToString());
        }

        ~CustomClipWriter()
        {
            Cleanup();
        }

        /// <summary>
        /// Log it
        /// </summary>
        internal void Log(string strFunName, TRINITY_LOG_TYPE sLogType, string strLogMsg)
        {
            // Messages are dropped when no logger exists.
            if (m_Logger != null)
            {
                m_Logger.Log(strFunName, sLogType, strLogMsg);
            }
        }

        public void Cleanup()
        {
            try
            {
                if (m_CustomClipWriter != null)
                {
                    // If the wrapped Cleanup throws, the reference stays set and the error is
                    // recorded rather than rethrown, so the finalizer path does not throw.
                    m_CustomClipWriter.Cleanup();
                    m_CustomClipWriter = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Cleanup", (int)TRESULT.TR_EXCEPTION, ex.Message);
            }
        }

        #endregion

        #region Public Member Methonds


        /// <summary>
        /// Initialize Clip writer device
        /// </summary>
        /// <param name="customClipWriter">Custom clip writer to wrap</param>
        /// <param name="strClipExportInitParams">Clip export init parameters as XML</param>
        /// <param name="DeviceType">Type of the device</param>
        /// <param name="DeviceAddress">Address of the device</param>
        public TRESULT Initialize(ICustomClipWriter customClipWriter, string strClipExportInitParams, string DeviceType, string DeviceAddress)
        {
            Log("Initialize", TRINITY_LOG_TYPE.DEBUG_WARN, "Inside Initialize");
            TRESULT tResult = TRESULT.TR_OK;
            try
            {
                // Device type and address are stored even when the call is then rejected for a
                // null writer.
                m_DeviceType = DeviceType;
                m_DeviceAddress = DeviceAddress;
                if (customClipWriter == null)
                {
                    Log("Initialize", TRINITY_LOG_TYPE.ERROR_MESSAGE, "Failed to Initialize: ICustomClipWriter object is NULL");
                    return TRESULT.TR_ERROR_ARGUMENT;
                }
                // Handlers are attached before the inner Initialize so that events raised during
                // initialization are already forwarded.
                customClipWriter.OnCustomClipWriterEvent += new CustomClipWriterEvent(m_CustomClipWriter_OnCustomClipWriterEvent);
                customClipWriter.OnStreamEventHandler += new OnStreamEvents(CustomClipWriter_OnStreamEventHandler);
                customClipWriter.Initialize(strClipExportInitParams, m_ClipWriterID, m_DeviceID);
                // The XML is parsed only after the inner writer has accepted it. If either step
                // throws, the writer is never stored and the forwarding methods keep returning
                // TR_ERROR_ENODATA.
                m_clipInitParam = (clipExportInitParams)TrinityXmlSerializeHelper.DeserializeXmlString(strClipExportInitParams, typeof(clipExportInitParams));
                m_CustomClipWriter = customClipWriter;
                return tResult;
            }
            catch (Exception ex)
            {
                Log("Initialize", TRINITY_LOG_TYPE.DEBUG_ERROR, ex.Message);
                // Delegates compare equal by target and method, so these new delegate instances
                // remove the handlers added above before the exception is rethrown.
                customClipWriter.OnCustomClipWriterEvent -= new CustomClipWriterEvent(m_CustomClipWriter_OnCustomClipWriterEvent);
                customClipWriter.OnStreamEventHandler -= new OnStreamEvents(CustomClipWriter_OnStreamEventHandler);
                throw ex; ;
            }
        }

        private void CustomClipWriter_OnStreamEventHandler(string eventMsg)
        {
            // For example, writer 5 on device 2 turns any incoming message into one with sourceID
            // 5 and sourceParentID 2. A parse or serialization error is not caught here and goes
            // back to whatever raised the event.
            RenderingEventMsg rndEventMsg = (RenderingEventMsg)TrinityXmlSerializeHelper.DeserializeXmlString(eventMsg,
                                                                                             typeof(RenderingEventMsg));
            rndEventMsg.sourceID = m_ClipWriterID;
            rndEventMsg.sourceParentID = m_DeviceID;
            // The rewritten XML replaces eventMsg, so listeners receive the stamped version rather
            // than the original.
            TrinityXmlSerializeHelper.SerializeToXmlString(rndEventMsg, ref eventMsg);
            if (OnRMClipWriterEvent != null)
            {
                OnRMClipWriterEvent(eventMsg);
            }
        }

        public bool IsCustomClipWriter()
        {
            return true;
        }

        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            // A failure inside the serializer is logged and reported as false rather than thrown.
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
                Log("GetLastErrorInfo", TRINITY_LOG_TYPE.DEBUG_ERROR, ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Starts Clip Generation
        /// </summary>
        public TRESULT StartClipGeneration()
        {
            TRESULT tResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipWriter != null)
                {
                    // The wrapped writer's own result is passed back as is.
                    tResult = m_CustomClipWriter.StartClipGeneration();
                }
                else
                {
                    tResult = TRESULT.TR_ERROR_ENODATA;
                }
                return tResult;
            }
            catch (Exception ex)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "StartClipGeneration", (int)TRESULT.TR_EXCEPTION, ex.Message);
                Log("StartClipGeneration", TRINITY_LOG_TYPE.DEBUG_ERROR, ex.Message);
                return TRESULT.TR_EXCEPTION;
            }

        }

        /// <summary>
        /// Cancel Clip Generation
        /// </summary>
        public TRESULT CancelClipGeneration()
        {
            TRESULT tResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipWriter != null)
                {
                    // This reports TR_OK whenever the wrapped call returns without throwing.
                    m_CustomClipWriter.CancelClipGeneration();
                }
                else
                {
                    tResult = TRESULT.TR_ERROR_ENODATA;
                }
                return tResult;
            }
            catch (Exception ex)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "CancelClipGeneration", (int)TRESULT.TR_EXCEPTION, ex.Message);
                Log("CancelClipGeneration", TRINITY_LOG_TYPE.DEBUG_ERROR, ex.Message);
                return TRESULT.TR_EXCEPTION;
            }
        }

        /// <summary>
        /// Set title image
        /// </summary>
        public TRESULT SetTitleImage(string titleImageInfo, ulong timeToRender)
        {
            return TRESULT.TR_NOTIMPLEMENTED;
        }

        /// <summary>
        /// Set poster image
        /// </summary>
        public TRESULT SetPosterImage(string posterImageInfo, ulong timeToRender)
        {
            return TRESULT.TR_NOTIMPLEMENTED;
        }

        /// <summary>
        /// returns the current state of export
        /// </summary>
        public TRESULT GetProgress(out DateTime currentPosition, out int progressPercentage)
        {
            // Outputs are set first so callers get a default DateTime and -1 when no writer is
            // stored or the call throws; otherwise the wrapped GetProgress overwrites them by
            // reference.
            currentPosition = new DateTime();
            progressPercentage = -1;
            TRESULT tResult = TRESULT.TR_OK;
            try
            {
                if (m_CustomClipWriter != null)
                {
                    m_CustomClipWriter.GetProgress(ref currentPosition, ref progressPercentage);
                }
                else
                {
                    tResult = TRESULT.TR_ERROR_ENODATA;
                }
                return tResult;
            }
            catch (Exception ex)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetProgress", (int)TRESULT.TR_EXCEPTION, ex.Message);
                Log("GetProgress", TRINITY_LOG_TYPE.DEBUG_ERROR, ex.Message);
                return TRESULT.TR_EXCEPTION;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Event received from CustomClipWriter
        /// </summary>
        public void m_CustomClipWriter_OnCustomClipWriterEvent(string eventMsg)
        {
            // Events from the custom writer are passed on unchanged, with no source or parent
            // stamping.
            if (OnRMClipWriterEvent != null)
            {//raise event to parent device no changes
                OnRMClipWriterEvent(eventMsg);
            }
        }

        public StreamDeviceKey RefID { get; set; }
        #endregion
    }
}
