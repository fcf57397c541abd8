// Stand-in for the Trinity SDK's Trinity.ServiceAgent.Types.XML: the XML parameter classes the
// library and the device adapters exchange, with the fields the library reads and writes.
// Setting a value whose element has an xxxSpecified flag also sets the flag, so no set value is dropped.
using System;
using System.Xml.Serialization;

namespace Trinity.ServiceAgent.Types.XML
{
    public enum RenderingOption { FrameRemovedAligned, CustomRendering }
    public enum TDA_OPERATIONS { GET_DEVICE_PARAM, GET_CAMERA_PARAM }
    public enum KEYVALUE_TYPE { STRING, INTEGER }

    public static class RetrievalType
    {
        public const string DOWNLOAD = "DOWNLOAD";
        public const string LIVE = "LIVE";
    }

    public class KeyValue
    {
        public string Key;
        public string Value;
    }

    public class KeyValues
    {
        public string Key;
        public string Value;
        public KEYVALUE_TYPE Type;
    }

    public class streamDeviceConnectionParameters
    {
        private int m_IOHTTPPort;
        public string address;
        public string secondaryAddress;
        public string username;
        public string password;
        public int IOHTTPPort { get { return m_IOHTTPPort; } set { m_IOHTTPPort = value; IOHTTPPortSpecified = true; } }
        [XmlIgnore] public bool IOHTTPPortSpecified;
        public KeyValue[] Features;
    }

    public class streamDeviceCapabilities
    {
        public string[] customClipExportExtensions;
        public string[] trinityClipExportExtensions;
    }

    public class Resolution
    {
        public uint height;
        public uint width;
    }

    public class BitRate
    {
        private uint m_maximumBandwidth;
        public uint maximumBandwidth { get { return m_maximumBandwidth; } set { m_maximumBandwidth = value; maximumBandwidthSpecified = true; } }
        [XmlIgnore] public bool maximumBandwidthSpecified;
        public uint frameRate;
    }

    public class RemoteStreamInitParams
    {
        public string MasterID;
        public string MasterType;
        public string Address;
        public KeyValue[] Features;
    }

    public class openRetrievalStreamParameters
    {
        private DateTime m_startTime;
        private DateTime m_endTime;
        private string m_retrievalType;
        private bool m_skipVideoGaps;
        private bool m_paused;
        private BitRate m_bitRate;
        public string videoSource;
        public DateTime startTime { get { return m_startTime; } set { m_startTime = value; startTimeSpecified = true; } }
        [XmlIgnore] public bool startTimeSpecified;
        public DateTime endTime { get { return m_endTime; } set { m_endTime = value; endTimeSpecified = true; } }
        [XmlIgnore] public bool endTimeSpecified;
        public string retrievalType { get { return m_retrievalType; } set { m_retrievalType = value; retrievalTypeSpecified = true; } }
        [XmlIgnore] public bool retrievalTypeSpecified;
        public bool skipVideoGaps { get { return m_skipVideoGaps; } set { m_skipVideoGaps = value; skipVideoGapsSpecified = true; } }
        [XmlIgnore] public bool skipVideoGapsSpecified;
        public bool paused { get { return m_paused; } set { m_paused = value; pausedSpecified = true; } }
        [XmlIgnore] public bool pausedSpecified;
        public RenderingOption renderingOption;
        public long displayWindowHandle;
        public BitRate bitRate { get { return m_bitRate; } set { m_bitRate = value; bitRateSpecified = true; } }
        [XmlIgnore] public bool bitRateSpecified;
        public Resolution resolution;
        public KeyValue[] Features;
        public RemoteStreamInitParams remoteStreamInitParams;
    }

