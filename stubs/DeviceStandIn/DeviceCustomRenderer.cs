// Stand-in for a device's own renderer (IDeviceCustomRenderer), given by a stream of a device that
// prefers custom rendering. A renderer is not rebuilt: it keeps the state set on it (text items by id,
// overlay, time stamp, aspect ratio, mute, volume, colour, PTZ, mirror/flip, fps) and gives the
// stream's last frame as the current frame.
using System;
using System.Collections.Generic;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering.Device;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;

namespace DeviceStandIn
{
    public class DeviceCustomRenderer : IDeviceCustomRenderer
    {
        private readonly VideoStream m_Stream;
        private readonly Dictionary<uint, TextProperty> m_Texts = new Dictionary<uint, TextProperty>();
        private uint m_LastTextID;

        public DeviceRendererInitParameters InitParams { get; private set; }
        public bool TextOverlayEnabled { get; private set; }
        public bool TimeStampRendered { get; private set; }
        public bool Muted { get; private set; }
        public int Volume { get; private set; }
        public ASPECTRATIOTYPE AspectRatio { get; private set; }
        public string ColorCorrection { get; private set; }
        public DigitalPTZConfiguration PTZ { get; private set; }
        public bool Mirrored { get; private set; }
        public bool Flipped { get; private set; }
        public bool FpsControl { get; private set; }
        public ushort MaxFps { get; private set; }

        public DeviceCustomRenderer(VideoStream stream)
        {
            m_Stream = stream;
        }

        public Dictionary<uint, TextProperty> Texts
        {
            get { lock (m_Texts) return new Dictionary<uint, TextProperty>(m_Texts); }
        }

        public TRESULT Initialize(string rendererInitializeParameters)
        {
            InitParams = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(rendererInitializeParameters, typeof(DeviceRendererInitParameters));
            return InitParams == null ? TRESULT.TR_INVALID_INPUT : TRESULT.TR_OK;
        }

        public TRESULT GetRenderingCapabilities(ref string capabilities)
        {
            DeviceRenderingCapabilities caps = new DeviceRenderingCapabilities();
            caps.supportAudioRendering = caps.supportDigitalPTZ = caps.supportImageCapture = caps.supportTextoverlay = true;
            caps.supportAspectRatio = caps.supportFlip = caps.supportMirror = true;
            caps.supportBrightness = caps.supportContrast = caps.supportSaturation = caps.supportHue = true;
            return TrinityXmlSerializeHelper.SerializeToXmlString(caps, ref capabilities) ? TRESULT.TR_OK : TRESULT.TR_ACTION_FAILED;
        }

        public TRESULT DrawText(TextProperty textProp, out uint textID)
        {
            lock (m_Texts)
            {
                textID = ++m_LastTextID;
                m_Texts[textID] = textProp;
            }
            return TRESULT.TR_OK;
        }

        public TRESULT ModifyText(uint textID, TextProperty textProp)
        {
            lock (m_Texts)
            {
                if (!m_Texts.ContainsKey(textID))
                    return TRESULT.TR_INVALID_INPUT;
                m_Texts[textID] = textProp;
            }
            return TRESULT.TR_OK;
        }

        public TRESULT RemoveText(ushort textID)
        {
            lock (m_Texts)
                return m_Texts.Remove(textID) ? TRESULT.TR_OK : TRESULT.TR_INVALID_INPUT;
        }

        public TRESULT TextOverlay(bool bEnable) { TextOverlayEnabled = bEnable; return TRESULT.TR_OK; }

        public TRESULT RenderTimeStamp(bool bRender) { TimeStampRendered = bRender; return TRESULT.TR_OK; }

        public TRESULT MuteAudio(bool bMute) { Muted = bMute; return TRESULT.TR_OK; }

        public TRESULT SetVolume(int iVolume)
        {
            Volume = iVolume < 0 || iVolume > 100 ? Volume : iVolume;
            return Volume == iVolume ? TRESULT.TR_OK : TRESULT.TR_INVALID_INPUT;
        }

        public TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectRatioType) { AspectRatio = aspectRatioType; return TRESULT.TR_OK; }

        public TRESULT SetColorCorrection(string colorCorrectionParameters) { ColorCorrection = colorCorrectionParameters; return TRESULT.TR_OK; }

        public TRESULT PerformDigitalPTZ(DigitalPTZConfiguration ptzParams) { PTZ = ptzParams; return TRESULT.TR_OK; }

        public TRESULT MirrorView() { Mirrored = !Mirrored; return TRESULT.TR_OK; }

        public TRESULT FlipView() { Flipped = !Flipped; return TRESULT.TR_OK; }

        public TRESULT RefreshVideoWindow() { return TRESULT.TR_OK; }

        public TRESULT EnableFpsControl(bool bFpsControl) { FpsControl = bFpsControl; return TRESULT.TR_OK; }

        public TRESULT SetMaxFps(ushort nMaxFps) { MaxFps = nMaxFps; return TRESULT.TR_OK; }

        public TRESULT GetCurrentFrame(out ITrinityImage image)
        {
            byte[] frame = m_Stream.LastFrame;
            image = frame == null ? null : Frame.ToImage(frame, m_Stream.Width, m_Stream.Height, "Native", null, m_Stream.OpenParams.videoSource, m_Stream.Position);
            return image == null ? TRESULT.TR_NODATA : TRESULT.TR_OK;
        }
    }
}
