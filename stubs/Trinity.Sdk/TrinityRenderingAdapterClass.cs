// Stand-in for the COM class TrinityRenderingAdapterLib.TrinityRenderingAdapterClass, the
// DirectShow rendering adapter that draws a stream into a window. Nothing is drawn: it hands out
// itself as stream sink and renderer initializer so the library's code can run.
using Trinity.Runtime.Rendering.Types;

namespace TrinityRenderingAdapterLib
{
    public class TrinityRenderingAdapterClass : ITrinityRenderingAdapter, IStreamSink, IRendererInitializer
    {
        public bool Initialize(uint hwnd, Trinity.ServiceAgent.Types.XML.RenderingOption renderingOption, int colorCorrection) { return true; }
        public bool Initialize2(uint hwnd, Trinity.ServiceAgent.Types.XML.RenderingOption renderingOption, int colorCorrection, _DewarpParameters dewarpParameters) { return true; }
        public void GetStreamSink(ref IStreamSink streamSink) { streamSink = this; }
        public void GetRenderingInitializer(ref IRendererInitializer rendererInitializer) { rendererInitializer = this; }
        public void TearDown() { }
        public void Run() { }
        public void Pause() { }
        public void Mirror() { }
        public void Flip() { }
        public void RefreshVideoWindow() { }
        public void GetAdapterCapabilities(ref _AdapterCapabilities capabilities) { }
        public void GetCurrentFrame(ref VMRFrame frame) { }
        public void PerformDigitalPTZ(_DigitalPTZConfiguration ptzConfiguration) { }
        public void PerformColorCorrection(_ColorCorrection colorCorrection) { }
        public void SaveQuadPTZValues(ref _QuadModePTZValues quadValues) { }
        public void GetMouseWheel(int x, int y) { }
        public void IsZoomed(ref int bZoomed) { }
        public void DrawTxt(_TextProperty textProperty, ref ushort identity) { }
        public void ModifyText(_TextProperty textProperty, ushort identity, ref bool bSuccess) { }
        public void RemoveText(ushort identity, ref bool bSuccess) { }
        public void SetMaxFps(ushort nMaxFps) { }
        public void ChangeImmervisionMode(int mode) { }
        public void ShowText(int bShow) { }
        public void RenderTimeStamp(int bRender) { }
        public void MaintainAspectRatio(int aspectRatioType) { }
        public void EnableDiangosticMode(int bEnable) { }
        public void EnableFpsControl(int bEnable) { }
        public void MuteAudio(int bMute) { }
        public void SetVolume(int iVolume) { }
        public string AnnotationSample { get; private set; }
        public void RendererAnnotationSample(string annotationXml, _enumAnnotationType annotationType) { AnnotationSample = annotationXml; }
        public void RenderVideoSample(byte[] frame, int width, int height, long timeStamp) { }
    }
}