    public class liveStreamParameters
    {
        private bool m_audioEnabled;
        private bool m_monochrome;
        private bool m_supportsAspectRatioCorrection;
        public string compressionFactor;
        public string compressionType;
        public string frameMode;
        public string videoStandard;
        public uint gopRate;
        public bool audioEnabled { get { return m_audioEnabled; } set { m_audioEnabled = value; audioEnabledSpecified = true; } }
        [XmlIgnore] public bool audioEnabledSpecified;
        public bool monochrome { get { return m_monochrome; } set { m_monochrome = value; monochromeSpecified = true; } }
        [XmlIgnore] public bool monochromeSpecified;
        public bool supportsAspectRatioCorrection { get { return m_supportsAspectRatioCorrection; } set { m_supportsAspectRatioCorrection = value; supportsAspectRatioCorrectionSpecified = true; } }
        [XmlIgnore] public bool supportsAspectRatioCorrectionSpecified;
        public Resolution resolution;
    }

    public class AnnotationInitParams
    {
        public bool IsAnalyticsEnabled;
        public bool IsStanAloneAnalyticsServerComponent;
        public string Password;
        public string ServerIpAddress;
        public string Username;
    }

    public class DeviceRendererInitParameters
    {
        public openRetrievalStreamParameters openRetrievalStreamParameters;
        public RenderingOption renderingOption;
        public ulong displayWindowHandle;
        public int colorCorrectionOption;
        public AnnotationInitParams AnnotationInitParams;
        public int CameraUniqueKey;
        public int DewarpType;
        public string LensID;
        public int CamPos;
        public int ViewType;
        public bool HasPrivacy;
        public string PrivacyParams;
        public bool HasQuadPTZValues;
        public string QuadPTZValues;
        public bool OutProcRendering;
    }

    public class QuadModePTZValues
    {
        public float Pan1, Pan2, Pan3, Pan4;
        public float Tilt1, Tilt2, Tilt3, Tilt4;
        public float Zoom1, Zoom2, Zoom3, Zoom4;
    }

    public class ROI
    {
        public float fLeft, fTop, fRight, fBottom;
    }

    public class ColorCorrectionParameters
    {
        public bool blur, sharpen, deinterlace, enable, reset;
        public float brightness, contrast, saturation, hue;
        public int deinterlaceType;
        public ROI ROI;
    }

    public class streamCapabilities
    {
    }

    public class DeviceRenderingCapabilities
    {
        public streamCapabilities videoStreamCapabilities;
        public bool supportAudioRendering, supportDigitalPTZ, supportImageCapture, supportTextoverlay, supportAspectRatio,
            supportBlur, supportBrightness, supportContrast, supportDeinterlacing, supportFlip, supportHue, supportMirror,
            supportOriginalsize, supportSaturation, supportSharpness;
    }

    public class ClipRendererCapabilities
    {
    }

    public class clipExportInitParams
    {
        public string videoSource;
        public string clipFileFullPath;
        public string clipFormat;
        public bool writeTimestamp;
        public DateTime startTime;
        public DateTime endTime;
        public KeyValue[] Features;
        public RemoteStreamInitParams remoteStreamInitParams;
    }

    public class ClipRendererInitParameters
    {
        public ulong displayWindowHandle;
    }

    public class TrinityDeviceRendererParams
    {
        public TDA_OPERATIONS Operation;
        public KeyValues[] Features;
    }

    public enum RenderingEventID
    {
        RenderingEventID_CLIP_COMPLETED, RenderingEventID_CLIP_COMPLETED_FILE_CHECK, RenderingEventID_RENDER_ERROR,
        RenderingEventID_FRAME_DROPPED, RenderingEventID_RENDERING_WRITING_START, EVENTID_CLIP_PLAYBACK_ENDED
    }

    public enum RenderingEventTypes
    {
        EVENTTYPE_INFO,
        RenderingEventTypes_ERROR,
        eError = RenderingEventTypes_ERROR
    }

    public class RenderingEventMsg
    {
        public RenderingEventID eventId;
        public string eventParam1;
        public string eventParam2;
        public string message;
        public RenderingEventTypes type;
        public uint sourceID;
        public uint sourceParentID;
        public bool IsRecoverable;
    }
}
