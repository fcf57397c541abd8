// Stand-in for the COM class of TrinityDirectXClipAdaptorLib that plays a clip file into a window
// (DirectX). Nothing is drawn: it plays the clip file named in the clipFileFullPath element of its
// init XML, counting one second of clip per frame of 32x24 24-bit pixels in the file (the picture the
// stand-in device hands to a clip writer, one frame a second), at real time times its speed. It keeps
// the state set on it (position, speed, loop, PTZ, aspect ratio, text overlay, mute, volume, colour,
// mirror/flip) and raises EVENTID_CLIP_PLAYBACK_ENDED through OnClipRendererEvent when play reaches
// the end without looping. It gives no current frame (E_NOTIMPL).
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;

namespace TrinityDirectXClipAdaptorLib
{
    public class DirectXClipAdaptorClass : ICustomClipRenderer
    {
        protected const int FrameBytes = 32 * 24 * 3;
        private const int TickMs = 100;
        private readonly object m_Lock = new object();
        private Timer m_Timer;
        private bool m_Playing;
        private bool m_Looping;
        private double m_Speed;
        private bool m_TextOverlay;
        private bool m_Muted;
        private int m_Volume;
        private ASPECTRATIOTYPE m_AspectRatio;
        private DigitalPTZConfiguration m_PTZ;
        private string m_ColorCorrection;
        private bool m_Mirrored;
        private bool m_Flipped;

        protected string ClipFile { get; private set; }
        protected long Duration { get; private set; }
        protected double Position { get; private set; }
        public event RenderingEvent OnClipRendererEvent;

        public TRESULT Initialize(string clipRendererInitParams)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(clipRendererInitParams);
            }
            catch (Exception)
            {
                return TRESULT.TR_E_FAIL;
            }
            XmlNodeList nodes = doc.GetElementsByTagName("clipFileFullPath");
            string clipFile = nodes.Count > 0 ? nodes[0].InnerText : null;
            if (string.IsNullOrEmpty(clipFile) || !File.Exists(clipFile))
                return TRESULT.TR_E_FAIL;
            ClipFile = clipFile;
            Duration = Math.Max(1, new FileInfo(clipFile).Length / FrameBytes);
            m_Speed = 1;
            return TRESULT.TR_OK;
        }

        public TRESULT GetCapabilities(ref string strCapabilities)
        {
            strCapabilities = string.Format(CultureInfo.InvariantCulture, "<ClipRendererCapabilities duration=\"{0}\" />", Duration);
            return TRESULT.TR_OK;
        }

        public TRESULT Play()
        {
            lock (m_Lock)
            {
                if (ClipFile == null)
                    return TRESULT.TR_E_OBJECT;
                if (Position >= Duration && m_Speed > 0)
                    Position = 0;
                m_Playing = true;
                if (m_Timer == null)
                    m_Timer = new Timer(Tick, null, TickMs, TickMs);
            }
            return TRESULT.TR_OK;
        }

        public TRESULT Pause() { return Halt(Position); }

        public TRESULT Stop() { return Halt(0); }

        private TRESULT Halt(double position)
        {
            lock (m_Lock)
            {
                m_Playing = false;
                Position = position;
                if (m_Timer != null)
                    m_Timer.Dispose();
                m_Timer = null;
            }
            return TRESULT.TR_OK;
        }

        private void Tick(object state)
        {
            bool ended = false;
            lock (m_Lock)
            {
                if (!m_Playing)
                    return;
                Position += m_Speed * TickMs / 1000.0;
                if (Position >= Duration && m_Looping)
                    Position = 0;
                else if (Position >= Duration || Position <= 0)
                {
                    ended = Position >= Duration;
                    Halt(Math.Max(0, Math.Min(Duration, Position)));
                }
            }
            RenderingEvent handler = OnClipRendererEvent;
            if (!ended || handler == null)
                return;
            RenderingEventMsg msg = new RenderingEventMsg() { eventId = RenderingEventID.EVENTID_CLIP_PLAYBACK_ENDED, message = "Clip playback ended" };
            string xml = null;
            TrinityXmlSerializeHelper.SerializeToXmlString(msg, ref xml);
            handler(xml);
        }

        public TRESULT Step(uint nOffset) { return Halt(Math.Min(Duration, Math.Floor(Position) + nOffset)); }

        // nPosition: 0.0 to 1.0 of the clip.
        public TRESULT SetPlayPosition(float nPosition)
        {
            if (nPosition < 0 || nPosition > 1)
                return TRESULT.TR_E_FAIL;
            lock (m_Lock)
                Position = nPosition * Duration;
            return TRESULT.TR_OK;
        }

        public TRESULT GetClipDuration(out long lClipDurationInSecs) { lClipDurationInSecs = Duration; return TRESULT.TR_OK; }

        public TRESULT GetCurrentPosition(out int nClipPosInPercentage) { nClipPosInPercentage = Duration == 0 ? -1 : (int)(Position * 100 / Duration); return TRESULT.TR_OK; }

        public TRESULT SetSpeed(double dSpeed)
        {
            m_Speed = dSpeed == 0 ? m_Speed : dSpeed;
            return dSpeed == 0 ? TRESULT.TR_E_FAIL : TRESULT.TR_OK;
        }

        private TRESULT SetSpeed(string playbackSpeed, int direction)
        {
            double speed;
            if (!double.TryParse(playbackSpeed, NumberStyles.Float, CultureInfo.InvariantCulture, out speed) || speed <= 0)
                return TRESULT.TR_E_FAIL;
            return SetSpeed(direction * speed);
        }

        public TRESULT FastForward(string playbackSpeed) { return SetSpeed(playbackSpeed, 1); }

        public TRESULT Reverse(string playbackSpeed) { return SetSpeed(playbackSpeed, -1); }

        public TRESULT Loop(bool bPlayInLoop) { m_Looping = bPlayInLoop; return TRESULT.TR_OK; }

        public bool IsLooping() { return m_Looping; }

        public bool IsZoomed() { return m_PTZ != null; }

        public TRESULT PerformDigitalPTZ(DigitalPTZConfiguration ptzParams) { m_PTZ = ptzParams; return TRESULT.TR_OK; }

        public TRESULT PerformColorCorrection(string colorCorrectionParams) { m_ColorCorrection = colorCorrectionParams; return TRESULT.TR_OK; }

        public TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectaRatioType) { m_AspectRatio = aspectaRatioType; return TRESULT.TR_OK; }

        public TRESULT TextOverlay(bool bEnable) { m_TextOverlay = bEnable; return TRESULT.TR_OK; }

        // Text items are drawn through the library only; none exists here to remove.
        public TRESULT RemoveText(uint textID) { return TRESULT.TR_E_FAIL; }

        public TRESULT MuteAudio(bool bToggle) { m_Muted = bToggle; return TRESULT.TR_OK; }

        public TRESULT SetVolume(int iVolume)
        {
            m_Volume = iVolume < 0 || iVolume > 100 ? m_Volume : iVolume;
            return m_Volume == iVolume ? TRESULT.TR_OK : TRESULT.TR_E_FAIL;
        }

        public TRESULT MirrorView() { m_Mirrored = !m_Mirrored; return TRESULT.TR_OK; }

        public TRESULT FlipView() { m_Flipped = !m_Flipped; return TRESULT.TR_OK; }

        public TRESULT RefreshVideoWindow() { return TRESULT.TR_OK; }

        public virtual TRESULT GetCurrentFrame(out ITrinityImage image) { image = null; return TRESULT.TR_E_NOTIMPL; }
    }
}
