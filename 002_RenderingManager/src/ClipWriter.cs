/*
 * Writes one video clip to a file by connecting a video stream to a COM clip writer and reporting
 * progress and results as serialized RenderingEventMsg XML through OnRMClipWriterEvent. Initialize
 * must run first to wire the stream to the writer's sink and renderer initializer, and
 * StartClipGeneration then starts streaming and arms a two-minute start timeout. Stream events,
 * GetProgress polling, CancelClipGeneration and three worker threads all share m_eventMsg and the
 * m_bClipCompletionDone flag under m_lockForThisObj. Whichever path first sets the completion flag
 * decides the outcome; the completion thread then checks the file before the final event is sent.
 * One of the two Cleanup overloads releases the stream, writer, logger and threads.
 */
using System;
using Trinity.Runtime.Types;
using Trinity.Runtime.Rendering;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Rendering.Device;

namespace Trinity.Services.RenderingManager
{
  /// <summary>
  /// One instance serves one clip job, identified by m_ClipWriterID; the completion thread can be
  /// started at most once, so an instance is not reused for a second clip.
  /// </summary>
  class ClipWriter : IRMClipWriter
  {       
        /// <summary>
        /// Guards every public operation, the stream event handler and the worker threads; Monitor
        /// locks are re-entrant, so HandleClipTimeOut can call CancelClipGeneration while already
        /// holding it.
        /// </summary>
        private object m_lockForThisObj = new object();
        /// <summary>
        /// COM writer created in Initialize and released with Marshal.ReleaseComObject in Cleanup;
        /// a non-null value together with m_VideoStream is what most methods treat as
        /// "initialized".
        /// </summary>
        TrinityRenderingAdapterLib.ITrinityClipWriter m_ClipWriter = null;
        IVideoStream m_VideoStream = null;
        /// <summary>
        /// Last event being processed; it is written by OnStreamEventHandler or GetProgress and
        /// later read and changed by HandleClipCompletion on its own thread.
        /// </summary>
        private RenderingEventMsg m_eventMsg = null;
        private clipExportInitParams m_clipInitParam = null;
        private TrinityErrorInfo m_xmlObjLastErrorInfo = new TrinityErrorInfo();
        private uint m_ClipWriterID = 0;
        private uint m_DeviceID = 0;
        private string m_DeviceType = "";
        private string m_DeviceAddress = "";                
        private ITrinityLogger m_Logger = null;
        private System.Threading.Thread m_thHandleClipCompletion;
        private System.Threading.Thread m_thHandleClipTimeOut;
        private System.Threading.Thread m_thHandleClipWriterCleanup;
        /// <summary>
        /// Set by HandleClipWriterCleanup; Cleanup(IVideoDevice) reads it after its fixed wait to
        /// decide whether the teardown finished.
        /// </summary>
        private bool m_bClipWriterCleanupDone = false;
        /// <summary>
        /// Elapsed ticks seen by the previous GetProgress call; with m_TimeOutCounter it detects a
        /// stream position that has stopped moving.
        /// </summary>
        private long m_lastElapsedTick = 0;
        private int m_TimeOutCounter = 0;
        private TimeSpan m_Duration = new TimeSpan();
        private TimeSpan m_Elapsed = new TimeSpan();
        /// <summary>
        /// Kept between GetProgress calls, so when the clip duration is zero the previous
        /// percentage is reused instead of being recomputed.
        /// </summary>
        private double m_progressPercentage = 0.0;
        /// <summary>
        /// Once true, no further stream events are forwarded, cancel is refused, GetProgress
        /// returns not-initialized and the timeout thread does nothing, so only one final outcome
        /// is reported.
        /// </summary>
        private bool m_bClipCompletionDone = false;
        /// <summary>
        /// Set when a writing-start or frame-dropped event arrives; HandleClipTimeOut raises its
        /// error only while this is still false.
        /// </summary>
        private bool m_bVideoStartPacketReceived = false;

        /// <summary>
        /// Reused buffer for every serialized outgoing event; the exception path in
        /// HandleClipCompletion deserializes it again to build its error event.
        /// </summary>
        private string m_strEventMsg = "";
        public event RenderingManagerEvent OnRMClipWriterEvent;

        public uint ClipWriterID { get { return m_ClipWriterID; } }
        public uint DeviceID { get { return m_DeviceID; } }
        /// <summary>
        /// Returns -1 until Initialize has parsed the clip parameters, otherwise the videoSource
        /// parameter converted to int.
        /// </summary>
        public int VideoSource { 
            get { return (null == m_clipInitParam) ?-1: Convert.ToInt32(m_clipInitParam.videoSource); }
        }
        public uint GetID()
        {
            return m_ClipWriterID;
        }

