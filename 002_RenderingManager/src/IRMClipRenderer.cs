using System;
using Trinity.Runtime.Types;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering.Types;
using Trinity.Common.Types.ErrorTypes;
namespace Trinity.Services.RenderingManager
{
    /// <summary>
    /// Playback and overlay contract for one clip. Renderers come from
    /// IRMClipManager.GetClipRenderer and go back through ReleaseClipRenderer.
    /// </summary>
    public interface IRMClipRenderer
    {
        /// <summary>
        /// Evenet handler for ClipRenderer event
        /// </summary>
        event RenderingManagerEvent OnClipRendererEvent;
        /// <summary>
        /// Get the last error info
        /// </summary>
        /// <param name="LastErrorInfo"></param>
        /// <returns></returns>
        bool GetLastErrorInfo(ref string LastErrorInfo);
        /// <summary>
        /// Get the last error info
        /// </summary>
        /// <returns></returns>
        TrinityErrorInfo GetLastErrorInfo();
        TRESULT GetCapabilities(ref string strCapabilities);
        /// <summary>
        /// Returns void, so no TRESULT reports a failure here.
        /// </summary>
        void SetClipEventId(UInt32 clipRendererID);
        TRESULT Initialize(string ClipRendererInitParams);
        
        TRESULT Play();
        TRESULT Pause();
        TRESULT Stop();
        TRESULT PerformDigitalPTZ(DigitalPTZConfiguration ptzParams);
        TRESULT PerformColorCorrection(string ColorCorrectionParams);
        TRESULT GetCurrentFrame(out ITrinityImage image);
        TRESULT SaveCurrentFrame(string filePath, STANDARDIMAGEFORMAT imageFormat);
        /// <summary>
        /// Flip the rendering on Vertical Axis
        /// </summary>
        /// <returns></returns>
        TRESULT FlipView();
        /// <summary>
        /// Mirror the rendering horizontally, i.e. left to right and right-to-left
        /// </summary>
        /// <returns></returns>
        TRESULT MirrorView();
        TRESULT RefreshVideoWindow();
        /// <summary>
        /// The offset is unsigned here, while IRMRenderer.Step takes a signed int.
        /// </summary>
        TRESULT Step(UInt32 nOffset);
        TRESULT Loop(Boolean bPlayInLoop);
        Boolean IsLooping();
        Boolean IsZoomed();
        /// <summary>
        /// Position is a Single here, while IRMRenderer.SetPlayPostion takes a parameter string.
        /// </summary>
        TRESULT SetPlayPosition(Single nPosition);
        /// <summary>
        /// The textID returned here is the key that ModifyText and RemoveText take.
        /// </summary>
        TRESULT DrawText(TextProperty textProp, out UInt32 textID);
        TRESULT ModifyText(UInt32 textID, TextProperty textProp);
        TRESULT RemoveText(UInt32 textID);
        TRESULT TextOverlay(Boolean bEnable);
        /// <summary>
        /// Duration comes back as an Int64 and position as an Int32. The parameter names give
        /// seconds and percentage as the units.
        /// </summary>
        TRESULT GetClipDuration(out Int64 lClipDurationInSecs);
        TRESULT GetCurrentPosition(out Int32 nClipPosInPercentage);

        TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectaRatioType);
        /// <summary>
        /// Speed is a double here, while FastForward and Reverse take it as a string.
        /// </summary>
        TRESULT SetSpeed(double dSpeed);
        TRESULT FastForward(string playbackSpeed);
        TRESULT Reverse(string playbackSpeed);
        TRESULT MuteAudio(Boolean bToggle);
        TRESULT SetVolume(int iVolume);
    }
}
