// Stand-in for the Trinity SDK's rendering contracts (Trinity.Runtime.Rendering, .Types, .Device):
// the device adapter, stream and image interfaces as the library calls them. Devices are not rebuilt;
// device adapters (real ones or the stand-in device in stubs/) implement these interfaces.
using System;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering.Device;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;

namespace Trinity.Runtime.Rendering
{
    public enum TDA_TYPE { TDA_Unknown, TDA_Native, TDA_Trinity }

    public enum WellknownDeviceType { REMOTEMASTER_TYPE_NVR = 1, REMOTEMASTER_TYPE_VMS = 2 }

    public class SyncPlaybackInitParams
    {
    }

    public delegate void OnStreamEvents(string eventMsg);
    public delegate void RenderingEvent(string eventMsg);

    public interface ITrinityCustomTDA
    {
        TDA_TYPE RenderingTDAType { get; }
        TRESULT GetInfo(ref string xml);
    }

    public interface IVideoDevice
    {
        TRESULT Initialize(string progID, string openDeviceParameters);
        TRESULT Cleanup();
        void GetRenderingPreference(ref bool bCustomRendering);
        void GetClipWriterPreference(ref bool bCustomClipWriter, ref bool bTrinityClipWriter);
        TRESULT GetConfiguration(string selector, ref string configurationResult);
        TRESULT GetCapabilities(ref string capabilities);
        TRESULT EnumerateClips(string clipParameters, ref string clipList);
        TRESULT GetTimelineData(string timelineParameters, ref string timelineResult);
        TRESULT GetSnapshots(string snapshotParameters, ref ITrinityImage[] images);
        TRESULT GetPeriodicSnapshots(string snapshotParameters, ref ITrinityImage[] images);
        TRESULT OpenStream(bool bUseExistingSession, string openRetrievalStreamParameters, ref IVideoStream videoStream);
        TRESULT CloseStream(ref IVideoStream videoStream);
        void GetCustomClipWriter(ref ICustomClipWriter customClipWriter);
        TRESULT InitializeSyncPlayback(SyncPlaybackInitParams syncPlaybackInitParams, ref int syncOperationID);
        TRESULT SetSyncPlaybackParameter(SyncPlaybackInitParams syncPlaybackInitParams);
        TRESULT AddCameraToSyncplayback(int syncOperationID, string openRetrievalStreamParameters, ref IVideoStream videoStream);
        TRESULT DisableSyncPlayback(int syncOperationID);
    }

    public interface IVideoDevice2
    {
        TRESULT SetDSTPlaybackMode(bool bEnable, string DSTSettings);
    }

    public interface ILocalVideoStreamBase
    {
        void SetRendererID(uint rendererID);
        event OnStreamEvents OnStreamEventHandler;
        void SetOpenStreamParams(string openStreamParams);
    }

    public interface IVideoStream : ILocalVideoStreamBase
    {
        TRESULT StartStreaming();
        TRESULT StopStreaming();
        TRESULT LiveStreaming();
        TRESULT SmoothReverse();
        TRESULT StartLoopPlayback();
        TRESULT StopLoopPlayback();
        TRESULT PauseStreaming(bool bPause);
        TRESULT SuspendRendering(bool bSuspend);
        TRESULT MuteAudio(bool bToggle);
        TRESULT FastForward(string playbackSpeed);
        TRESULT Reverse(string playbackSpeed);
        TRESULT SetPlayPosition(string setPositionParameters);
        TRESULT ChangeRetrievalParameters(string retrievalParameters);
        TRESULT ChangeBitRate(string bitRate);
        TRESULT Step(int nOffset);
        TRESULT SkipFromCurrentPosition(long skipTime);
        TRESULT GetCurrentPosition(out DateTime lastFrameTimestamp);
        TRESULT SetLoopPlaybackParams(DateTime startTime, DateTime endTime);
        TRESULT GetCapabilities(ref string capabilities);
        TRESULT CustomFn(string functionName, ref string data);
        TRESULT SetStreamSink(ref TrinityRenderingAdapterLib.IStreamSink streamSink);
        TRESULT SetRendererInitializer(ref TrinityRenderingAdapterLib.IRendererInitializer rendererInitializer);
        string GetCurrentBitRate();
        RetrievalMode GetCurrentRetrievalMode();
        bool IsPaused();
        bool IsLooping();
        void Cleanup();
        TRESULT ChangeAnnotationOption(AnnotationOSDOption textDisplayFlags);
        TRESULT GetCustomRenderer(ref IDeviceCustomRenderer customRenderer);
    }

    public interface ITrinityVideoSink
    {
        void OnVideoPacketReceivedHandler(long imageDataPtr, long timeStamp, int imageHeight, int imageWidth);
    }

    public interface ICustomClipRenderer
    {
        event RenderingEvent OnClipRendererEvent;
        TRESULT Initialize(string clipRendererInitParams);
        TRESULT Play();
        TRESULT Pause();
        TRESULT Stop();
        TRESULT FlipView();
        TRESULT MirrorView();
        TRESULT RefreshVideoWindow();
        TRESULT PerformColorCorrection(string colorCorrectionParameters);
        TRESULT FastForward(string playbackSpeed);
        TRESULT Reverse(string playbackSpeed);
        TRESULT Loop(bool bLoop);
        TRESULT TextOverlay(bool bEnable);
        TRESULT MuteAudio(bool bToggle);
        TRESULT Step(uint nOffset);
        TRESULT RemoveText(uint textID);
        TRESULT GetCapabilities(ref string capabilities);
        TRESULT PerformDigitalPTZ(DigitalPTZConfiguration ptzParams);
        TRESULT GetCurrentFrame(out ITrinityImage image);
        TRESULT SetPlayPosition(float position);
        TRESULT GetClipDuration(out long duration);
        TRESULT GetCurrentPosition(out int position);
        TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectRatioType);
        TRESULT SetSpeed(double speed);
        TRESULT SetVolume(int iVolume);
        bool IsLooping();
        bool IsZoomed();
    }
}

