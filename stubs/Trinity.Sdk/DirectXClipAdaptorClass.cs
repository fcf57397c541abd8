// Stand-in for the COM class of TrinityDirectXClipAdaptorLib that plays a clip file into a window
// (DirectX). Nothing is played: the calls succeed so the library's code can run.
using System;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;

namespace TrinityDirectXClipAdaptorLib
{
    public class DirectXClipAdaptorClass : ICustomClipRenderer
    {
        public event RenderingEvent OnClipRendererEvent;

        public TRESULT Initialize(string clipRendererInitParams) { return TRESULT.TR_OK; }
        public TRESULT Play() { return TRESULT.TR_OK; }
        public TRESULT Pause() { return TRESULT.TR_OK; }
        public TRESULT Stop() { return TRESULT.TR_OK; }
        public TRESULT FlipView() { return TRESULT.TR_OK; }
        public TRESULT MirrorView() { return TRESULT.TR_OK; }
        public TRESULT RefreshVideoWindow() { return TRESULT.TR_OK; }
        public TRESULT PerformColorCorrection(string colorCorrectionParameters) { return TRESULT.TR_OK; }
        public TRESULT FastForward(string playbackSpeed) { return TRESULT.TR_OK; }
        public TRESULT Reverse(string playbackSpeed) { return TRESULT.TR_OK; }
        public TRESULT Loop(bool bLoop) { return TRESULT.TR_OK; }
        public TRESULT TextOverlay(bool bEnable) { return TRESULT.TR_OK; }
        public TRESULT MuteAudio(bool bToggle) { return TRESULT.TR_OK; }
        public TRESULT Step(uint nOffset) { return TRESULT.TR_OK; }
        public TRESULT RemoveText(uint textID) { return TRESULT.TR_OK; }
        public TRESULT GetCapabilities(ref string capabilities) { return TRESULT.TR_OK; }
        public TRESULT PerformDigitalPTZ(DigitalPTZConfiguration ptzParams) { return TRESULT.TR_OK; }
        public TRESULT GetCurrentFrame(out ITrinityImage image) { image = null; return TRESULT.TR_E_NOTIMPL; }
        public TRESULT SetPlayPosition(float position) { return TRESULT.TR_OK; }
        public TRESULT GetClipDuration(out long duration) { duration = 0; return TRESULT.TR_OK; }
        public TRESULT GetCurrentPosition(out int position) { position = 0; return TRESULT.TR_OK; }
        public TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectRatioType) { return TRESULT.TR_OK; }
        public TRESULT SetSpeed(double speed) { return TRESULT.TR_OK; }
        public TRESULT SetVolume(int iVolume) { return TRESULT.TR_OK; }
        public bool IsLooping() { return false; }
        public bool IsZoomed() { return false; }
    }
}
