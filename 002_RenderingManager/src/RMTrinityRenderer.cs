using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Trinity.Common.Types.ErrorTypes;

using Trinity.Runtime.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Utilities.Threading;
using Trinity.ServiceAgent;
using Trinity.Interop.AbstractObjects;
using Trinity.Common.Types;
using Trinity.Common.Configuration;
using Trinity.Utilities.Diagnostics;
using Trinity.Runtime.Rendering.Device;
using TrinityRenderingAdapter;
using Trinity.Common;

namespace Trinity.Services.RenderingManager
{
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IRMRenderer))]
    public partial class RMTrinityRenderer : IRMRenderer4
    {
        // General 
        #region declarations
        #region private/member variable declaration

        // initialize flag
        private bool mbInit = false;

        // actual renderer instance
        private IRMRenderer mObjRenderer = null;

        #endregion

        #region Setters/Getters

        // Get Intialization Flag 
        public bool Initialized
        {
            // This flag is independent of RMRenderer. Nothing here sets or clears it when a
            // renderer is assigned, so it can read true while no renderer is set.
            get { return mbInit; }
            set { mbInit = value; }
        }

        // DigitalPTZ Synchronized ID Variable

        public int SyncOperationID
        {
            // Stored only; nothing shown here reads it or passes it to the renderer.
            get;
            set;
        }


        // Get Renderer Type
        public RENDERER_TYPE RendererType
        {
            // Stored only; the wrapper does not check it against the type of the renderer assigned
            // to RMRenderer.
            get;
            set;
        }

        // Get Renderer Params 
        public string RenderInitParams
        {
            // Stored only; GetInitializeParameters reads from the enclosed renderer, not from this
            // property.
            get;
            set;
        }

        // get the enclosed renderer 
        public IRMRenderer RMRenderer
        {
            get
            {
                return mObjRenderer;
            }
            set
            {
                // Assigning null detaches the current renderer and leaves the wrapper with no
                // renderer, so the forwarding calls fall back to their "not initialized" results.
                if (mObjRenderer != null)
                    mObjRenderer.OnRMRendererEvent -= mObjRenderer_OnRMRendererEvent;
                // The old renderer is detached before the field is replaced, so a renderer that
                // has been swapped out no longer raises OnRMRendererEvent through this wrapper.
                mObjRenderer = value;
                // Subscribe RM_Renderer events
                if (mObjRenderer != null)
                {
                    // Removing the handler before adding it keeps it attached once even when the
                    // same renderer instance is assigned again; otherwise each reassignment would
                    // deliver every event one more time.
                    mObjRenderer.OnRMRendererEvent -= mObjRenderer_OnRMRendererEvent;
                    mObjRenderer.OnRMRendererEvent += mObjRenderer_OnRMRendererEvent;

                }

            }
        }

        #endregion
        #endregion

        # region event declaration

        /// <summary>
        /// event emits String as event params, consumers gets notified when the event is triggered and delegate is invoked
        /// </summary>
        public event RenderingManagerEvent OnRMRendererEvent;

        # endregion

        /// <summary>
        /// Notifies the event subscribers when the event occured in the underlying renderer
        /// </summary>
        /// <param name="eventMessage">event params in csv format</param>
        void mObjRenderer_OnRMRendererEvent(string eventMessage)
        {
            // Exceptions thrown by subscribers are caught and traced here so they never propagate
            // back into the underlying renderer that raised the event.
            try
            {
                // With no subscribers the event is null, and the message from the renderer is
                // dropped.
                if (OnRMRendererEvent != null)
                {
                    OnRMRendererEvent(eventMessage);
                }

            }
            catch (Exception error)
            {
                // The trace line joins the method name, the exception text and its stack trace
                // with no separator.
                System.Diagnostics.Trace.WriteLine((MethodBase.GetCurrentMethod().Name) + error.ToString() + error.StackTrace);
            }
        }

        // Last Error
        // Get last error string

        public bool GetLastErrorInfo(ref string LastErrorInfo)
        {
            // Without a renderer this returns false and leaves LastErrorInfo unchanged.
            return mObjRenderer != null && mObjRenderer.GetLastErrorInfo(ref LastErrorInfo);
        }
        public Trinity.Common.Types.ErrorTypes.TrinityErrorInfo GetLastErrorInfo()
        {
            // Returns null, not an empty error object, when no renderer is set.
            return mObjRenderer == null ? null : mObjRenderer.GetLastErrorInfo();
        }
        // Get renderer instance ID
        public uint GetID()
        {
            // 0 stands for "no renderer" here.
            return mObjRenderer == null ? 0 : mObjRenderer.GetID();
        }
        
        // StreamUniqueIDSpecified is specified for this instance  
        public bool StreamUniqueIDSpecified
        {
            // Always false; assigned values are discarded.
            get { return false; }
            set { }
        }


        // Get Intilize Parameters 
        public TRESULT GetInitializeParameters(ref string initializeParameters)
        {
            // Like the calls that follow, this forwards to the enclosed renderer and returns
            // TRESULT_NOT_INITIALIZED while none is set. The ref argument is then left as the
            // caller passed it.
            return mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.GetInitializeParameters(ref initializeParameters);
        }

        // Get Configuration XML based upon selector
        public TRESULT GetConfiguration(string selector, ref string configurationResult)
        {
            return mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.GetConfiguration(selector, ref configurationResult);
        }

        // Get Device Capablities XML
        public TRESULT GetCapabilities(ref string strCapabilities)
        {
            return mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.GetCapabilities(ref strCapabilities);
        }

        // Get Rendering Status capablities
        public TRESULT GetRenderingStatus(string selector, ref string renderingStatus)
        {
            return mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.GetRenderingStatus(selector, ref renderingStatus);
        }

        // Get Video source information
        public TRESULT GetVideoSourceInfo(ref string videoSourceInfo)
        {
            return mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.GetVideoSourceInfo(ref videoSourceInfo);
        }

        // Get Current Retrieve Mode
        public RetrievalMode GetCurrentRetrievalMode()
        {
           // RETRIEVAL_MODE_ERROR is returned when no renderer is set.
           return  mObjRenderer == null ?  RetrievalMode.RETRIEVAL_MODE_ERROR :  mObjRenderer.GetCurrentRetrievalMode();
        }

        ///Retrieval

        // Returns true if Renderer is paused, false otherwise 
        public bool IsPaused()
        {
            // Without a renderer this reports false, so "not paused" and "no renderer" look the
            // same to callers.
            return mObjRenderer !=null && mObjRenderer.IsPaused();
        }


        // Returns true if renderer is looping, false otherwise 
        public bool IsLooping()
        {
            return mObjRenderer != null && mObjRenderer.IsLooping();
        }

        // Returns true if renderer is in zoom mode, false otherwise
        public bool IsZoomed()
        {
            return mObjRenderer != null && mObjRenderer.IsZoomed();
        }

        public int CameraAddress
        {
            // Always 0; assigned values are discarded.
            get { return 0; }
            set { }
        }

        // Get Master Device ID
        public int MasterDeviceID
        {
            // Always 0; assigned values are discarded.
            get { return 0; }
            set { }
        }

        // Get Bit Rate 
        public string GetCurrentBitRate()
        {
            // Returns an empty string when no renderer is set.
            return mObjRenderer == null ? string.Empty : mObjRenderer.GetCurrentBitRate();
        }

        // if unique key is changed this property is updated
        public string UniqueKey
        {
            // Always an empty string; assigned values are discarded.
            get { return ""; }
            set { }
        }


        // Start Rendering 
        public TRESULT StartRendering()
        {
            return mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED: mObjRenderer.StartRendering();
        }

        // Stop Rendering 
        public TRESULT StopRendering()
        {
            return mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED: mObjRenderer.StopRendering();
        }

        // Change RetrievalParameters
        public TRESULT ChangeRetrievalParameters(string retrievalParameters)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.ChangeRetrievalParameters(retrievalParameters));
        }

        // Go Live
        public TRESULT Live()
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.Live());
        }

        // Pause/ UnPause 
        public TRESULT Pause(bool bPause)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.Pause(bPause));
        }

        // Fast Forward
        public TRESULT FastForward(string playbackSpeed)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.FastForward(playbackSpeed));
        }

        // Reverse
        public TRESULT Reverse(string playbackSpeed)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.Reverse(playbackSpeed));
        }


        // Smooth Reverse
        public TRESULT SmoothReverse()
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.SmoothReverse());
        }

        // Step
        public TRESULT Step(int nOffset)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED: mObjRenderer.Step(nOffset));
        }

        // set Play Postion
        public TRESULT SetPlayPostion(string setPositionParameters)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.SetPlayPostion(setPositionParameters));
        }

        // Skip From Current Position
        public TRESULT SkipFromCurrentPosition(double skipTime)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.SkipFromCurrentPosition(skipTime));
        }

        // Get Current Position
        public TRESULT GetCurrentPosition(out DateTime lastFrameTimestamp)
        {
            // An out parameter must be assigned on every path. Without a renderer, callers receive
            // DateTime.MinValue together with TRESULT_NOT_INITIALIZED.
            lastFrameTimestamp = DateTime.MinValue;
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.GetCurrentPosition(out lastFrameTimestamp));
        }

        // Set Loop Playback parameters
        public TRESULT SetLoopPlaybackParams(DateTime startTime, DateTime endTime)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.SetLoopPlaybackParams(startTime, endTime));
        }

        // Start Looping
        public TRESULT StartLoopPlayback()
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.StartLoopPlayback());
        }

        // Stop Looping
        public TRESULT StopLoopPlayback()
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.StopLoopPlayback());
        }

        // Change Bit Rate 
        public TRESULT ChangeBitRate(string strBitRate)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.ChangeBitRate(strBitRate));
        }

        // Refresh Video window
        public TRESULT RefreshVideoWindow()
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED :mObjRenderer.RefreshVideoWindow());
        }

        // Get current Frame
        public TRESULT GetCurrentFrame(out ITrinityImage image)
        {
            // Without a renderer the image stays null; callers should check the result before
            // using it.
            image = null;
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.GetCurrentFrame(out image));
        }

        // Save Current Frame as image
        public TRESULT SaveCurrentFrame(string filePath, STANDARDIMAGEFORMAT imageFormat)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.SaveCurrentFrame(filePath, imageFormat));
        }


        // Perform Digital PTZ 
        public TRESULT PerformDigitalPTZ(Trinity.Common.Types.DigitalPTZConfiguration PTZParams)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.PerformDigitalPTZ(PTZParams));
        }

        // Set Color Correction
        public TRESULT SetColorCorrection(string colorCorrectionParameters)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED :  mObjRenderer.SetColorCorrection(colorCorrectionParameters));
        }

        // Mirror Window
        public TRESULT MirrorView()
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.MirrorView());
        }

        // Flip Window
        public TRESULT FlipView()
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.FlipView());
        }

        // Start Archeiving
        public TRESULT StarArchiving(string archieveParameters)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.StarArchiving(archieveParameters));
        }

        // Stop Archeiving
        public TRESULT StopArchiving()
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.StopArchiving());
        }

        // Add text, timestamp etc onto stream
        public TRESULT DrawText(TextProperty textProp, out uint textID)
        {
            // Without a renderer textID stays 0, alongside TRESULT_NOT_INITIALIZED.
            textID = 0;
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.DrawText(textProp, out textID));
        }

        // Modify Text on stream
        public TRESULT ModifyText(uint textID, TextProperty textProp)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.ModifyText(textID, textProp));
        }

        // Remove Text from stream
        public TRESULT RemoveText(uint textID)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED: mObjRenderer.RemoveText(textID));
        }

        // Toggle Between Text Overlay
        public TRESULT TextOverlay(bool bEnable)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.TextOverlay(bEnable));
        }

        // Render Timestamp
        public TRESULT RenderTimeStamp(bool bRenderTimeStamp)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.RenderTimeStamp(bRenderTimeStamp));
        }

        // API to change timestamp rendering state
        public void ChangeAnnotationOption(AnnotationOSDOption textDisplayFlags)
        {
            // With no renderer this does nothing, and because there is no return value the caller
            // gets no sign of it.
            if (mObjRenderer != null)
                mObjRenderer.ChangeAnnotationOption(textDisplayFlags);
        }

        // API to maintain Aspect Ratio (Original / Fit)
        public TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectaRatioType)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.MaintainAspectRatio(aspectaRatioType));
        }

        // API to enable  and disable FPS control
        public TRESULT EnableFpsControl(bool bFpsControlFlag)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.EnableFpsControl(bFpsControlFlag));
        }

        // API to cap stream FPS at Renderer Level
        public TRESULT SetMaxFps(ushort nMaxFps)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.SetMaxFps(nMaxFps));
        }

        // API to suspend or rendering depending on flag
        public TRESULT SuspendRendering(bool bSuspend)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.SuspendRendering(bSuspend));
        }

        // API to enable custom diagnosticmode 
        public TRESULT EnableDiagnosticMode(bool bDiagnosticMode)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.EnableDiagnosticMode(bDiagnosticMode));
        }

        // Subscribe Video 
        public TRESULT SubscribeForVideo(ITrinityVideoSink objVideoSinkInterface)
        {
            // The `is` test is also false for null. When no renderer is set, or the renderer does
            // not implement IRMRenderer4, this returns TRESULT_FAILED_OPERATION rather than
            // TRESULT_NOT_INITIALIZED.
            if ((mObjRenderer != null) && (mObjRenderer is IRMRenderer4))
            {
                return ((IRMRenderer4)mObjRenderer).SubscribeForVideo(objVideoSinkInterface);
            }
            return TRESULT.TRESULT_FAILED_OPERATION;
        }

        //Mute video                
        public TRESULT MuteAudio(bool bToggle)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.MuteAudio(bToggle));
        }

        //Set volume level
        public TRESULT SetVolume(int iVolume)
        {
            return (mObjRenderer == null ? TRESULT.TRESULT_NOT_INITIALIZED : mObjRenderer.SetVolume(iVolume));
        }

        /// <summary>
        /// Passes a mouse wheel action at the given position to the underlying renderer
        /// </summary>
        /// <param name="MouseX"></param>
        /// <param name="MouseY"></param>
        /// <returns></returns>
        public TRESULT GetMouseWheel(Int32 MouseX, Int32 MouseY)
        {
            // A renderer that lacks IRMRenderer3 gives the same TRESULT_NOT_INITIALIZED as no
            // renderer at all, so callers cannot tell the two cases apart from the result.
            if ((mObjRenderer != null) && (mObjRenderer is IRMRenderer3))
            {
                return ((IRMRenderer3)mObjRenderer).GetMouseWheel(MouseX, MouseY);
            }
            return TRESULT.TRESULT_NOT_INITIALIZED;
        }

        /// <summary>
        /// API to switch between different Immervision Modes on the fly.
        /// </summary>
        /// <param name="modeIndex">Numerical value indicating the mode</param>
        /// <returns></returns>
        public TRESULT ChangeImmervisionMode(int modeIndex)
        {
            // Like GetMouseWheel, this returns TRESULT_NOT_INITIALIZED both when no renderer is
            // set and when the renderer lacks IRMRenderer3.
            if ((mObjRenderer != null) && (mObjRenderer is IRMRenderer3))
            {
                return ((IRMRenderer3)mObjRenderer).ChangeImmervisionMode(modeIndex);
            }
            return TRESULT.TRESULT_NOT_INITIALIZED;
        }

        /// <summary>
        /// API to switch between save Quad PTZ coordinates as default and deletes all the custom Quad coordinates
        /// </summary>
        /// <param name="strQuadPTZvalues">XML containing PTZ coordinates</param>
        /// <returns></returns>
        public TRESULT SaveQuadPTZValues(ref String strQuadPTZvalues)
        {
            // When the renderer lacks IRMRenderer3, strQuadPTZvalues is returned unchanged.
            if ((mObjRenderer != null) && (mObjRenderer is IRMRenderer3))
            {
                return ((IRMRenderer3)mObjRenderer).SaveQuadPTZValues(ref strQuadPTZvalues);
            }
            return TRESULT.TRESULT_NOT_INITIALIZED;
        }

        #region RefID Property

        private StreamDeviceKey _RefID;
        public StreamDeviceKey RefID
        {
            get { return _RefID; }
            set { _RefID = value; }
        }

        #endregion

        // error check 

        public bool ErrorOccured
        {
            get
            {
                // Always false here, whatever the enclosed renderer reports. Use GetLastErrorInfo
                // for the renderer's own error state.
                return false;
            }
        }
    }
}
