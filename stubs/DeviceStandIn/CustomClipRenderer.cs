// Stand-in for a custom clip renderer plug-in (ICustomClipRenderer), loaded by the library by assembly
// path and class name. A renderer is not rebuilt: it plays the clip file named in the clipFileFullPath
// element of its init XML, counting one second of clip per frame of the device's picture size (32x24,
// 24-bit) in the file, at real time times its speed. It keeps the state set on it (position, speed,
// loop, PTZ, aspect ratio, text overlay, mute, volume) and raises EVENTID_CLIP_PLAYBACK_ENDED through
// OnClipRendererEvent when play reaches the end without looping.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;

namespace DeviceStandIn
{
    public class CustomClipRenderer : ICustomClipRenderer
    {
        private const int FrameBytes = Frame.DefaultWidth * Frame.DefaultHeight * 3;
        private const int TickMs = 100;
        private readonly object m_Lock = new object();
        private Timer m_Timer;

        public string ClipFile { get; private set; }
        public long Duration { get; private set; }
        public double Position { get; private set; }
        public double Speed { get; private set; }
        public bool Playing { get; private set; }
        public bool Looping { get; private set; }
        public bool TextOverlayEnabled { get; private set; }
        public bool Muted { get; private set; }
        public int Volume { get; private set; }
        public ASPECTRATIOTYPE AspectRatio { get; private set; }
        public DigitalPTZConfiguration PTZ { get; private set; }
        public string ColorCorrection { get; private set; }
        public bool Mirrored { get; private set; }
        public bool Flipped { get; private set; }
        public event RenderingEvent OnClipRendererEvent;

        public TRESULT Initialize(string clipRendererInitParams)
        {
            string clipFile = VideoDevice.Read(clipRendererInitParams, "clipFileFullPath");
            if (string.IsNullOrEmpty(clipFile) || !File.Exists(clipFile))
                return TRESULT.TR_E_FAIL;
            ClipFile = clipFile;
            Duration = Math.Max(1, new FileInfo(clipFile).Length / FrameBytes);
            Speed = 1;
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
                if (Position >= Duration && Speed > 0)
                    Position = 0;
                Playing = true;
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
                Playing = false;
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
                if (!Playing)
                    return;
                Position += Speed * TickMs / 1000.0;
                if (Position >= Duration && Looping)
                    Position = 0;
                else if (Position >= Duration || Position <= 0)
                {
                    ended = Position >= Duration;
                    Halt(Math.Max(0, Math.Min(Duration, Position)));
                }
            }
            RenderingEvent handler = OnClipRendererEvent;
            if (ended && handler != null)
                handler(VideoDevice.EventXml(RenderingEventID.EVENTID_CLIP_PLAYBACK_ENDED, "Clip playback ended", 0));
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
            Speed = dSpeed == 0 ? Speed : dSpeed;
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

        public TRESULT Loop(bool bPlayInLoop) { Looping = bPlayInLoop; return TRESULT.TR_OK; }

        public bool IsLooping() { return Looping; }

        public bool IsZoomed() { return PTZ != null; }

        public TRESULT PerformDigitalPTZ(DigitalPTZConfiguration ptzParams) { PTZ = ptzParams; return TRESULT.TR_OK; }

        public TRESULT PerformColorCorrection(string colorCorrectionParams) { ColorCorrection = colorCorrectionParams; return TRESULT.TR_OK; }

        public TRESULT MaintainAspectRatio(ASPECTRATIOTYPE aspectaRatioType) { AspectRatio = aspectaRatioType; return TRESULT.TR_OK; }

        public TRESULT TextOverlay(bool bEnable) { TextOverlayEnabled = bEnable; return TRESULT.TR_OK; }

        // Text items are drawn through the library only; none exists here to remove.
        public TRESULT RemoveText(uint textID) { return TRESULT.TR_E_FAIL; }

        public TRESULT MuteAudio(bool bToggle) { Muted = bToggle; return TRESULT.TR_OK; }

        public TRESULT SetVolume(int iVolume)
        {
            Volume = iVolume < 0 || iVolume > 100 ? Volume : iVolume;
            return Volume == iVolume ? TRESULT.TR_OK : TRESULT.TR_E_FAIL;
        }

        public TRESULT MirrorView() { Mirrored = !Mirrored; return TRESULT.TR_OK; }

        public TRESULT FlipView() { Flipped = !Flipped; return TRESULT.TR_OK; }

        public TRESULT RefreshVideoWindow() { return TRESULT.TR_OK; }

        // The frame of the current second: the clip file ends with one frame a second.
        public TRESULT GetCurrentFrame(out ITrinityImage image)
        {
            byte[] frame = new byte[FrameBytes];
            using (FileStream file = File.OpenRead(ClipFile))
            {
                file.Seek(Math.Max(0, file.Length - (Duration - Math.Min((long)Position, Duration - 1)) * FrameBytes), SeekOrigin.Begin);
                file.Read(frame, 0, FrameBytes);
            }
            image = Frame.ToImage(frame, Frame.DefaultWidth, Frame.DefaultHeight, "Clip", ClipFile, null, DateTime.Now);
            return TRESULT.TR_OK;
        }
    }
}
