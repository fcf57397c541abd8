/*
 * Wraps one stream device with two timers. An idle-close timer fires once and calls
 * Cleanup(false); StartTimer arms it only when the device has no client references and no clip
 * writers. For NVR and VMS remote masters, or on demand, a repeating reconnect timer retries
 * StreamDevice.InitDevice with the public mstr* fields. While bInitialized is false, renderer
 * requests return a placeholder RMTrinityRenderer and queue it in mRendererList. ReconnectHandler,
 * on success, replays the queue and fills each placeholder's RMRenderer. StreamDevice and the
 * mstr* fields must be set before the reconnect timer first fires.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

using Trinity.Utilities;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Types;

namespace Trinity.Services.RenderingManager
{
    internal class StreamDeviceInfo
    {
        /// <summary>
        /// Null until assigned through StreamDevice. Cleanup sets it back to null once the device
        /// reports no client references.
        /// </summary>
        private RMStreamDevice _StreamDevice = null;
        private DeviceCapabilites _DeviceCapabilites = null;
        /// <summary>
        /// Placeholders for requests made before the device initialized. ReconnectHandler replays
        /// them in insertion order, then empties the list.
        /// </summary>
        private List<RMTrinityRenderer> mRendererList = new List<RMTrinityRenderer>();
        /// <summary>
        /// One-shot idle-close timer. It stays null when the configured close interval is negative
        /// or when reading the setting throws.
        /// </summary>
        private SyncTimer _Timer = null;
        /// <summary>
        /// Reconnect retry period, 60000 ms, which is 60 seconds between InitDevice attempts.
        /// </summary>
        int miReconnectInterval = 60000;//In ms
        /// <summary>
        /// Kept by callers through ClipWriterCount. Any value above zero keeps StartTimer from
        /// arming the close timer.
        /// </summary>
        private int _ClipWriterCount = 0;
        /// <summary>
        /// Repeating timer. It is created in the constructor or lazily by the renderer methods, and
        /// is disposed and nulled after a successful init or in Cleanup.
        /// </summary>
        private SyncTimer _ReConnectTimer = null;
        /// <summary>
        /// This and the next four fields, plus mstrDeviceLogType, are passed unchanged to
        /// StreamDevice.InitDevice on every reconnect attempt.
        /// </summary>
        public string mstrDeviceType;
        public string mstrOpenDeviceParams; 
        public string mstrAssemblyPath;
        public string mstrProgID;
        public string mstrClassName; 
        public TRINITY_LOG_TYPE mstrDeviceLogType;
        /// <summary>
        /// Chooses between calling StreamDevice directly and queueing a placeholder. In this class
        /// only ReconnectHandler sets it to true.
        /// </summary>
        public bool bInitialized = false;
        /// <summary>
        /// Reads the close interval from app settings in seconds and builds the timers. Any
        /// exception is logged and swallowed, leaving whichever timers were not yet created as
        /// null.
        /// </summary>
        public StreamDeviceInfo(int remoteMasterType)
        {
            try
            {
                // For NVR the default of -1 means no close timer unless
                // MaxproNVRStreamDeviceCloseInterval supplies a non-negative value.
                int device_CloseInterval = -1;
                Trace.WriteLine("12345:RMTrinitySD::StreamDeviceInfo::Constructor remoteMasterType=" + remoteMasterType);
                if(remoteMasterType == (int)WellknownDeviceType.REMOTEMASTER_TYPE_NVR)
                {
                    device_CloseInterval = -1;
                    if (System.Configuration.ConfigurationManager.AppSettings["MaxproNVRStreamDeviceCloseInterval"] != null)
                    {
                        // A non-numeric setting makes Convert.ToInt32 throw, which lands in the
                        // catch below with no timers created.
                        device_CloseInterval = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["MaxproNVRStreamDeviceCloseInterval"], CultureInfo.CurrentCulture);
                    }
                    // Returning here skips both timers. The renderer methods still create a
                    // reconnect timer later if the device is not initialized.
                    if (device_CloseInterval < 0)
                    {
                        Trace.WriteLine("12345:RMTrinitySD::StreamDeviceInfo::Constructor returning as NVR_CloseInterval=" + device_CloseInterval);
                        return;
                    }
                }
                else
                {
                    // Other device types default to 60 seconds, overridable by
                    // StreamDeviceCloseInterval.
                    device_CloseInterval = 60;
                    if (System.Configuration.ConfigurationManager.AppSettings["StreamDeviceCloseInterval"] != null)
                    {
                        device_CloseInterval = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["StreamDeviceCloseInterval"], CultureInfo.CurrentCulture);
                    }
                    if (device_CloseInterval < 0)
                    {
                        Trace.WriteLine("12345:RMTrinitySD::StreamDeviceInfo::Constructor returning as CloseInterval=" + device_CloseInterval);
                        return;
                    }
                }
                _Timer = new SyncTimer();
                // Seconds are converted to milliseconds, so 60 becomes 60000. AutoReset false
                // makes it fire once per Start.
                _Timer.Initialize(device_CloseInterval * 1000, false, Timer_Elapsed);
                // The reconnect timer is only created here, not started. It first runs when a
                // renderer method calls Start.
                if (remoteMasterType == (int)WellknownDeviceType.REMOTEMASTER_TYPE_NVR || remoteMasterType == (int)WellknownDeviceType.REMOTEMASTER_TYPE_VMS)
                {
                    //Initialize the ReConnect handler here
                    Trace.WriteLine(MethodBase.GetCurrentMethod().Name + "Initializing ReconnectTimer");
                    if (_ReConnectTimer == null)
                    {
                        _ReConnectTimer = new SyncTimer();
                        _ReConnectTimer.Initialize(miReconnectInterval, true, new System.Timers.ElapsedEventHandler(this.ReconnectHandler));
                    }
                }
                

            }
            catch (Exception e)
            { Trace.WriteLine("12345:RMTrinitySD::StreamDeviceInfo::Constructor::EXP=" + e.ToString()); }
        }

        /// <summary>
        /// Retries device initialization on each reconnect tick. If StreamDevice is null the call
        /// throws, the catch logs it, and the timer keeps retrying.
        /// </summary>
        private void ReconnectHandler(object sender, EventArgs e)
        {
            try
            {
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + " Enter");
                TRESULT iRet = StreamDevice.InitDevice(mstrDeviceType,
                                                      mstrOpenDeviceParams,
                                                      mstrAssemblyPath,
                                                      mstrProgID,
                                                      mstrClassName,
                                                      mstrDeviceLogType);
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + " After StreamDevice.InitDevice: TRESULT: " + iRet.ToString()); 
                // On any result other than TR_OK nothing changes, and the auto-reset timer tries
                // again after another 60 seconds.
                if (iRet == TRESULT.TR_OK)
                {
                    Trace.WriteLine(MethodBase.GetCurrentMethod().Name + "StreamDevice InitDevice Succeeded. Stopping Timer");
                    bInitialized = true;
                    // Disposing the timer from inside its own Elapsed handler ends the retries.
                    // Later renderer requests take the direct path because bInitialized is now
                    // true.
                    if (_ReConnectTimer != null)
                    {
                        _ReConnectTimer.CleanUp();
                        _ReConnectTimer = null;
                    }
                    //Getthe renderer list and execute these
                    Trace.WriteLine(MethodBase.GetCurrentMethod().Name + "Looping through Rendererlist");
                    // Each queued request is replayed with its saved type and init parameters, in
                    // the order it was queued.
                    for (int index = 0; index < mRendererList.Count; index++ )
                    {
                        IRMRenderer objRenderer = null;
                        TRESULT iRetVal = TRESULT.TR_OK;
                        switch (mRendererList[index].RendererType)
                        {
                            case RENDERER_TYPE.DEVICE_RENDERER:
                                iRetVal = StreamDevice.GetRenderer(mRendererList[index].RenderInitParams, ref objRenderer);
                                break;
                            case RENDERER_TYPE.CAMERA_RENDERER:
                                iRetVal = StreamDevice.GetCameraRenderer(mRendererList[index].RenderInitParams, ref objRenderer);
                                break;
                            // Uses the SyncOperationID stored by AddCameraToSyncplayback when the
                            // request was queued.
                            case RENDERER_TYPE.ADD_CAM_SYNC_PLBK:
                                iRetVal = StreamDevice.AddCameraToSyncplayback(mRendererList[index].SyncOperationID, mRendererList[index].RenderInitParams, ref objRenderer);
                                break;
                        }
                        // A failure is only logged. The placeholder keeps a null RMRenderer, and
                        // the Clear below drops it, so it is not retried.
                        if (iRetVal != TRESULT.TR_OK || objRenderer == null)
                        {
                            Trace.WriteLine(MethodBase.GetCurrentMethod().Name + " Getrenderer Failed for " + mRendererList[index].RenderInitParams); 
                        }
                        if (objRenderer != null)
                        {
                            // The real renderer is attached to the placeholder the caller already
                            // holds and is then started.
                            mRendererList[index].RMRenderer = objRenderer;
                            objRenderer.StartRendering();
                        }
                        objRenderer = null;
                    }
                    Trace.WriteLine(MethodBase.GetCurrentMethod().Name + " Clearing the Rendererlist");
                    // The queue is emptied whether or not each replay succeeded.
                    mRendererList.Clear();
                }
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + " Exit");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + ex.ToString());
            }
        }

        /// <summary>
        /// Returns a camera renderer. When initialized it returns the device's renderer, or TR_FAIL
        /// leaving objRMRenderer untouched. Otherwise it returns TR_OK with a placeholder whose
        /// RMRenderer stays null until a reconnect succeeds.
        /// </summary>
        public TRESULT GetCameraRenderer(string strRenderInitParam, ref IRMRenderer objRMRenderer)
        {
            TRESULT iRetVal = TRESULT.TR_OK;
            IRMRenderer objRenderer = null;
            try
            {
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + " Enter"); 
                if (bInitialized)
                {
                    objRenderer = null;
                    iRetVal = StreamDevice.GetCameraRenderer(strRenderInitParam, ref objRenderer);
                    if (iRetVal != TRESULT.TR_OK || objRenderer == null)
                    { return TRESULT.TR_FAIL; }
                    if (objRenderer != null)
                    { objRMRenderer = objRenderer; }
                    objRenderer = null;
                }
                else
                {
                    // The caller receives this same object, so ReconnectHandler can later fill in
                    // its RMRenderer in place.
                    RMTrinityRenderer objRMTrinityRenderer = new RMTrinityRenderer();
                    objRMTrinityRenderer.Initialized = false;
                    objRMRenderer = objRMTrinityRenderer;
                    objRMTrinityRenderer.RendererType = RENDERER_TYPE.CAMERA_RENDERER;
                    objRMTrinityRenderer.RMRenderer = null;
                    objRMTrinityRenderer.RenderInitParams = strRenderInitParam;
                    objRMRenderer = objRMTrinityRenderer;
                    mRendererList.Add(objRMTrinityRenderer);
                    //Start the reconnect timer if not already running
                    Trace.WriteLine(MethodBase.GetCurrentMethod().Name + "Device not initialized, start reconnect thread");
                    // A reconnect timer is created here when the constructor skipped it or a
                    // successful reconnect disposed it.
                    if (_ReConnectTimer == null)
                    {
                        _ReConnectTimer = new SyncTimer();
                        _ReConnectTimer.Initialize(miReconnectInterval, true, new System.Timers.ElapsedEventHandler(this.ReconnectHandler));
                    }
                    // Start also clears the timer's cancel flag before enabling it.
                    _ReConnectTimer.Start();
                }
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + "GetRenderer Exit"); 
            }
            catch (Exception ex)
            {
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + ex.ToString());
                return TRESULT.TR_FAIL;
            }
            return TRESULT.TR_OK;
        }

        /// <summary>
        /// Follows the same direct-or-queue pattern as GetCameraRenderer for adding a camera to
        /// synchronized playback. The queued form also keeps iSyncOpID for the replay.
        /// </summary>
        public TRESULT AddCameraToSyncplayback(int iSyncOpID, string strRenderInitParam, ref IRMRenderer objRMRenderer)
        {
            TRESULT iRetVal = TRESULT.TR_OK;
            IRMRenderer objRenderer = null;
            try
            {
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + " Enter"); 
                if (bInitialized)
                {
                    objRenderer = null;
                    iRetVal = StreamDevice.AddCameraToSyncplayback(iSyncOpID, strRenderInitParam, ref objRenderer);
                    if (iRetVal != TRESULT.TR_OK || objRenderer == null)
                    { return TRESULT.TR_FAIL; }
                    if (objRenderer != null)
                    { objRMRenderer = objRenderer; }
                    objRenderer = null;
                }
                else
                {
                    RMTrinityRenderer objRMTrinityRenderer = new RMTrinityRenderer();
                    objRMTrinityRenderer.Initialized = false;
                    objRMRenderer = objRMTrinityRenderer;
                    objRMTrinityRenderer.RMRenderer = null;
                    objRMTrinityRenderer.RendererType = RENDERER_TYPE.ADD_CAM_SYNC_PLBK;
                    objRMTrinityRenderer.RenderInitParams = strRenderInitParam;
                    objRMRenderer = objRMTrinityRenderer;
                    //Save the sync operation ID for execution once the connection gets established.
                    objRMTrinityRenderer.SyncOperationID = iSyncOpID;
                    mRendererList.Add(objRMTrinityRenderer);
                    //Start the reconnect timer if not already running
                    Trace.WriteLine(MethodBase.GetCurrentMethod().Name + "Device not initialized, start reconnect thread");
                    if (_ReConnectTimer == null)
                    {
                        _ReConnectTimer = new SyncTimer();
                        _ReConnectTimer.Initialize(miReconnectInterval, true, new System.Timers.ElapsedEventHandler(this.ReconnectHandler));
                    }
                    _ReConnectTimer.Start();
                }
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + "GetRenderer Exit"); 
            }
            catch (Exception ex)
            {
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + ex.ToString());
                return TRESULT.TR_FAIL;
            }
            return TRESULT.TR_OK;
        }

        /// <summary>
        /// Follows the same direct-or-queue pattern for a device renderer, queued as
        /// DEVICE_RENDERER.
        /// </summary>
        public TRESULT GetRenderer(string strRenderInitParam, ref IRMRenderer objRMRenderer)
        {
            TRESULT iRetVal = TRESULT.TR_OK;
            IRMRenderer objRenderer = null;
            try
            {
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + " Enter"); 
                if (bInitialized)
                {
                    objRenderer = null;
                    iRetVal = StreamDevice.GetRenderer(strRenderInitParam, ref objRenderer);
                    if (iRetVal != TRESULT.TR_OK || objRenderer == null)
                    { return TRESULT.TR_FAIL; }
                    if (objRenderer != null)
                    { objRMRenderer = objRenderer; }
                    objRenderer = null;
                }
                else
                {
                    RMTrinityRenderer objRMTrinityRenderer = new RMTrinityRenderer();
                    objRMTrinityRenderer.Initialized = false;
                    objRMRenderer = objRMTrinityRenderer;
                    objRMTrinityRenderer.RMRenderer = null;
                    objRMTrinityRenderer.RendererType = RENDERER_TYPE.DEVICE_RENDERER;
                    objRMTrinityRenderer.RenderInitParams = strRenderInitParam;
                    objRMRenderer = objRMTrinityRenderer;
                    mRendererList.Add(objRMTrinityRenderer);
                    //Start the reconnect timer if not already running
                    Trace.WriteLine(MethodBase.GetCurrentMethod().Name + "Device not initialized, start reconnect thread");
                    if (_ReConnectTimer == null)
                    {
                        _ReConnectTimer = new SyncTimer();
                        _ReConnectTimer.Initialize(miReconnectInterval, true, new System.Timers.ElapsedEventHandler(this.ReconnectHandler));
                    }
                    _ReConnectTimer.Start();
                }
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + "GetRenderer Exit"); 
            }
            catch (Exception ex)
            {
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name + ex.ToString());
                return TRESULT.TR_FAIL;
            }
            return TRESULT.TR_OK;
        }

        public RMStreamDevice StreamDevice
        {
            get
            {
                return _StreamDevice;
            }
            set
            {
                _StreamDevice = value;
            }
        }

        public DeviceCapabilites DeviceCapabilites
        {
            get
            {
                return _DeviceCapabilites;
            }
            set
            {
                _DeviceCapabilites = value;
            }
        }

        /// <summary>
        /// Arms the idle-close timer only when a stream device exists, ClientReferences is zero or
        /// less, and ClipWriterCount is zero or less. For example, ClientReferences of 1 leaves it
        /// stopped.
        /// </summary>
        public void StartTimer()
        {
            if (_Timer == null)
            {
                Trace.WriteLine("12345:RMTrinitySD::StreamDeviceInfo::TIMER_IS_NULL");
                return;
            }
            Trace.WriteLine("12345:RMTrinitySD::StreamDeviceInfo::SD_ClientRef=" + (_StreamDevice != null ? _StreamDevice.ClientReferences.ToString() : "null") + "::ClipWriterCount=" + _ClipWriterCount);
            if (_StreamDevice != null && _StreamDevice.ClientReferences <= 0 && _ClipWriterCount <= 0)
            {
                Trace.WriteLine("StartTimer");
                _Timer.Start();
            }
        }

        /// <summary>
        /// Cancels a pending idle close. It does nothing beyond logging when no close timer was
        /// created.
        /// </summary>
        public void StopTimer()
        {
            if (_Timer == null)
            {
                Trace.WriteLine("12345:RMTrinitySD::StreamDeviceInfo::TIMER_IS_NULL");
                return;
            }
            Trace.WriteLine("StopTimer");
            _Timer.Stop();
        }

        /// <summary>
        /// Stops the timer and then re-checks the start conditions, so an armed timer counts its
        /// full interval again from this call.
        /// </summary>
        public void RestartTimer()
        {
            StopTimer();
            Trace.WriteLine("RestartTimer");
            StartTimer();
        }

        /// <summary>
        /// Runs when the idle interval passes and passes false, so the device decides its cleanup
        /// by its own references. Exceptions are logged by message only.
        /// </summary>
        void Timer_Elapsed(object sender, EventArgs e)
        {
            string FunctionName = "Timer_Elapsed";
            try
            {
                Trace.WriteLine("12345:RMTrinitySD::StreamDeviceInfo::Timer_Elapsed");
                Cleanup(false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(FunctionName + " : " + TRINITY_LOG_TYPE.LOGTYPE_EXCEPTION.ToString() + " : " + ex.Message);
            }
        }

        /// <summary>
        /// Plain counter set by callers. StartTimer reads it to decide whether the device may be
        /// closed.
        /// </summary>
        public int ClipWriterCount
        {
            get
            {
                return _ClipWriterCount;
            }
            set
            {
                _ClipWriterCount = value;
            }
        }

        /// <summary>
        /// Returns true when no stream device remains, either already null or with no client
        /// references after its Cleanup. On true it drops the device, its capabilities and the
        /// reconnect timer. The close timer is left in place. Returns false while references
        /// remain.
        /// </summary>
        public Boolean Cleanup(Boolean bIgnoreReference)
        {
            if (_StreamDevice != null)
            {
                _StreamDevice.Cleanup(bIgnoreReference);
                // The reference count is read after the device's own Cleanup has run.
                if (_StreamDevice.ClientReferences <= 0)
                {
                    _DeviceCapabilites = null;
                    _StreamDevice = null;
                    if (_ReConnectTimer != null)
                    {
                        _ReConnectTimer.CleanUp();
                        _ReConnectTimer = null;
                    }
                    return true;
                }
                return false;
            }
            return true;
        }
    }
}
