// The library's example: a caller of Trinity.Services.RenderingManager. It opens a device through
// its adapter (by default the stand-in device of stubs/DeviceStandIn, loaded by path and class name
// as a real adapter is), renders a camera of it and prints what each call returned.
// Usage: RenderingManagerExample.exe [adapterAssemblyPath [adapterClassName]]
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using Trinity.Services.RenderingManager;

namespace RenderingManagerExample
{
    /// <summary>
    /// Runs a fixed sequence of calls against one device, printing every result, then hands the
    /// same adapter path to the three other examples.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Returns 1 only when no device could be opened, after printing the manager's last error;
        /// otherwise 0, whatever the other calls returned.
        /// </summary>
        private static int Main(string[] args)
        {
            // Without arguments the adapter DLL is looked for next to the executable, with the
            // default class name; the assembly name passed below stays fixed either way.
            string adapterPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStandIn.dll");
            string adapterClass = args.Length > 1 ? args[1] : "DeviceStandIn.VideoDevice";
            // start is UTC, so Time writes it with a trailing Z; the renderer start, the seek one
            // hour later and the two and a half hour timeline window all derive from it.
            DateTime start = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);

            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = null;
            TRESULT result = manager.GetStreamDevice(false, "NVR",
                "<streamDeviceConnectionParameters><address>127.0.0.1</address><username>viewer</username></streamDeviceConnectionParameters>",
                adapterPath, "DeviceStandIn", adapterClass, ref device);
            Print("GetStreamDevice", result, device == null ? "no device" : "device " + device.GetID() + " at " + device.Address);
            if (device == null)
            {
                string error = null;
                manager.GetLastErrorInfo(ref error);
                Console.WriteLine(error);
                return 1;
            }

            string capabilities = null;
            result = device.GetCapabilities(ref capabilities);
            Print("GetCapabilities", result, capabilities);

            IRMRenderer renderer = null;
            // The init XML is built by concatenation, with only the start time formatted, through
            // Time.
            result = device.GetRenderer("<DeviceRendererInitParameters><openRetrievalStreamParameters><videoSource>1</videoSource><startTime>"
                + Time(start) + "</startTime></openRetrievalStreamParameters><displayWindowHandle>1</displayWindowHandle></DeviceRendererInitParameters>", ref renderer);
            Print("GetRenderer", result, renderer == null ? "no renderer" : renderer.GetType().Name + " " + renderer.GetID() + ", " + renderer.GetCurrentRetrievalMode());
            if (renderer != null)
                Render(renderer, start);

            string timeline = null;
            result = device.GetTimelineData("<timelineDataCriteria><videoSource>1</videoSource><startTime>" + Time(start)
                + "</startTime><endTime>" + Time(start.AddHours(2).AddMinutes(30)) + "</endTime></timelineDataCriteria>", ref timeline);
            Print("GetTimelineData", result, timeline);

            // ReleaseRenderer runs even when GetRenderer failed and renderer is still null.
            Print("ReleaseRenderer", device.ReleaseRenderer(ref renderer), null);
            Print("ReleaseStreamDevice", manager.ReleaseStreamDevice(ref device), device == null ? "released" : "kept");
            Console.WriteLine("Cleanup -> " + manager.Cleanup());

            // ExampleTrinity builds its own RenderingManager, so it does not rely on this one
            // after Cleanup.
            ExampleClips.Run(adapterPath);
            ExampleTrinity.Run(adapterPath);
            ExampleVideo.Run(adapterPath);
            return 0;
        }

        /// <summary>
        /// Takes the renderer through play, pause, seek and step, then frame capture and text
        /// overlay; no result is checked, so a failed call does not skip the rest.
        /// </summary>
        private static void Render(IRMRenderer renderer, DateTime start)
        {
            DateTime position;
            Print("StartRendering", renderer.StartRendering(), "paused: " + renderer.IsPaused());
            Thread.Sleep(500);
            Print("GetCurrentPosition", renderer.GetCurrentPosition(out position), Time(position));
            Print("Pause", renderer.Pause(true), "paused: " + renderer.IsPaused());
            // Seeks to one hour after start, passed as an XML date string; the next position read
            // shows where the seek and one step landed.
            Print("SetPlayPostion", renderer.SetPlayPostion(Time(start.AddHours(1))), null);
            Print("Step", renderer.Step(1), null);
            Print("GetCurrentPosition", renderer.GetCurrentPosition(out position), Time(position));

            ITrinityImage image;
            TRESULT result = renderer.GetCurrentFrame(out image);
            // Frame details are read only when the image is the concrete TrinityImage; any other
            // implementation prints no frame even on success.
            TrinityImage frame = image as TrinityImage;
            Print("GetCurrentFrame", result, frame == null ? "no frame" : frame.Header.biWidth + "x" + frame.Header.biHeight + ", "
                + frame.Header.biBitCount + " bits, " + frame.Bits.Length + " bytes, camera " + frame.VideoSource + " of " + frame.DeviceAddress);
            string file = Path.Combine(Path.GetTempPath(), "RenderingManagerExample.bmp");
            // The file goes to the temp folder under a fixed name, so a file left by an earlier
            // run also reads as written.
            Print("SaveCurrentFrame", renderer.SaveCurrentFrame(file, STANDARDIMAGEFORMAT.BMP), file + (File.Exists(file) ? " written" : " not written"));

            uint textID;
            TextProperty text = new TextProperty() { Text = "Camera 1", Fontname = "Arial", FontSize = 12, PosX = 10, PosY = 10, bShow = true };
            // textID holds the id that DrawText returns for this text, and TextOverlay is switched
            // on only after the text is drawn.
            Print("DrawText", renderer.DrawText(text, out textID), "text id " + textID);
            Print("TextOverlay", renderer.TextOverlay(true), null);
        }

        internal static string Time(DateTime time)
        {
            // RoundtripKind keeps the value's kind: UTC gets a trailing Z, local time an offset
            // and an unspecified kind neither.
            return XmlConvert.ToString(time, XmlDateTimeSerializationMode.RoundtripKind);
        }

        internal static void Print(string call, TRESULT result, string detail)
        {
            // Writes the call name, the result's enum name and its numeric value, then the detail
            // after a colon only when it is not null.
            Console.WriteLine("{0} -> {1} ({2}){3}", call, result, (int)result, detail == null ? "" : ": " + detail);
        }
    }
}
