/*
 * Tests clip export and clip playback through the RenderingManager in m_Manager, using device and
 * renderer types loaded from the DeviceStandIn assembly. An export test opens a device with
 * OpenDevice, builds clipExportInitParams XML with ExportXml and gets an IRMClipWriter. It then
 * queues that writer's XML events through Events so that Next can wait for them one at a time, in
 * order. StartedExport combines these steps and consumes the writing-started event, so callers see
 * only the completion or the error. Playback tests get an IRMClipManager, create a renderer
 * through GetClipRenderer and wait for its clip-ended event. Output files go to random temp paths,
 * which the tests delete.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Services.RenderingManager;
using Trinity.Utilities;
using Xunit;

namespace Tests.RenderingManagerTests
{
    // Export a clip through a stream device's clip writers, play clips through a clip manager.
    public class ClipJobTests
    {
        /// <summary>
        /// Size of one frame in bytes: 32*24*3 = 2304. The export assertions expect one frame per
        /// exported second, so a 5-second export must be 5*2304 = 11520 bytes.
        /// </summary>
        private const int FrameBytes = 32 * 24 * 3;
        /// <summary>
        /// Location of the assembly that holds DeviceStandIn.VideoDevice. It is passed as the
        /// adapter path, so the manager loads the device and clip renderer types from this file.
        /// </summary>
        private static readonly string StandIn = typeof(DeviceStandIn.VideoDevice).Assembly.Location;
        /// <summary>
        /// Every export range runs from this fixed Start to Start plus the requested seconds, so a
        /// clip's length depends only on the seconds argument.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 5, 1, 12, 0, 0);
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// manager and no device is shared through it.
        /// </summary>
        private readonly RenderingManager m_Manager = new RenderingManager();

        /// <summary>
        /// Serializes connection parameters that carry the given feature key/values and asks for an
        /// NVR device of class DeviceStandIn.VideoDevice. The test fails unless the result is
        /// TRESULT_OK.
        /// </summary>
        private IRMStreamDevice OpenDevice(params KeyValue[] features)
        {
            string xml = null;
            TrinityXmlSerializeHelper.SerializeToXmlString(new streamDeviceConnectionParameters() { address = "127.0.0.1", Features = features }, ref xml);
            IRMStreamDevice device = null;
            Assert.Equal(TRESULT.TRESULT_OK, m_Manager.GetStreamDevice(false, "NVR", xml, StandIn, "DeviceStandIn", "DeviceStandIn.VideoDevice", ref device));
            return device;
        }

        /// <summary>
        /// Builds the export XML for video source "1", covering the given number of seconds after
        /// Start. For example, seconds = 5 gives an endTime five seconds after Start.
        /// </summary>
        private static string ExportXml(string file, string format, int seconds)
        {
            string xml = null;
            TrinityXmlSerializeHelper.SerializeToXmlString(new clipExportInitParams()
            {
                videoSource = "1", clipFileFullPath = file, clipFormat = format, startTime = Start, endTime = Start.AddSeconds(seconds)
            }, ref xml);
            return xml;
        }

        /// <summary>
        /// GetRandomFileName only makes a name and creates nothing, so the file exists only once a
        /// writer or a test writes it.
        /// </summary>
        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        /// <summary>
        /// Each raised event's XML is deserialized into a RenderingEventMsg and queued in arrival
        /// order. Callers subscribe before StartClipGeneration so that the first event is not lost.
        /// </summary>
        private static BlockingCollection<RenderingEventMsg> Events(IRMClipWriter writer)
        {
            BlockingCollection<RenderingEventMsg> events = new BlockingCollection<RenderingEventMsg>();
            writer.OnRMClipWriterEvent += xml => events.Add((RenderingEventMsg)TrinityXmlSerializeHelper.DeserializeXmlString(xml, typeof(RenderingEventMsg)));
            return events;
        }

        /// <summary>
        /// Waits up to 20000 ms for the next event and fails with "no event" on timeout, so a
        /// writer that never reports fails the test instead of hanging it.
        /// </summary>
        private static RenderingEventMsg Next(BlockingCollection<RenderingEventMsg> events)
        {
            RenderingEventMsg msg;
            Assert.True(events.TryTake(out msg, 20000), "no event");
            return msg;
        }

        /// <summary>
        /// Default-format export of 5 seconds. The test expects the writing-start event, then polls
        /// GetProgress until the next event arrives, keeping percentages only from polls that
        /// return TRESULT_OK.
        /// </summary>
        [Fact]
        public void ExportWritesTheClipWithProgressAndCompletedEvent()
        {
            IRMStreamDevice device = OpenDevice();
            string file = TempFile();
            IRMClipWriter writer = null;
            Assert.Equal(TRESULT.TRINITY_RESULT_SUCCESS, device.GetClipWriter(ExportXml(file, "avi", 5), ref writer));
            // The device was opened without the CustomClipWriter feature, so an avi export is
            // expected to get the default writer.
            Assert.False(writer.IsCustomClipWriter());
            BlockingCollection<RenderingEventMsg> events = Events(writer);

            Assert.Equal(TRESULT.TRESULT_OK, writer.StartClipGeneration());
            Assert.Equal(RenderingEventID.RenderingEventID_RENDERING_WRITING_START, Next(events).eventId);
            List<int> progress = new List<int>();
            RenderingEventMsg done;
            // The 50 ms TryTake timeout also sets the polling interval, and the loop ends as soon
            // as the completion event is queued.
            while (!events.TryTake(out done, 50))
            {
                DateTime position;
                int percent;
                if (writer.GetProgress(out position, out percent) == TRESULT.TRESULT_OK)
                    progress.Add(percent);
            }

            // The default writer finishes with a file-check event whose eventParam1 carries
            // CLIP_COMPLETED. The size-check test gets RENDER_ERROR instead, with the check's name
            // in eventParam1.
            Assert.Equal(RenderingEventID.RenderingEventID_CLIP_COMPLETED_FILE_CHECK, done.eventId);
            Assert.Equal(RenderingEventID.RenderingEventID_CLIP_COMPLETED.ToString(), done.eventParam1);
            // Five seconds at one 2304-byte frame each gives exactly 11520 bytes.
            Assert.Equal(5 * FrameBytes, new FileInfo(file).Length);
            Assert.Contains(progress, p => p > 0);
            // Compares each pair of neighbouring samples, so progress must never fall and never
            // exceed 100. Assert.Contains above already rules out an empty list.
            for (int i = 1; i < progress.Count; i++)
                Assert.True(progress[i - 1] <= progress[i] && progress[i] <= 100);
            Assert.Equal(TRESULT.TRINITY_RESULT_SUCCESS, device.ReleaseClipWriter(ref writer));
            File.Delete(file);
        }

        // An export of the default writer after its writing-started event.
        private BlockingCollection<RenderingEventMsg> StartedExport(string file, int seconds, out IRMClipWriter writer)
        {
            writer = null;
            OpenDevice().GetClipWriter(ExportXml(file, "avi", seconds), ref writer);
            BlockingCollection<RenderingEventMsg> events = Events(writer);
            writer.StartClipGeneration();
            // Consumes the writing-started event, so the returned queue starts at the completion
            // or error event.
            Next(events);
            return events;
        }

        [Fact]
        public void CancelDeletesTheOutput()
        {
            string file = TempFile();
            IRMClipWriter writer;
            // A 30-second range. The returned queue is ignored; the test checks only that
            // cancelling removes the output file.
            StartedExport(file, 30, out writer);

            Assert.Equal(TRESULT.TRESULT_OK, writer.CancelClipGeneration());
            Assert.False(File.Exists(file));
        }

        // A clip under 5000 bytes (two frames) fails the file check: error event naming the check, file deleted.
        [Fact]
        public void ExportUnderTheSizeCheckReportsTheError()
        {
            string file = TempFile();
            IRMClipWriter writer;
            // Two seconds give 2*2304 = 4608 bytes. That is below the 5000-byte check, so the
            // first event after writing-start is the error.
            RenderingEventMsg done = Next(StartedExport(file, 2, out writer));
            Assert.Equal(RenderingEventID.RenderingEventID_RENDER_ERROR, done.eventId);
            Assert.Equal(RenderingEventID.RenderingEventID_CLIP_COMPLETED_FILE_CHECK.ToString(), done.eventParam1);
            Assert.False(File.Exists(file));
        }

        // Progress that stalls for more than 50 polls before any stream event sends the writer's error event.
        [Fact]
        public void ProgressStalledBeforeAnyStreamEventReportsTheError()
        {
            string file = TempFile();
            IRMClipWriter writer = null;
            OpenDevice().GetClipWriter(ExportXml(file, "avi", 5), ref writer);
            BlockingCollection<RenderingEventMsg> events = Events(writer);
            DateTime position;
            int percent;
            // Runs 51 polls (0 through 50) without StartClipGeneration, so no stream event ever
            // arrives and progress cannot move.
            for (int poll = 0; poll <= 50; poll++)
                writer.GetProgress(out position, out percent);

            RenderingEventMsg error = Next(events);
            Assert.Equal(RenderingEventID.RenderingEventID_RENDER_ERROR, error.eventId);
            Assert.Equal(RenderingEventTypes.RenderingEventTypes_ERROR, error.type);
            // sourceID ties the error to this writer's GetID.
            Assert.Equal(writer.GetID(), error.sourceID);
            File.Delete(file);
        }

        [Fact]
        public void CustomFormatExportsThroughTheDevicesWriter()
        {
            // CustomClipWriter=true together with CustomClipExportExtensions=stc makes an export
            // in format stc use the device's own writer, which IsCustomClipWriter reports.
            IRMStreamDevice device = OpenDevice(new KeyValue() { Key = "CustomClipWriter", Value = "true" },
                new KeyValue() { Key = "CustomClipExportExtensions", Value = "stc" });
            string file = TempFile();
            IRMClipWriter writer = null;
            Assert.Equal(TRESULT.TRINITY_RESULT_SUCCESS, device.GetClipWriter(ExportXml(file, "stc", 3), ref writer));
            Assert.True(writer.IsCustomClipWriter());
            BlockingCollection<RenderingEventMsg> events = Events(writer);

            Assert.Equal(TRESULT.TR_OK, writer.StartClipGeneration());
            Assert.Equal(RenderingEventID.RenderingEventID_RENDERING_WRITING_START, Next(events).eventId);
            RenderingEventMsg done = Next(events);
            DateTime position;
            int percent;
            writer.GetProgress(out position, out percent);

            // Unlike the default writer, the custom path ends with a plain CLIP_COMPLETED event
            // rather than a file-check event, and GetProgress then reads 100.
            Assert.Equal(RenderingEventID.RenderingEventID_CLIP_COMPLETED, done.eventId);
            Assert.Equal(writer.GetID(), done.sourceID);
            Assert.Equal(100, percent);
            // Only a lower bound: the custom output must be larger than three raw frames, 3*2304 =
            // 6912 bytes, but no exact size is expected.
            Assert.True(new FileInfo(file).Length > 3 * FrameBytes);
            Assert.Equal(TRESULT.TRINITY_RESULT_SUCCESS, device.ReleaseClipWriter(ref writer));
            File.Delete(file);
        }

        /// <summary>
        /// Gets a custom or default renderer, naming DeviceStandIn.CustomClipRenderer as the
        /// plug-in type. It then initializes the renderer with hand-built XML holding window handle
        /// 7 and the clip path, which is inserted as raw text.
        /// </summary>
        private IRMClipRenderer GetClipRenderer(IRMClipManager clipManager, bool custom, string clipFile)
        {
            IRMClipRenderer renderer = null;
            Assert.Equal(TRESULT.TR_OK, clipManager.GetClipRenderer(ref renderer, custom, StandIn, "DeviceStandIn", "DeviceStandIn.CustomClipRenderer"));
            Assert.Equal(TRESULT.TR_OK, renderer.Initialize("<ClipRendererInitParameters><displayWindowHandle>7</displayWindowHandle><clipFileFullPath>"
                + clipFile + "</clipFileFullPath></ClipRendererInitParameters>"));
            return renderer;
        }

        // The custom plug-in and the default renderer (DirectX adaptor): play to the end, clip-ended event, release.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ClipPlaysToTheEndEvent(bool custom)
        {
            string clip = TempFile();
            // Three zero-filled frames. Both renderers are expected to report a duration of 3 for
            // these 6912 bytes.
            File.WriteAllBytes(clip, new byte[3 * FrameBytes]);
            IRMClipManager clipManager = null;
            Assert.Equal(TRESULT.TRESULT_OK, m_Manager.GetClipManager(ref clipManager));
            IRMClipRenderer renderer = GetClipRenderer(clipManager, custom, clip);
            BlockingCollection<RenderingEventMsg> events = new BlockingCollection<RenderingEventMsg>();
            // Subscribed before Play, so the ended event cannot be raised before anyone listens.
            renderer.OnClipRendererEvent += xml => events.Add((RenderingEventMsg)TrinityXmlSerializeHelper.DeserializeXmlString(xml, typeof(RenderingEventMsg)));
            long duration;
            renderer.GetClipDuration(out duration);

            Assert.Equal(3, duration);
            // Sets position 0.5 and speed 4 before Play. The test then allows 10000 ms for the
            // ended event.
            Assert.Equal(TRESULT.TR_OK, renderer.SetPlayPosition(0.5f));
            Assert.Equal(TRESULT.TR_OK, renderer.SetSpeed(4));
            Assert.Equal(TRESULT.TR_OK, renderer.Play());
            RenderingEventMsg ended;
            Assert.True(events.TryTake(out ended, 10000), "no clip-ended event");
            int position;
            renderer.GetCurrentPosition(out position);

            Assert.Equal(RenderingEventID.EVENTID_CLIP_PLAYBACK_ENDED, ended.eventId);
            // eventParam2 echoes the window handle 7 given to Initialize, and after the end the
            // position reads 100.
            Assert.Equal("7", ended.eventParam2);
            Assert.Equal(100, position);
            Assert.Equal(TRESULT.TR_OK, clipManager.ReleaseClipRenderer(ref renderer));
            Assert.Equal(TRESULT.TRESULT_OK, m_Manager.ReleaseClipManager(ref clipManager));
            File.Delete(clip);
        }

        [Fact]
        public void ReleasingAClipManagerCleansUpItsCustomClipRenderer()
        {
            string clip = TempFile();
            File.WriteAllBytes(clip, new byte[FrameBytes]);
            IRMClipManager clipManager = null;
            m_Manager.GetClipManager(ref clipManager);
            // The renderer returned here is neither kept nor released. ReleaseClipManager must
            // still return TRESULT_OK with it open.
            GetClipRenderer(clipManager, true, clip);

            Assert.Equal(TRESULT.TRESULT_OK, m_Manager.ReleaseClipManager(ref clipManager));
            File.Delete(clip);
        }
    }
}
