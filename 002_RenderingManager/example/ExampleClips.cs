// The library's example, clips: exports five seconds of camera 1 of the device into a clip file through
// the device's clip writer, printing the progress up to 100 % and the writer's events, then plays the
// clip back through a clip manager's default clip renderer until its clip-ended event, printing what
// each call returned.
using System;
using System.IO;
using System.Threading;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Services.RenderingManager;
using Trinity.Utilities;

namespace RenderingManagerExample
{
    internal static class ExampleClips
    {
        /// <summary>
        /// Nothing runs when GetStreamDevice gives no device; otherwise the clip is exported,
        /// played back, the device released and the manager cleaned up, in that order.
        /// </summary>
        public static void Run(string adapterPath)
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = null;
            Program.Print("GetStreamDevice", manager.GetStreamDevice(false, "NVR", "<streamDeviceConnectionParameters><address>127.0.0.1</address></streamDeviceConnectionParameters>",
                adapterPath, "DeviceStandIn", "DeviceStandIn.VideoDevice", ref device), null);
            if (device == null)
                return;
            // The same temporary file is used on every run; Play deletes it when playback is done.
            string clip = Path.Combine(Path.GetTempPath(), "RenderingManagerExample.avi");
            Export(device, clip);
            Play(manager, clip);
            Program.Print("ReleaseStreamDevice", manager.ReleaseStreamDevice(ref device), null);
            Console.WriteLine("Cleanup -> " + manager.Cleanup());
        }

        private static void Export(IRMStreamDevice device, string clip)
        {
            // A fixed start time; the export window runs from it to five seconds later, both
            // formatted by Program.Time.
            DateTime start = new DateTime(2024, 5, 1, 10, 0, 0);
            IRMClipWriter writer = null;
            // Arguments are evaluated left to right, so the last one sees the writer that
            // GetClipWriter has just returned.
            Program.Print("GetClipWriter", device.GetClipWriter("<clipExportInitParams><videoSource>1</videoSource><clipFileFullPath>" + clip
                + "</clipFileFullPath><clipFormat>avi</clipFormat><startTime>" + Program.Time(start) + "</startTime><endTime>" + Program.Time(start.AddSeconds(5))
                + "</endTime></clipExportInitParams>", ref writer), writer == null ? "no writer" : "custom: " + writer.IsCustomClipWriter());
            if (writer == null)
                return;
            ManualResetEvent ended = new ManualResetEvent(false);
            writer.OnRMClipWriterEvent += message =>
            {
                RenderingEventMsg msg = Event("OnRMClipWriterEvent", message);
                // Every event other than writing-start and frame-dropped, including error events,
                // ends the wait below.
                if (msg.eventId != RenderingEventID.RenderingEventID_RENDERING_WRITING_START && msg.eventId != RenderingEventID.RenderingEventID_FRAME_DROPPED)
                    ended.Set();
            };
            Program.Print("StartClipGeneration", writer.StartClipGeneration(), null);
            int shown = -1;
            // Polls the progress every 50 ms until that event arrives; there is no overall time
            // limit.
            while (!ended.WaitOne(50))
            {
                DateTime position;
                int percent;
                TRESULT result = writer.GetProgress(out position, out percent);
                // A line is printed only when the call succeeds and the percentage has changed;
                // (shown = percent) stores and yields the new value, so each percentage prints
                // once.
                if (result == TRESULT.TRESULT_OK && percent != shown)
                    Program.Print("GetProgress", result, (shown = percent) + " % at " + Program.Time(position));
            }
            // The file size is read after the writer is released.
            Program.Print("ReleaseClipWriter", device.ReleaseClipWriter(ref writer), clip + (File.Exists(clip) ? ", " + new FileInfo(clip).Length + " bytes" : " missing"));
        }

        private static void Play(RenderingManager manager, string clip)
        {
            IRMClipManager clipManager = null;
            Program.Print("GetClipManager", manager.GetClipManager(ref clipManager), null);
            IRMClipRenderer renderer = null;
            Program.Print("GetClipRenderer", clipManager.GetClipRenderer(ref renderer, false, null, null, null), null);
            ManualResetEvent ended = new ManualResetEvent(false);
            // Only the playback-ended event releases the wait in this method.
            renderer.OnClipRendererEvent += message =>
            {
                if (Event("OnClipRendererEvent", message).eventId == RenderingEventID.EVENTID_CLIP_PLAYBACK_ENDED)
                    ended.Set();
            };
            Program.Print("Initialize", renderer.Initialize("<ClipRendererInitParameters><displayWindowHandle>1</displayWindowHandle><clipFileFullPath>"
                + clip + "</clipFileFullPath></ClipRendererInitParameters>"), null);
            long duration;
            Program.Print("GetClipDuration", renderer.GetClipDuration(out duration), duration + " s");
            Program.Print("MaintainAspectRatio", renderer.MaintainAspectRatio(ASPECTRATIOTYPE.ASPECTRATIO_ORIGINAL), null);
            Program.Print("PerformDigitalPTZ", renderer.PerformDigitalPTZ(new DigitalPTZConfiguration() { ptzOperation = enumPTZOperation.eZOOM }), "zoomed: " + renderer.IsZoomed());
            Program.Print("TextOverlay", renderer.TextOverlay(true), null);
            Program.Print("SetVolume", renderer.SetVolume(50), null);
            Program.Print("Loop", renderer.Loop(false), "looping: " + renderer.IsLooping());
            Program.Print("Step", renderer.Step(2), null);
            Program.Print("SetPlayPosition", renderer.SetPlayPosition(0.2f), null);
            Program.Print("SetSpeed", renderer.SetSpeed(4), null);
            Program.Print("Play", renderer.Play(), null);
            // Plays for 300 ms before pausing, so the position read next lies part way into the
            // clip.
            Thread.Sleep(300);
            Program.Print("Pause", renderer.Pause(), null);
            int position;
            Program.Print("GetCurrentPosition", renderer.GetCurrentPosition(out position), position + " %");
            Program.Print("Play", renderer.Play(), null);
            // Waits up to 10 s for playback to end; after a timeout, the method goes on to read
            // the position and stop anyway.
            ended.WaitOne(10000);
            Program.Print("GetCurrentPosition", renderer.GetCurrentPosition(out position), position + " %");
            Program.Print("Stop", renderer.Stop(), null);
            Program.Print("ReleaseClipRenderer", clipManager.ReleaseClipRenderer(ref renderer), null);
            Program.Print("ReleaseClipManager", manager.ReleaseClipManager(ref clipManager), null);
            // The clip is deleted only after the renderer and the clip manager are released.
            File.Delete(clip);
        }

        private static RenderingEventMsg Event(string name, string message)
        {
            // Both handlers parse their event XML into a RenderingEventMsg, print its id, first
            // parameter and message, and return it so the caller can test eventId.
            RenderingEventMsg msg = (RenderingEventMsg)TrinityXmlSerializeHelper.DeserializeXmlString(message, typeof(RenderingEventMsg));
            Console.WriteLine("{0}: {1} ({2}) {3}", name, msg.eventId, msg.eventParam1, msg.message);
            return msg;
        }
    }
}