namespace Trinity.Runtime.Rendering.Types
{
    public enum ASPECTRATIOTYPE { ASPECTRATIO_ORIGINAL, ASPECTRATIO_STRETCH }
    public enum STANDARDIMAGEFORMAT { BMP, JPEG, PNG }
    public enum IMAGETYPE { IMAGETYPE_BITMAP }

    public enum RetrievalMode
    {
        RETRIEVAL_MODE_LIVE,
        RETRIEVAL_MODE_PLAYBACK,
        RETRIEVAL_MODE_ERROR,
        MODE_NONE,
        Live = RETRIEVAL_MODE_LIVE,
        Playback = RETRIEVAL_MODE_PLAYBACK
    }

    // Structs of the COM adapters (TrinityRenderingAdapterLib, TrinityDirectXClipAdaptorLib), shared by both.
    public struct _NormalizedRect
    {
        public float fLeft;
        public float fTop;
        public float fWidth;
        public float fHeight;
    }

    public struct _DigitalPTZConfiguration
    {
        public enumPTZOperation ptzOperation;
        public _NormalizedRect normalizedRect;
        public int nSpeed;
    }

    public struct _ColorCorrection
    {
        public int bBlur, bSharpness, bDeinterlacingFlag, bEnable, bReset;
        public float nBrightness, nContrast, nSaturation, nHue;
        public int nDeinterOption;
        public _NormalizedRect RoiRect;
    }

    public struct _TextProperty
    {
        public int Color;
        public short DisplayFlag;
        public string Fontname;
        public int FontSize;
        public int PosX;
        public int PosY;
        public string Text;
        public int FontStyle;
        public uint Identity;
        public short bFill;
        public int eGdiObject;
        public int eGeomType;
        public _NormalizedRect rRect;
    }

    public struct TRINITY_BITMAPINFOHEADER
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

    public interface ITrinityImage
    {
        bool SetImageBitmap(TRINITY_BITMAPINFOHEADER bitmapInfoHeader, IntPtr bits);
        void SetImageType(IMAGETYPE imageType);
        void SetVideoSourceInfo(string deviceType, string deviceAddress, string videoSource, DateTime timeStamp);
    }

    // Holds one frame: its header, a copy of its pixel bytes and where it came from.
    public class TrinityImage : ITrinityImage
    {
        public TRINITY_BITMAPINFOHEADER Header;
        public byte[] Bits;
        public IMAGETYPE ImageType;
        public string DeviceType, DeviceAddress, VideoSource;
        public DateTime TimeStamp;

        public bool SetImageBitmap(TRINITY_BITMAPINFOHEADER bitmapInfoHeader, IntPtr bits)
        {
            if (bits == IntPtr.Zero)
                return false;
            Header = bitmapInfoHeader;
            Bits = new byte[bitmapInfoHeader.biSizeImage];
            System.Runtime.InteropServices.Marshal.Copy(bits, Bits, 0, Bits.Length);
            return true;
        }

        public void SetImageType(IMAGETYPE imageType)
        {
            ImageType = imageType;
        }

        public void SetVideoSourceInfo(string deviceType, string deviceAddress, string videoSource, DateTime timeStamp)
        {
            DeviceType = deviceType;
            DeviceAddress = deviceAddress;
            VideoSource = videoSource;
            TimeStamp = timeStamp;
        }
    }
}

namespace Trinity.Runtime.Rendering.Device
{
    public delegate void DeviceEvent(string msg);
    public delegate void CustomClipWriterEvent(string eventMsg);

    public interface ILocalVideoDeviceBase
    {
        void ChangeLogType(TRINITY_LOG_TYPE logType);
        void SetDeviceID(uint deviceID);
        event DeviceEvent DeviceEventHandler;
    }

    public interface ICustomClipWriter
    {
        event CustomClipWriterEvent OnCustomClipWriterEvent;
        event OnStreamEvents OnStreamEventHandler;
        TRESULT Initialize(string clipExportInitParams, uint clipWriterID, uint deviceID);
        TRESULT StartClipGeneration();
        TRESULT CancelClipGeneration();
        TRESULT GetProgress(ref DateTime currentPosition, ref int progressPercentage);
        void Cleanup();
    }

    public interface IDeviceCustomRenderer
    {
        TRESULT Initialize(string rendererInitializeParameters);
        TRESULT GetRenderingCapabilities(ref string capabilities);
        TRESULT DrawText(TextProperty textProp, out uint textID);
        TRESULT ModifyText(uint textID, TextProperty textProp);
        TRESULT RemoveText(ushort textID);
        TRESULT TextOverlay(bool bEnable);
        TRESULT RenderTimeStamp(bool bRenderTimeStamp);
        TRESULT MuteAudio(bool bToggle);
        TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectRatioType);
        TRESULT SetVolume(int iVolume);
        TRESULT RefreshVideoWindow();
        TRESULT MirrorView();
        TRESULT FlipView();
        TRESULT GetCurrentFrame(out ITrinityImage image);
        TRESULT PerformDigitalPTZ(DigitalPTZConfiguration ptzParams);
        TRESULT SetColorCorrection(string colorCorrectionParameters);
        TRESULT EnableFpsControl(bool bFpsControlFlag);
        TRESULT SetMaxFps(ushort nMaxFps);
    }
}
