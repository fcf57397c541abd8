// Stand-in for a device's video stream (live, playback or DOWNLOAD for a clip export). Its position,
// speed and state follow the calls made on it. While it streams, a timer hands a frame to the sink
// given by SetStreamSink (RenderVideoSample) at the frame rate of its bitRate (frames per minute,
// default 600); Step hands one synchronously. A DOWNLOAD stream raises RENDERING_WRITING_START, hands
// one frame per second of the asked range at that frame rate, then raises CLIP_COMPLETED.
using System;
using System.Globalization;
using System.Threading;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Device;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;
using TrinityRenderingAdapterLib;

namespace DeviceStandIn
{
    public class VideoStream : IVideoStream
    {
        private const TRESULT OK = TRESULT.TRINITY_RESULT_SUCCESS, INVALID = TRESULT.TRINITY_RESULT_INVALID_ARGS;
        private readonly object m_Lock = new object();
        private readonly VideoDevice m_Device;
        private readonly bool m_Download;
        private Timer m_Timer;
        private IStreamSink m_Sink;
        private bool m_WritingStarted;
        private uint m_FramesPerMinute = 600;

        public openRetrievalStreamParameters OpenParams { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public IRendererInitializer RendererInitializer { get; private set; }
        public DeviceCustomRenderer CustomRenderer { get; private set; }
        public uint RendererID { get; private set; }
        public bool Live { get; private set; }
        public bool Streaming { get; private set; }
        public bool Paused { get; private set; }
        public bool Suspended { get; private set; }
        public bool Muted { get; private set; }
        public bool Looping { get; private set; }
        public DateTime LoopStart { get; private set; }
        public DateTime LoopEnd { get; private set; }
        public double Speed { get; private set; }
        public DateTime Position { get; private set; }
        public byte[] LastFrame { get; private set; }
        public AnnotationOSDOption AnnotationOption { get; private set; }
        public event OnStreamEvents OnStreamEventHandler;

        public VideoStream(VideoDevice device, openRetrievalStreamParameters openParams)
        {
            m_Device = device;
            m_Download = string.Equals(openParams.retrievalType, RetrievalType.DOWNLOAD, StringComparison.OrdinalIgnoreCase);
            bool sized = openParams.resolution != null && openParams.resolution.width > 0 && openParams.resolution.height > 0;
            Width = sized ? (int)openParams.resolution.width : Frame.DefaultWidth;
            Height = sized ? (int)openParams.resolution.height : Frame.DefaultHeight;
            if (openParams.bitRate != null && openParams.bitRate.frameRate > 0)
                m_FramesPerMinute = openParams.bitRate.frameRate;
            Speed = 1;
            Apply(openParams);
        }

        private void Apply(openRetrievalStreamParameters openParams)
        {
            OpenParams = openParams;
            Live = !m_Download && (!openParams.startTimeSpecified || string.Equals(openParams.retrievalType, RetrievalType.LIVE, StringComparison.OrdinalIgnoreCase));
            Position = Live ? DateTime.Now : openParams.startTime;
            Paused = openParams.paused;
        }

        public int FramesPerSecond { get { return Math.Max(1, Math.Min(30, (int)(m_FramesPerMinute / 60))); } }

        public void SetRendererID(uint rendererID) { RendererID = rendererID; }

        // The library hands back the parameters the stream was opened with.
        public void SetOpenStreamParams(string openStreamParams) { }

        public TRESULT SetStreamSink(ref IStreamSink streamSink) { m_Sink = streamSink; return OK; }

        public TRESULT SetRendererInitializer(ref IRendererInitializer rendererInitializer) { RendererInitializer = rendererInitializer; return OK; }

        public TRESULT GetCustomRenderer(ref IDeviceCustomRenderer customRenderer)
        {
            lock (m_Lock)
                customRenderer = CustomRenderer = CustomRenderer ?? new DeviceCustomRenderer(this);
            return OK;
        }

        public TRESULT StartStreaming() { return SetStreaming(true); }

        public TRESULT StopStreaming() { return SetStreaming(false); }

        private TRESULT SetStreaming(bool streaming)
        {
            lock (m_Lock)
            {
                Streaming = streaming;
                RestartTimer();
            }
            return OK;
        }

        private void RestartTimer()
        {
            if (m_Timer != null)
                m_Timer.Dispose();
            int period = 1000 / FramesPerSecond;
            m_Timer = Streaming ? new Timer(Tick, null, period, period) : null;
        }

        private void Tick(object state)
        {
            if (!Monitor.TryEnter(m_Lock))
                return;
            byte[] frame = null;
            string eventXml = null;
            try
            {
                if (!Streaming)
                    return;
                if (m_Download && !m_WritingStarted)
                {
                    m_WritingStarted = true;
                    eventXml = VideoDevice.EventXml(RenderingEventID.RenderingEventID_RENDERING_WRITING_START, "Download started", RendererID);
                }
                else if (m_Download && Position >= OpenParams.endTime)
                {
                    SetStreaming(false);
                    eventXml = VideoDevice.EventXml(RenderingEventID.RenderingEventID_CLIP_COMPLETED, "Download completed", RendererID);
                }
                else if (m_Download)
                {
                    frame = NextFrame();
                    Position = Position.AddSeconds(1) < OpenParams.endTime ? Position.AddSeconds(1) : OpenParams.endTime;
                }
                else if (!Paused && !Suspended)
                {
                    Advance(Speed / FramesPerSecond);
                    frame = NextFrame();
                }
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            Deliver(frame);
            OnStreamEvents handler = OnStreamEventHandler;
            if (eventXml != null && handler != null)
                handler(eventXml);
        }

        private void Advance(double seconds)
        {
            Position = Live ? DateTime.Now : Position.AddSeconds(seconds);
            if (!Live && Looping && (Position > LoopEnd || Position < LoopStart))
                Position = seconds >= 0 ? LoopStart : LoopEnd;
        }

        private byte[] NextFrame()
        {
            return LastFrame = Frame.Make(Width, Height, Position.Ticks);
        }

        private void Deliver(byte[] frame)
        {
            IStreamSink sink = m_Sink;
            if (frame != null && sink != null)
                sink.RenderVideoSample(frame, Width, Height, Position.Ticks);
        }

        public TRESULT Step(int nOffset)
        {
            byte[] frame;
            lock (m_Lock)
            {
                Paused = true;
                Advance((double)nOffset / FramesPerSecond);
                frame = NextFrame();
            }
            Deliver(frame);
            return OK;
        }

        public TRESULT PauseStreaming(bool bPause) { Paused = bPause; return OK; }

        public TRESULT SuspendRendering(bool bSuspend) { Suspended = bSuspend; return OK; }

        public TRESULT MuteAudio(bool bMute) { Muted = bMute; return OK; }

        public TRESULT LiveStreaming() { return Seek(DateTime.Now, true, 1); }

        private TRESULT Seek(DateTime position, bool live, double speed)
        {
            lock (m_Lock)
            {
                Live = live;
                Position = position;
                Speed = speed;
            }
            return OK;
        }

        private TRESULT SetSpeed(string playbackSpeed, int direction)
        {
            double speed;
            if (!double.TryParse(playbackSpeed, NumberStyles.Float, CultureInfo.InvariantCulture, out speed) || speed <= 0)
                return INVALID;
            return Seek(Position, false, direction * speed);
        }

        public TRESULT FastForward(string playbackSpeed) { return SetSpeed(playbackSpeed, 1); }

        public TRESULT Reverse(string playbackSpeed) { return SetSpeed(playbackSpeed, -1); }

        public TRESULT SmoothReverse() { return SetSpeed("1", -1); }

        // An xs:dateTime, or XML naming one in startTime.
        public TRESULT SetPlayPosition(string setPositionParameters)
        {
            DateTime position;
            if (!VideoDevice.ToTime(setPositionParameters, out position) && !VideoDevice.ReadTime(setPositionParameters, "startTime", out position))
                return INVALID;
            return Seek(position, false, Speed);
        }

        public TRESULT SkipFromCurrentPosition(long skipTime) { return Seek(Position.AddSeconds(skipTime), false, Speed); }

        public TRESULT ChangeRetrievalParameters(string retrievalParameters)
        {
            openRetrievalStreamParameters openParams = (openRetrievalStreamParameters)TrinityXmlSerializeHelper.DeserializeXmlString(retrievalParameters, typeof(openRetrievalStreamParameters));
            if (openParams == null)
                return INVALID;
            lock (m_Lock)
                Apply(openParams);
            return OK;
        }

        public TRESULT GetCurrentPosition(out DateTime lastFrameTimestamp) { lastFrameTimestamp = Position; return OK; }

        public TRESULT SetLoopPlaybackParams(DateTime startTime, DateTime endTime)
        {
            if (endTime <= startTime)
                return INVALID;
            LoopStart = startTime;
            LoopEnd = endTime;
            return OK;
        }

        public TRESULT StartLoopPlayback()
        {
            if (LoopEnd <= LoopStart)
                return TRESULT.TRINITY_RESULT_FAILED;
            Looping = true;
            return Position < LoopStart || Position > LoopEnd ? Seek(LoopStart, false, Speed) : Seek(Position, false, Speed);
        }

        public TRESULT StopLoopPlayback() { Looping = false; return OK; }

        // A BitRate XML; its frameRate is in frames per minute.
        public TRESULT ChangeBitRate(string strBitRate)
        {
            BitRate bitRate = (BitRate)TrinityXmlSerializeHelper.DeserializeXmlString(strBitRate, typeof(BitRate));
            if (bitRate == null || bitRate.frameRate == 0)
                return INVALID;
            lock (m_Lock)
            {
                m_FramesPerMinute = bitRate.frameRate;
                if (!m_Download)
                    RestartTimer();
            }
            return OK;
        }

        public string GetCurrentBitRate()
        {
            string xml = null;
            TrinityXmlSerializeHelper.SerializeToXmlString(new BitRate() { frameRate = m_FramesPerMinute }, ref xml);
            return xml;
        }

        public RetrievalMode GetCurrentRetrievalMode() { return Live ? RetrievalMode.RETRIEVAL_MODE_LIVE : RetrievalMode.RETRIEVAL_MODE_PLAYBACK; }

        public bool IsPaused() { return Paused; }

        public bool IsLooping() { return Looping; }

        public TRESULT GetCapabilities(ref string strCapabilities)
        {
            return TrinityXmlSerializeHelper.SerializeToXmlString(new streamCapabilities(), ref strCapabilities) ? OK : TRESULT.TRINITY_RESULT_FAILED;
        }

        public TRESULT CustomFn(string functionName, ref string data) { return TRESULT.TRINITY_RESULT_NOT_IMPLEMENTED; }

        public TRESULT ChangeAnnotationOption(AnnotationOSDOption annotationOption) { AnnotationOption = annotationOption; return OK; }

        public void Cleanup()
        {
            lock (m_Lock)
            {
                SetStreaming(false);
                m_Sink = null;
            }
            m_Device.Forget(this);
        }
    }
}
