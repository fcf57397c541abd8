// Stand-in for the COM interop library TrinityRenderingAdapterLib (the DirectShow rendering adapter
// and the clip writer): interfaces and structs as the library calls them. The creatable classes
// are in TrinityRenderingAdapterClass.cs and TrinityClipWriterClass.cs.
using Trinity.Runtime.Rendering.Types;
using Trinity.ServiceAgent.Types.XML;

namespace TrinityRenderingAdapterLib
{
    public enum _enumAnnotationType { Annotation_Data_Sample, Notification_Data_Sample }

    // What a stream renders into (handed to IVideoStream.SetStreamSink).
    public interface IStreamSink
    {
        void RendererAnnotationSample(string annotationXml, _enumAnnotationType annotationType);

        // The stand-in's frame hand-over: a stream hands each video frame to the sink it got
        // through IVideoStream.SetStreamSink.
        void RenderVideoSample(byte[] frame, int width, int height, long timeStamp);
    }

    public interface IRendererInitializer
    {
    }

    public struct _QuadModePTZValues
    {
        public float pan1, pan2, pan3, pan4;
        public float tilt1, tilt2, tilt3, tilt4;
        public float zoom1, zoom2, zoom3, zoom4;
    }

    public struct _DewarpParameters
    {
        public int nType;
        public int nCamPos;
        public int nViewType;
        public string RPL;
        public int bHasQuadValues;
        public _QuadModePTZValues QuadValues;
    }

    public struct _AdapterCapabilities
    {
        public int bPTZ, bImageCapture, bTextoverlay, bAspectRatio, bBlur, bBrightness, bContrast,
            bDeinterlacing, bFlip, bHue, bMirror, bOriginalsize, bSaturation, bSharpness;
    }

    public struct _TRINITYBITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }

    public interface VMRFrame
    {
        void GetImageHeader(ref _TRINITYBITMAPINFOHEADER header);
        void GetImageData(ref int bitmapPointer);
        void Cleanup();
    }

    public interface ITrinityRenderingAdapter
    {
        bool Initialize(uint hwnd, RenderingOption renderingOption, int colorCorrection);
        bool Initialize2(uint hwnd, RenderingOption renderingOption, int colorCorrection, _DewarpParameters dewarpParameters);
        void GetStreamSink(ref IStreamSink streamSink);
        void GetRenderingInitializer(ref IRendererInitializer rendererInitializer);
        void TearDown();
        void Run();
        void Pause();
        void Mirror();
        void Flip();
        void RefreshVideoWindow();
        void GetAdapterCapabilities(ref _AdapterCapabilities capabilities);
        void GetCurrentFrame(ref VMRFrame frame);
        void PerformDigitalPTZ(_DigitalPTZConfiguration ptzConfiguration);
        void PerformColorCorrection(_ColorCorrection colorCorrection);
        void SaveQuadPTZValues(ref _QuadModePTZValues quadValues);
        void GetMouseWheel(int x, int y);
        void IsZoomed(ref int bZoomed);
        void DrawTxt(_TextProperty textProperty, ref ushort identity);
        void ModifyText(_TextProperty textProperty, ushort identity, ref bool bSuccess);
        void RemoveText(ushort identity, ref bool bSuccess);
        void SetMaxFps(ushort nMaxFps);
        void ChangeImmervisionMode(int mode);
        void ShowText(int bShow);
        void RenderTimeStamp(int bRender);
        void MaintainAspectRatio(int aspectRatioType);
        void EnableDiangosticMode(int bEnable);
        void EnableFpsControl(int bEnable);
        void MuteAudio(int bMute);
        void SetVolume(int iVolume);
    }

    public interface ITrinityClipWriter
    {
        bool Initialize(string clipFileFullPath, string clipFormat, int reserved, int writeTimestamp);
        void GetStreamSink(ref IStreamSink streamSink);
        void GetRenderingInitializer(ref IRendererInitializer rendererInitializer);
        void TearDown();
    }
}
