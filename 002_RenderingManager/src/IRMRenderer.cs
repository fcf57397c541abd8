/*
 * Declares the contract for one video renderer. It covers playback control, loop ranges, frame
 * capture, text overlays, audio, frame-rate limits, archiving and identity properties. Most
 * operations return a TRESULT and pass text results back through ref or out parameters.
 */
using System;
using Trinity.Common.Types;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
namespace Trinity.Services.RenderingManager
{
    public interface IRMRenderer
    {
        #region "Additional API related to Current session count maintenance"
        
        /// <summary>
        /// EventHandler for .NET Rendering manager events
        /// </summary>
        event RenderingManagerEvent OnRMRendererEvent;
        bool GetLastErrorInfo(ref string LastErrorInfo);
        TrinityErrorInfo GetLastErrorInfo();
        UInt32 GetID();
        bool StreamUniqueIDSpecified { get; set; }
        #endregion

        #region Common Renderer  Interface APIs
        TRESULT GetInitializeParameters(ref string initializeParameters);
        /// <summary>
        /// Takes a selector string naming what to query and writes the answer into
        /// configurationResult. GetRenderingStatus uses the same selector-and-ref pattern.
        /// </summary>
        TRESULT GetConfiguration(string selector, ref string configurationResult);
        
        TRESULT GetCapabilities(ref string strCapabilities);
        
        TRESULT GetRenderingStatus(string selector, ref string renderingStatus);
        TRESULT GetVideoSourceInfo(ref string videoSourceInfo);
        RetrievalMode GetCurrentRetrievalMode();
        bool IsPaused();
        bool IsLooping();
        bool IsZoomed();
        string GetCurrentBitRate();
         int CameraAddress
         {
             get;
             set;
         }
        TRESULT StartRendering();
        TRESULT StopRendering();
        TRESULT ChangeRetrievalParameters(string retrievalParameters);
        TRESULT Live();
        /// <summary>
        /// Takes a bool instead of having a separate resume method, and IsPaused reads the state
        /// back.
        /// </summary>
        TRESULT Pause(bool bPause);
        TRESULT FastForward(string playbackSpeed);
        TRESULT Reverse(string playbackSpeed);
        TRESULT SmoothReverse(); 
        TRESULT Step(int nOffset);
        /// <summary>
        /// The position is passed as a parameter string. SkipFromCurrentPosition moves by a
        /// relative double, and GetCurrentPosition returns the last frame's timestamp.
        /// </summary>
        TRESULT SetPlayPostion(string setPositionParameters);
        TRESULT SkipFromCurrentPosition(double skipTime);
        TRESULT GetCurrentPosition(out DateTime lastFrameTimestamp);
        /// <summary>
        /// Stores the loop range as two DateTime values. StartLoopPlayback and StopLoopPlayback
        /// take no range of their own.
        /// </summary>
        TRESULT SetLoopPlaybackParams(DateTime startTime, DateTime endTime);
        TRESULT StartLoopPlayback();
        TRESULT StopLoopPlayback();
        TRESULT ChangeBitRate(string strBitRate);
        TRESULT RefreshVideoWindow();
        TRESULT GetCurrentFrame(out ITrinityImage image);
        TRESULT SaveCurrentFrame(string filePath, STANDARDIMAGEFORMAT imageFormat);
        TRESULT PerformDigitalPTZ(DigitalPTZConfiguration PTZParams);
        TRESULT SetColorCorrection(string colorCorrectionParameters);
        TRESULT MirrorView();
        TRESULT FlipView();
        TRESULT StarArchiving(string archieveParameters);
        
        TRESULT StopArchiving();
        /// <summary>
        /// Returns a textID through out, and ModifyText and RemoveText take that same ID to change
        /// or drop the overlay.
        /// </summary>
        TRESULT DrawText(TextProperty textProp, out UInt32 textID);
        TRESULT ModifyText(UInt32 textID, TextProperty textProp);
        TRESULT RemoveText(UInt32 textID);
        TRESULT TextOverlay(bool bEnable);
        
        TRESULT RenderTimeStamp(bool bRenderTimeStamp);
        TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectaRatioType);
        
        TRESULT EnableFpsControl(bool bFpsControlFlag);
        /// <summary>
        /// UInt16 limits the value to 0 through 65535.
        /// </summary>
        TRESULT SetMaxFps(UInt16 nMaxFps);
        
        TRESULT SuspendRendering(Boolean bSuspend);
        TRESULT EnableDiagnosticMode(Boolean bDiagnosticMode);
        
        TRESULT MuteAudio(Boolean bToggle);
        TRESULT SetVolume(int iVolume);
        void ChangeAnnotationOption(AnnotationOSDOption textDisplayFlags);
        #endregion

        
        #region Interface APIs exposed for external use    
        
        int MasterDeviceID
        {
            get;
            set;
        }
        string UniqueKey
        {
            get;
            set;
        }
        /// <summary>
        /// Get-only, so callers can observe an error state but cannot clear it here.
        /// </summary>
        bool ErrorOccured
        {
            get;
        }

        #endregion
    }

    /// <summary>
    /// Implicit numbering gives CAMERA_RENDERER the value 1 and ADD_CAM_SYNC_PLBK the value 2.
    /// </summary>
    public enum RENDERER_TYPE {DEVICE_RENDERER = 0, CAMERA_RENDERER , ADD_CAM_SYNC_PLBK};
}