        /// <summary>
        /// The completion thread is created here but not started; it is started later by
        /// OnStreamEventHandler or GetProgress after the completion flag is set.
        /// </summary>
        public ClipWriter(uint clipWriterId, uint DeviceID)
        {
            m_ClipWriterID = clipWriterId;
            m_DeviceID = DeviceID;
            m_Logger = new TrinityLogger();            
            m_Logger.Initialize(this.ToString());
            m_thHandleClipCompletion = new System.Threading.Thread(HandleClipCompletion);
            
        }

        /// <summary>
        /// The finalizer runs the parameterless Cleanup, which tears down the writer and stream
        /// without a device.
        /// </summary>
        ~ClipWriter()
        {
            Cleanup();
        }
        /// <summary>
        /// After Cleanup sets m_Logger to null, logging silently becomes a no-op rather than
        /// throwing.
        /// </summary>
        internal void Log(string strFunName, TRINITY_LOG_TYPE sLogType, string strLogMsg)
        {
            if (null != m_Logger)
            {
                m_Logger.Log(strFunName, sLogType, strLogMsg);
            }
        }

        /// <summary>
        /// Releases everything without a device: the stream cleans itself up, the writer is torn
        /// down on the calling thread and released, and worker threads are aborted; any exception
        /// is stored as the last error, not thrown.
        /// </summary>
        public void Cleanup()
        {            
            try
            {
                lock (m_lockForThisObj)
                {
                    // The stream event subscription is removed before cleanup so that no stream
                    // event reaches this object while it is being dismantled.
                    if (null != m_VideoStream)
                    {
                        ((ILocalVideoStreamBase)m_VideoStream).OnStreamEventHandler -= new OnStreamEvents(OnStreamEventHandler);
                        m_VideoStream.Cleanup();
                        m_VideoStream = null;
                    }

                    if (null != m_ClipWriter)
                    {
                        m_ClipWriter.TearDown();
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ClipWriter);                        
                        m_ClipWriter = null;
                    }


                    // The logger is released before the threads are aborted, so messages logged by
                    // those threads after this point are dropped.
                    if (null != m_Logger)
                    {
                        m_Logger.Cleanup();
                        m_Logger = null;
                    }                    

                    if (null != m_thHandleClipCompletion)
                    {
                        m_thHandleClipCompletion.Abort();
                        m_thHandleClipCompletion = null;
                    }

                    if (null != m_thHandleClipTimeOut)
                    {
                        m_thHandleClipTimeOut.Abort();
                        m_thHandleClipTimeOut = null;
                    }

                }
            }
            catch (Exception e)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Cleanup", (int)TRESULT.TRESULT_EX_INTERNAL_ERROR, e.Message);
            }
        }

        /// <summary>
        /// Device-aware cleanup: the stream is closed through the device, and the writer teardown
        /// runs on its own thread with a five-second limit. Each stage has its own try block, so a
        /// failure closing the stream still lets the writer, logger and threads be released. The
        /// lock is held for the whole wait.
        /// </summary>
        public void Cleanup(IVideoDevice videoDevice)
        {
            
            try
            {
                System.Diagnostics.Trace.WriteLine("GetProgress: inside clip writer cleanup");
                lock (m_lockForThisObj)
                {
                    try
                    {
                        // Without a device the stream is neither closed nor unsubscribed here;
                        // both conditions are needed.
                        if ((null != m_VideoStream) && (videoDevice != null))
                        {
                            ((ILocalVideoStreamBase)m_VideoStream).OnStreamEventHandler -= new OnStreamEvents(OnStreamEventHandler);
                            System.Diagnostics.Trace.WriteLine("GetProgress: inside clip writer cleanup. closing stream");
                            videoDevice.CloseStream(ref m_VideoStream);
                            System.Diagnostics.Trace.WriteLine("GetProgress: inside clip writer cleanup. closing stream returned");
                            m_VideoStream = null;
                        }
                    }
                    catch (Exception e)
                    {
                        m_VideoStream = null;
                        Log("Cleanup", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_ERROR, e.Message);
                    }


                    // TearDown runs on a separate thread so that a writer that never returns
                    // cannot block this call for longer than the fixed wait.
                    try
                    {
                        if (null != m_ClipWriter)
                        {
                            System.Diagnostics.Trace.WriteLine("GetProgress: inside clip writer cleanup. clip writer tear down");
                            m_thHandleClipWriterCleanup = new System.Threading.Thread(HandleClipWriterCleanup);
                            m_bClipWriterCleanupDone = false;
                            if (null != m_thHandleClipWriterCleanup)
                            {
                                m_thHandleClipWriterCleanup.Start();
                            }
                            System.Diagnostics.Trace.WriteLine("GetProgress: Waiting for teardown to finish");
                            // Fixed five-second wait instead of a join; the done flag is checked
                            // only once, after the full wait, even if teardown finished early.
                            System.Threading.Thread.Sleep(5000);
                            if (!m_bClipWriterCleanupDone)
                            {
                                System.Diagnostics.Trace.WriteLine("GetProgress: m_bClipWriterCleanupDone is false, aborting the cleanup thread");
                                //clean up thread timed-out
                                try
                                {
                                    m_thHandleClipWriterCleanup.Abort();
                                    System.Diagnostics.Trace.WriteLine("GetProgress: m_bClipWriterCleanupDone is false, cleanup thread aborted success");
                                }
                                catch (Exception e)
                                {
                                    System.Diagnostics.Trace.WriteLine("GetProgress: m_bClipWriterCleanupDone is false, cleanup thread aborted exception : "+e.Message);
                                }
                            }

                            // A teardown still running after the wait keeps the writer; it is released when unreferenced
                            if (m_bClipWriterCleanupDone)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ClipWriter);
                            // The reference is dropped in both cases, so a later Cleanup call will
                            // not touch the writer again.
                            m_ClipWriter = null;
                        }
                    }
                    catch (Exception e)
                    {
                        m_ClipWriter = null;
                        Log("Cleanup", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_ERROR, e.Message);
                    }

                    // Stopping the logger first means any log calls from threads aborted below are
                    // ignored.
                    if (null != m_Logger)
                    {
                        m_Logger.Cleanup();
                        m_Logger = null;
                    }

                    if (null != m_thHandleClipCompletion)
                    {
                        m_thHandleClipCompletion.Abort();
                        m_thHandleClipCompletion = null;
                    }

                    if (null != m_thHandleClipTimeOut)
                    {
                        m_thHandleClipTimeOut.Abort();
                        m_thHandleClipTimeOut = null;
                    }

                }
            }
            catch (Exception e)
            {
                ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "Cleanup", (int)TRESULT.TRESULT_EX_INTERNAL_ERROR, e.Message);
            }
        }
        /// <summary>
        /// Runs on m_thHandleClipWriterCleanup; the done flag is set even when TearDown throws, so
        /// Cleanup treats a failed teardown as finished and goes on to release the COM object.
        /// </summary>
        public void HandleClipWriterCleanup()
        {
            try
            {
                if (null != m_ClipWriter)
                {
                    m_ClipWriter.TearDown();
                }
                m_bClipWriterCleanupDone = true;
            }
            catch (Exception)
            {
                m_bClipWriterCleanupDone = true;
            }
        }

      /// <summary>
      /// Wires a stream to a new COM writer: the writer is initialized with the clip path, format
      /// and timestamp flag, then its stream sink and renderer initializer are handed to the
      /// stream. Any failing step returns its error at once, leaving earlier state (stream
      /// subscription, writer) in place for Cleanup. Exceptions are logged and rethrown.
      /// </summary>
      public TRESULT Initialize(ref IVideoStream VideoStream, string strClipExportInitParams, string DeviceType, string DeviceAddress)
        {
            Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, "Inside Initialize");
            try
            {
                lock (m_lockForThisObj)
                {
                    m_DeviceType = DeviceType;
                    m_DeviceAddress = DeviceAddress;
                    // The parameters are parsed before the null check of VideoStream, so
                    // VideoSource and the clip path are available even when initialization fails.
                    m_clipInitParam = (clipExportInitParams)TrinityXmlSerializeHelper.DeserializeXmlString(strClipExportInitParams, typeof(clipExportInitParams));
                    if (null == VideoStream)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_ERROR, "Failed to Initialize: ITrinityVideoStream object is NULL");
                        return TRESULT.TRESULT_E_INVALID_POINTER;
                    }
                    // The renderer ID is set and the event handler subscribed before the writer is
                    // created, so stream events can arrive while the rest of this method is still
                    // running under the lock.
                    m_VideoStream = VideoStream;
                    ((ILocalVideoStreamBase)m_VideoStream).SetRendererID(m_ClipWriterID);
                    ((ILocalVideoStreamBase)m_VideoStream).OnStreamEventHandler += new OnStreamEvents(OnStreamEventHandler);
                    m_ClipWriter = new TrinityRenderingAdapterLib.TrinityClipWriterClass();
                    if (null == m_ClipWriter)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_ERROR, "Failed to load Clip Writer");
                        return TRESULT.TRESULT_EX_DEVICE_INTERNAL_ERROR;
                    }
                    // The writer gets the output path, format name and writeTimestamp converted to
                    // an int flag; the third argument is passed as 0.
                    if (!m_ClipWriter.Initialize(m_clipInitParam.clipFileFullPath, m_clipInitParam.clipFormat, 0, Convert.ToInt32(m_clipInitParam.writeTimestamp)))
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_ERROR, "Failed to initialize Clip Writer");
                        return TRESULT.TRESULT_EX_DEVICE_INTERNAL_ERROR;
                    }
                    TrinityRenderingAdapterLib.IStreamSink streamSink = null;
                    // The writer supplies its sink through a ref parameter; a null result is
                    // treated as a device error.
                    m_ClipWriter.GetStreamSink(ref streamSink);
                    if (null == streamSink)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_ERROR, "Failed to Get Stream Sink Interface object");
                        return TRESULT.TRESULT_EX_DEVICE_INTERNAL_ERROR;
                    }
                    // From here the stream pushes its data into the writer's sink.
                    TRESULT tr = m_VideoStream.SetStreamSink(ref streamSink);
                    if (tr != TRESULT.TRESULT_OK)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_ERROR, "Failed to Set Stream Sink ");
                        return tr;
                    }
                    TrinityRenderingAdapterLib.IRendererInitializer clipWriterRendererInitializer = null;
                    // The renderer initializer is handed to the stream in the same way as the
                    // sink; this is the last wiring step and its result is returned.
                    m_ClipWriter.GetRenderingInitializer(ref clipWriterRendererInitializer);
                    if (null == clipWriterRendererInitializer)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_ERROR, "Failed to Get Renderer Initializer Interface object");
                        return TRESULT.TRESULT_EX_DEVICE_INTERNAL_ERROR;
                    }
                    tr = m_VideoStream.SetRendererInitializer(ref clipWriterRendererInitializer);
                    if (tr != TRESULT.TRESULT_OK)
                    {
                        Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_ERROR, "Failed to Set Renderer Initializer");
                        return tr;
                    }
                    return tr;

                }
            }
            catch (Exception e)
            {
                Log("Initialize", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, e.Message);
                // Rethrowing with "throw e" resets the exception's stack trace to this method.
                throw e;
            }

        }
        public bool IsCustomClipWriter()
        {
            return false;
        }
        /// <summary>
        /// Serializes the stored error info to XML; returns false when there is none, when
        /// serialization fails or when an exception occurs.
        /// </summary>
        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            
            bool bRetVal = true;
            try
            {
                lock (m_lockForThisObj)
                {
                    if (null != m_xmlObjLastErrorInfo)
                    {
                        bRetVal = TrinityXmlSerializeHelper.SerializeToXmlString(m_xmlObjLastErrorInfo, ref LastErrorInfo);
                    }
                    else
                    {
                        bRetVal = false;
                    }
                    return bRetVal;
                }
            }
            catch (Exception e)
            {
                Log("GetLastErrorInfo", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, e.Message);
                return false;
            }
        }

      /// <summary>
      /// Starts the stream and launches the timeout thread that waits two minutes for the first
      /// writing-start or frame-dropped event; returns not-initialized if Initialize did not
      /// complete.
      /// </summary>
      public TRESULT StartClipGeneration()
      {

          try
          {
              TRESULT tr = TRESULT.TRESULT_OK;
              lock (m_lockForThisObj)
              {
                  if ((null != m_VideoStream) && (null != m_ClipWriter))
                  {
                      // Streaming starts before the start flag is reset, but both happen inside
                      // the lock, so the event handler cannot set the flag in between.
                      m_VideoStream.StartStreaming();
                      m_bVideoStartPacketReceived = false;
                      m_thHandleClipTimeOut = new System.Threading.Thread(this.HandleClipTimeOut);
                      if (null != m_thHandleClipTimeOut)
                      {
                          m_thHandleClipTimeOut.Start();
                      }
                  }
                  else
                  {
                      tr = TRESULT.TRESULT_E_NOT_INITIALIZED;
                  }
                  return tr;
              }
          }
          catch (Exception e)
          {
              ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "StartClipGeneration", (int)TRESULT.TRESULT_EX_INTERNAL_ERROR, e.Message);
              Log("StartClipGeneration", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, e.Message);
              return TRESULT.TRESULT_EX_INTERNAL_ERROR;
          }
      }
      /// <summary>
      /// Marks the job finished and deletes any partial file; it does not stop the stream or the
      /// writer, which is left to Cleanup. Returns not-initialized if the job had already finished
      /// or was never initialized.
      /// </summary>
      public TRESULT CancelClipGeneration() 
      {
          try
          {
              System.Diagnostics.Trace.Write("CancelClipGeneration::Step1 Enter cancel");
              TRESULT tr = TRESULT.TRESULT_OK;

              lock (m_lockForThisObj)
              {
                  // A second cancel, or a cancel after a completion or error event, does nothing
                  // and reports not-initialized.
                  if (m_bClipCompletionDone)
                  {
                      Log("CancelClipGeneration", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, "Clip Completion already Done :");
                      return TRESULT.TRESULT_E_NOT_INITIALIZED;
                  }

                  // Set to true here itself so as not allowed CompletionHandle once received
                  m_bClipCompletionDone = true;

                  // The completion flag is already set even if this check fails, so stream events
                  // are still suppressed afterwards.
                  if ((null != m_VideoStream) && (null != m_ClipWriter))
                  {
                      bool bFileExists = false;
                      // A missing file is not an error here; only an existing partial file is
                      // removed.
                      bFileExists = System.IO.File.Exists(m_clipInitParam.clipFileFullPath);
                      if (true == bFileExists)
                      {
                          System.IO.File.Delete(m_clipInitParam.clipFileFullPath);
                      }

                  }
                  else
                  {
                      tr = TRESULT.TRESULT_E_NOT_INITIALIZED;
                  }

                  System.Diagnostics.Trace.Write("CancelClipGeneration::Step6 Exit cancel clip genaration");
                  return tr;
              }
          }
          catch (Exception e)
          {
              ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "CancelClipGeneration", (int)TRESULT.TRESULT_EX_INTERNAL_ERROR, e.Message);
              Log("CancelClipGeneration", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, e.Message);
              return TRESULT.TRESULT_EX_INTERNAL_ERROR;
          }

      }
      /// <summary>
      /// Reports progress as the stream position within the clip's start-end range and also acts as
      /// a stall detector, so callers are expected to poll it repeatedly. Once the job has finished
      /// it returns not-initialized with a zero position and percentage.
      /// </summary>
      public TRESULT GetProgress(out DateTime currentPosition, out int progressPercentage)
      {

          TRESULT tr = TRESULT.TRESULT_OK;
          progressPercentage = 0;
          try
          {
              lock (m_lockForThisObj)
              {
                  // m_clipInitParam is checked too, because the duration and elapsed time below
                  // are derived from its start and end times.
                  if ((null != m_VideoStream) && (null != m_ClipWriter) && (null != m_clipInitParam) && (false == m_bClipCompletionDone))
                  {
                      // If this fails, m_Elapsed keeps its old value, so the stall check below
                      // counts the call as a call without movement.
                      tr = m_VideoStream.GetCurrentPosition(out currentPosition);
                      if (tr == TRESULT.TRESULT_OK)
                      {
                          // Example: start 10:00:00, end 10:10:00 and position 10:02:30 give
                          // duration 600 s, elapsed 150 s, and 150 * 100 / 600 = 25 percent.
                          m_Duration = m_clipInitParam.endTime.Subtract(m_clipInitParam.startTime);
                          m_Elapsed = currentPosition.Subtract(m_clipInitParam.startTime);

                          // A zero-length range skips the division and leaves m_progressPercentage
                          // as it was.
                          if (m_Duration.Ticks != 0)
                          {
                              m_progressPercentage = ((m_Elapsed.Ticks * 100.0) / m_Duration.Ticks);
                          }

                          progressPercentage = (int)m_progressPercentage;
                          // A position before the start time or after the end time gives a value
                          // outside 0-100; it is logged and reported as 0, while the stored double
                          // keeps the raw value.
                          if (progressPercentage > 100 || progressPercentage < 0)
                          {

                              Log("GetProgress", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, " progressPercentage Not In Range: Duration = " + m_Duration.ToString() + " Current Position = " + currentPosition.ToString());
                              progressPercentage = 0;
                              
                          }
                      }
                      else
                      {
                          // The out parameter must be assigned on every path; the default DateTime
                          // marks a position that could not be read.
                          currentPosition = new DateTime();
                          progressPercentage = 0;
                          Log("GetProgress", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, " currentPosition = null OR tr != TRESULT.OK");
                      }
                      
                      //time out checks
                      try
                      {
                          // The counter grows on each call whose elapsed ticks match the previous
                          // call and resets on any change; for example 51 polls in a row with the
                          // same position make it 51 and trigger the branch below.
                          if (m_lastElapsedTick == m_Elapsed.Ticks)
                          {
                              m_TimeOutCounter += 1;
                          }
                          else
                          {
                              m_TimeOutCounter = 0;
                          }

                          // When the position has stopped moving, the job is finished here rather
                          // than waiting for an end-of-stream event that has not arrived.
                          if (m_TimeOutCounter > 50) // Age it
                          {
                              m_bClipCompletionDone = true;
                              if (null == m_eventMsg)
                              {
                                  // No stream event has arrived yet: the writer's own message, as HandleClipTimeOut sends
                                  m_eventMsg = new RenderingEventMsg();
                                  m_eventMsg.eventId = RenderingEventID.RenderingEventID_RENDER_ERROR;
                                  m_eventMsg.sourceID = m_ClipWriterID;
                              }

                              // Above 99 percent the clip is treated as complete and sent through
                              // the same file check as a normal completion; any lower value is
                              // reported as an error.
                              if (m_progressPercentage > 99.0 && m_progressPercentage <= 100.0)
                              {
                                  Log("GetProgress", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, "Clip Export Timed Out. EndOfStream Missing. Grecefull exit by sending clip export completed");
                                  m_eventMsg.eventParam1 = RenderingEventID.RenderingEventID_CLIP_COMPLETED.ToString();
                                  m_eventMsg.eventId = RenderingEventID.RenderingEventID_CLIP_COMPLETED_FILE_CHECK;
                                  m_eventMsg.message = "Clip Export Completed";
                                  if (null != m_thHandleClipCompletion)
                                  {
                                      m_thHandleClipCompletion.Start();
                                  }
                              }
                              else
                              {
                                  Log("GetProgress", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, "Clip Export Timed Out. EndOfStream Missing.Sending clip export Error");
                                  // The previous event ID is kept in eventParam1 before it is
                                  // replaced with the error ID.
                                  m_eventMsg.eventParam1 = m_eventMsg.eventId.ToString();
                                  m_eventMsg.eventId = RenderingEventID.RenderingEventID_RENDER_ERROR;
                                  m_eventMsg.message = "Clip creation timed out. Failed to Retrieve Recording. Please restart the clip export job.";
                                  m_eventMsg.type = RenderingEventTypes.RenderingEventTypes_ERROR;
                                  if (null != OnRMClipWriterEvent)
                                  {
                                      TrinityXmlSerializeHelper.SerializeToXmlString(m_eventMsg, ref m_strEventMsg);
                                      OnRMClipWriterEvent(m_strEventMsg);
                                  }
                              }

                          }


                          // Updated only after the checks, so the next call compares against this
                          // call's elapsed value.
                          m_lastElapsedTick = m_Elapsed.Ticks;
                      }
                      catch (Exception e)
                      {
                          Log("GetProgress::Exception in clip timeout checking", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, e.Message);
                      }
                  }
                  else
                  {
                      // After a finish, cancel or before Initialize, callers get this result
                      // instead of stale progress.
                      currentPosition = new DateTime();
                      progressPercentage = 0;
                      Log("GetProgress", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, " m_VideoStream = null or m_ClipWriter = null,or m_clipInitParam = null or m_bClipCompletionDone");
                      tr = TRESULT.TRESULT_E_NOT_INITIALIZED;
                  }
                  return tr;
              }
          }
          catch (Exception e)
          {
              currentPosition = new DateTime();
              progressPercentage = 0;
              ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "GetProgress", (int)TRESULT.TRESULT_EX_INTERNAL_ERROR, e.Message);
              Log("GetProgress", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, e.Message);
              return TRESULT.TRESULT_EX_INTERNAL_ERROR;
          }

      }
      /// <summary>
      /// Title images are not supported by this writer; the arguments are ignored.
      /// </summary>
      public TRESULT SetTitleImage(string titleImageInfo, UInt64 timeToRender)
      {
          return TRESULT.TRESULT_E_NOT_IMPLEMENTED;
      }

      /// <summary>
      /// Poster images are not supported either; the arguments are ignored.
      /// </summary>
      public TRESULT SetPosterImage(string posterImageInfo, UInt64 timeToRender)
      {
          return TRESULT.TRESULT_E_NOT_IMPLEMENTED;
      }
      StreamDeviceKey _RefID;
      public StreamDeviceKey RefID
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
      /// Subscribed to the stream in Initialize. Writing-start and frame-dropped events confirm
      /// that data is flowing and are forwarded at once; any other event ends the job. A
      /// clip-completed event is passed to the completion thread for a file check, while every
      /// other ending event becomes an error event.
      /// </summary>
      public void OnStreamEventHandler(string strEventMsg)
      {
          try
          {
              lock (m_lockForThisObj)
              {
                  // Events after the final outcome (for example a late end-of-stream after cancel
                  // or a GetProgress stall) are only logged.
                  if (m_bClipCompletionDone)
                  {
                      Log("OnStreamEventHandler", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, "following event recived after clip completion :" + strEventMsg);
                      return;
                  }

                  
                  // With no subscriber the event is not even parsed, so the completion flag stays
                  // unchanged and the start timeout keeps running.
                  if (null != OnRMClipWriterEvent)
                  {
                      m_eventMsg = (RenderingEventMsg)TrinityXmlSerializeHelper.DeserializeXmlString(strEventMsg, typeof(RenderingEventMsg));
                      if (null != m_eventMsg)
                      {
                          if ((null != m_VideoStream) && (null != m_ClipWriter))
                          {
                              // A frame-dropped event counts the same as writing-start: either one
                              // shows that the stream produced data, which disarms the start
                              // timeout.
                              if (m_eventMsg.eventId == RenderingEventID.RenderingEventID_FRAME_DROPPED || m_eventMsg.eventId == RenderingEventID.RenderingEventID_RENDERING_WRITING_START)
                              {

                                  try
                                  {
                                      // Aborting the timeout thread can throw, for example when it
                                      // has already ended; the reference is cleared in either
                                      // case.
                                      m_bVideoStartPacketReceived = true;
                                      // aborting timeout thread once video start packet received
                                      if (null != m_thHandleClipTimeOut)
                                      {
                                          m_thHandleClipTimeOut.Abort();
                                          m_thHandleClipTimeOut = null;
                                      }
                                  }
                                  catch (Exception)
                                  {
                                      m_thHandleClipTimeOut = null;
                                  }
                                  m_eventMsg.message = "Clip writing started";
                                  TrinityXmlSerializeHelper.SerializeToXmlString(m_eventMsg, ref m_strEventMsg);
                                  OnRMClipWriterEvent(m_strEventMsg);
                              }
                              else
                              {
                                  // Every event other than the two start events is final, whether
                                  // it reports success or failure.
                                  m_bClipCompletionDone = true;
                                  // The event is not sent here; HandleClipCompletion sends it
                                  // after checking the written file, keeping the original ID in
                                  // eventParam1.
                                  if (m_eventMsg.eventId == RenderingEventID.RenderingEventID_CLIP_COMPLETED)
                                  {
                                      m_eventMsg.eventParam1 = m_eventMsg.eventId.ToString();
                                      m_eventMsg.eventId = RenderingEventID.RenderingEventID_CLIP_COMPLETED_FILE_CHECK;
                                      m_eventMsg.message = "Clip Export Completed";
                              
                                    //Making threads
                                    if (null != m_thHandleClipCompletion)
                                    {
                                         m_thHandleClipCompletion.Start();
                                    }  
                                  }
                                  else
                                  {
                                      //Send Error Event
                                      m_eventMsg.eventParam1 = m_eventMsg.eventId.ToString();
                                      // The original ID goes into eventParam1 and the device
                                      // message is appended, so the receiver can still see what
                                      // the stream reported.
                                      m_eventMsg.eventId = RenderingEventID.RenderingEventID_RENDER_ERROR;
                                      m_eventMsg.message = "Clip Export Aborted Due To Error : " + m_eventMsg.message;
                                      m_eventMsg.type = RenderingEventTypes.RenderingEventTypes_ERROR;
                                      if (null != OnRMClipWriterEvent)
                                      {
                                          TrinityXmlSerializeHelper.SerializeToXmlString(m_eventMsg, ref m_strEventMsg);
                                          OnRMClipWriterEvent(m_strEventMsg);
                                      }  
                                  }
                              }
                              
                          }
                          else
                          {
                              Log("OnStreamEventHandler", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, "Clip Writer or Stream object is NULL");
                          }
                      }
                  }

              }
          }
          catch (Exception e)
          {
              Log("OnStreamEventHandler", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, "Exception On Clip Event:: " + e.Message);
          }
      }

      /// <summary>
      /// Runs on m_thHandleClipCompletion once a completion is decided. After a one-second wait it
      /// checks that the clip file exists and is at least 5000 bytes; otherwise it turns the event
      /// into an error and deletes the file. It then waits five more seconds and raises the event.
      /// The lock is held throughout, so other calls on this object wait for about six seconds.
      /// </summary>
      public void HandleClipCompletion()
      {
          try
          {
              lock (m_lockForThisObj)
              {
                  // The wait inside the lock lets the writer finish writing before the file is
                  // checked, and keeps other callers from changing m_eventMsg meanwhile.
                  System.Threading.Thread.Sleep(1000);
                  //Clip validation
                  try
                  {
                      // Only an event still marked for a file check is validated; anything else is
                      // sent unchanged.
                      if (m_eventMsg.eventId == RenderingEventID.RenderingEventID_CLIP_COMPLETED_FILE_CHECK)
                      {
                          bool validationSuccess = true;
                          bool clipExists = false;
                          clipExists = System.IO.File.Exists(m_clipInitParam.clipFileFullPath);
                          if (clipExists)
                          {
                              try
                              {
                                  System.IO.FileInfo fi = new System.IO.FileInfo(m_clipInitParam.clipFileFullPath);
                                  // FileInfo.Length is in bytes, so a file of 4999 bytes fails the
                                  // check and a file of 5000 bytes passes.
                                  if (fi.Length < 5000)
                                  {
                                      validationSuccess = false;
                                      m_eventMsg.message = "Failed to export a clip of proper duration. ";
                                      Log("HandleClipCompletion", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_INFO, "exportedClip size < 5Kb. clip will be deleted");
                                  }
                              }
                              catch (Exception e)
                              {
                                  validationSuccess = false;
                                  m_eventMsg.message = "Failed to create a playable clip ";
                                  Log("HandleClipCompletion", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, "Clip Validation Failed:: " + e.Message);                                 
                              }
                          }
                          else
                          {
                              validationSuccess = false;
                              m_eventMsg.message = "Failed to create clip file ";
                              
                          }

                          // A failed check becomes a render error with the file-check ID in
                          // eventParam1 and the message set above, and any file that exists is
                          // removed.
                          if (!validationSuccess)
                          {
                              m_eventMsg.eventParam1 = m_eventMsg.eventId.ToString();
                              m_eventMsg.eventId = RenderingEventID.RenderingEventID_RENDER_ERROR;
                              if (System.IO.File.Exists(m_clipInitParam.clipFileFullPath))
                              {
                                  System.IO.File.Delete(m_clipInitParam.clipFileFullPath);
                              }
                          }
                      }
                  }
                  catch (Exception e)
                  {
                      Log("HandleClipCompletion", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, "Exception while trying to chek validity of clip :: " + e.Message);
                  }
                  
                  // A further five-second delay before the final event is raised, still holding
                  // the lock.
                  System.Threading.Thread.Sleep(5000);

                  if (null != OnRMClipWriterEvent)
                  {
                      TrinityXmlSerializeHelper.SerializeToXmlString(m_eventMsg, ref m_strEventMsg);
                      OnRMClipWriterEvent(m_strEventMsg);
                  }
              }
          }
          catch (Exception e)
          {
              // The error event is rebuilt from the last serialized event string, so its other
              // fields are those of the most recently sent event, not necessarily of m_eventMsg.
              if (null != OnRMClipWriterEvent)
              {
                  RenderingEventMsg errorEventMsg = null;
                  errorEventMsg = (RenderingEventMsg)TrinityXmlSerializeHelper.DeserializeXmlString(m_strEventMsg, typeof(RenderingEventMsg));
                  errorEventMsg.eventId = RenderingEventID.RenderingEventID_RENDER_ERROR;
                  TrinityXmlSerializeHelper.SerializeToXmlString(errorEventMsg, ref m_strEventMsg);
                  OnRMClipWriterEvent(m_strEventMsg);
              }

              ExceptionFormatter.Format(ref m_xmlObjLastErrorInfo, this.ToString(), "HandleClipCompletion", (int)TRESULT.TRESULT_EX_INTERNAL_ERROR, e.Message);
              Log("HandleClipCompletion", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, e.Message);
          }
      }

      /// <summary>
      /// Runs on m_thHandleClipTimeOut, started by StartClipGeneration. After two minutes, if no
      /// start event has arrived and the job has not finished, it cancels the clip and raises a
      /// render error. OnStreamEventHandler aborts this thread when data starts flowing.
      /// </summary>
      public void HandleClipTimeOut()
      {
          try
          {
              // The wait happens outside the lock, so the rest of the object stays usable during
              // the two minutes.
              System.Threading.Thread.Sleep(120000);

              //if Video Start packet has not come till 2 min send Error event till Video start Event has come
              lock (m_lockForThisObj)
              if (!m_bVideoStartPacketReceived && !m_bClipCompletionDone)
              {
                  RenderingEventMsg eventMsg = new RenderingEventMsg();
                  // Without an initialized stream and writer the job ends silently with no event.
                  if ((null != m_VideoStream) && (null != m_ClipWriter))
                  {
                      // Re-entering the lock from this thread is allowed; the cancel sets the
                      // completion flag and deletes any partial file before the error is raised.
                      CancelClipGeneration();

                      eventMsg.eventId = RenderingEventID.RenderingEventID_RENDER_ERROR;
                      eventMsg.eventParam1 = RenderingEventID.RenderingEventID_RENDER_ERROR.ToString();
                      eventMsg.message = "Clip writing timed out. Failed to Retrieve Recording.";
                      eventMsg.sourceID = m_ClipWriterID;
                      TrinityXmlSerializeHelper.SerializeToXmlString(eventMsg, ref m_strEventMsg);
                      // Unlike the other senders, this call does not check for a subscriber; an
                      // exception it raises is caught and logged below.
                      OnRMClipWriterEvent(m_strEventMsg);
                  }
              }
          }
          catch (Exception e)
          {
              Log("HandleClipTimeOut", TRINITY_LOG_TYPE.TRINITY_LOG_TYPE_EVENT, e.Message);
          }
      }   
  }
}
