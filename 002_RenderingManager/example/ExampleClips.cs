// The library's example, clips: exports five seconds of camera 1 of the device into a clip file through
// the device's clip writer, printing the progress up to 100 % and the writer's events, then plays the
// clip back through a clip manager's default clip renderer until its clip-ended event, printing what
// each call returned.
using System;
using System.IO;
using System.Threading;
using System.Xml;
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
        public static void Run(string adapterPath)
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = null;
            Print("GetStreamDevice", manager.GetStreamDevice(false, "NVR", "<streamDeviceConnectionParameters><address>127.0.0.1</address></streamDeviceConnectionParameters>",
                adapterPath, "DeviceStandIn", "DeviceStandIn.VideoDevice", ref device), null);
            if (device == null)
                return;
            string clip = Path.Combine(Path.GetTempPath(), "RenderingManagerExample.avi");
            Export(device, clip);
            Play(manager, clip);
            Print("ReleaseStreamDevice", manager.ReleaseStreamDevice(ref device), null);
            Console.WriteLine("Cleanup -> " + manager.Cleanup());
        }

        private static void Export(IRMStreamDevice device, string clip)
        {
            DateTime start = new DateTime(2024, 5, 1, 10, 0, 0);
            IRMClipWriter writer = null;
            Print("GetClipWriter", device.GetClipWriter("<clipExportInitParams><videoSource>1</videoSource><clipFileFullPath>" + clip
                + "</clipFileFullPath><clipFormat>avi</clipFormat><startTime>" + Time(start) + "</startTime><endTime>" + Time(start.AddSeconds(5))
                + "</endTime></clipExportInitParams>", ref writer), writer == null ? "no writer" : "custom: " + writer.IsCustomClipWriter());
            if (writer == null)
                return;
            ManualResetEvent ended = new ManualResetEvent(false);
            writer.OnRMClipWriterEvent += message =>
            {
                RenderingEventMsg msg = Event("OnRMClipWriterEvent", message);
                if (msg.eventId != RenderingEventID.RenderingEventID_RENDERING_WRITING_START)
                    ended.Set();
            };
            Print("StartClipGeneration", writer.StartClipGeneration(), null);
            int shown = -1;
            while (!ended.WaitOne(50))
            {
                DateTime position;
                int percent;
                TRESULT result = writer.GetProgress(out position, out percent);
                if (result == TRESULT.TRESULT_OK && percent != shown)
                    Print("GetProgress", result, (shown = percent) + " % at " + Time(position));
            }
            Print("ReleaseClipWriter", device.ReleaseClipWriter(ref writer), clip + (File.Exists(clip) ? ", " + new FileInfo(clip).Length + " bytes" : " missing"));
        }

        private static void Play(RenderingManager manager, string clip)
        {
            IRMClipManager clipManager = null;
            Print("GetClipManager", manager.GetClipManager(ref clipManager), null);
            IRMClipRenderer renderer = null;
            Print("GetClipRenderer", clipManager.GetClipRenderer(ref renderer, false, null, null, null), null);
            ManualResetEvent ended = new ManualResetEvent(false);
            renderer.OnClipRendererEvent += message => { Event("OnClipRendererEvent", message); ended.Set(); };
            Print("Initialize", renderer.Initialize("<ClipRendererInitParameters><displayWindowHandle>1</displayWindowHandle><clipFileFullPath>"
                + clip + "</clipFileFullPath></ClipRendererInitParameters>"), null);
            long duration;
            Print("GetClipDuration", renderer.GetClipDuration(out duration), duration + " s");
            Print("MaintainAspectRatio", renderer.MaintainAspectRatio(ASPECTRATIOTYPE.ASPECTRATIO_ORIGINAL), null);
            Print("PerformDigitalPTZ", renderer.PerformDigitalPTZ(new DigitalPTZConfiguration() { ptzOperation = enumPTZOperation.eZOOM }), "zoomed: " + renderer.IsZoomed());
            Print("TextOverlay", renderer.TextOverlay(true), null);
            Print("SetVolume", renderer.SetVolume(50), null);
            Print("Loop", renderer.Loop(false), "looping: " + renderer.IsLooping());
            Print("Step", renderer.Step(2), null);
            Print("SetPlayPosition", renderer.SetPlayPosition(0.2f), null);
            Print("SetSpeed", renderer.SetSpeed(4), null);
            Print("Play", renderer.Play(), null);
            Thread.Sleep(300);
            Print("Pause", renderer.Pause(), null);
            int position;
            Print("GetCurrentPosition", renderer.GetCurrentPosition(out position), position + " %");
            Print("Play", renderer.Play(), null);
            ended.WaitOne(10000);
            Print("GetCurrentPosition", renderer.GetCurrentPosition(out position), position + " %");
            Print("Stop", renderer.Stop(), null);
            Print("ReleaseClipRenderer", clipManager.ReleaseClipRenderer(ref renderer), null);
            Print("ReleaseClipManager", manager.ReleaseClipManager(ref clipManager), null);
            File.Delete(clip);
        }

        private static RenderingEventMsg Event(string name, string message)
        {
            RenderingEventMsg msg = (RenderingEventMsg)TrinityXmlSerializeHelper.DeserializeXmlString(message, typeof(RenderingEventMsg));
            Console.WriteLine("{0}: {1} ({2}) {3}", name, msg.eventId, msg.eventParam1, msg.message);
            return msg;
        }

        private static string Time(DateTime time)
        {
            return XmlConvert.ToString(time, XmlDateTimeSerializationMode.RoundtripKind);
        }

        private static void Print(string call, TRESULT result, string detail)
        {
            Console.WriteLine("{0} -> {1} ({2}){3}", call, result, (int)result, detail == null ? "" : ": " + detail);
        }
    }
}
