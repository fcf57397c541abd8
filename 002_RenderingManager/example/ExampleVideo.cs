/*
 * Opens a stream device through the adapter at adapterPath and shows two uses of its renderers. A
 * camera renderer sends raw frames for one second to PrintingSink, which counts them and prints
 * the first five. A second renderer has fps control enabled, and then the rendering manager's
 * auto-throttling runs until FramesPerMinute moves away from 1800 or 10 s pass. The finally block
 * calls Cleanup on every path, including the early returns when no device or renderer is obtained.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Types;
using Trinity.Services.RenderingManager;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;

namespace RenderingManagerExample
{
    // Raw video of a camera renderer to a subscribed sink; CPU-load throttling of a renderer.
    public static class ExampleVideo
    {
        private class PrintingSink : ITrinityVideoSink
        {
            public int Packets;

            public void OnVideoPacketReceivedHandler(long imageDataPtr, long timeStamp, int imageHeight, int imageWidth)
            {
                // Counted atomically, so the five-packet limit and the count read after release
                // stay exact even if callbacks overlap.
                int packet = Interlocked.Increment(ref Packets);
                if (packet <= 5)
                    Console.WriteLine("  packet {0}: {1}x{2}, time stamp {3:HH:mm:ss.fff}, first byte {4}",
                        packet, imageWidth, imageHeight, new DateTime(timeStamp), Marshal.ReadByte(new IntPtr(imageDataPtr)));
            }
        }

        public static void Run(string adapterPath)
        {
            RenderingManager manager = new RenderingManager();
            try
            {
                IRMStreamDevice device = null;
                Console.WriteLine("GetStreamDevice: " + manager.GetStreamDevice(false, "Camera",
                    "<streamDeviceConnectionParameters><address>example-camera</address></streamDeviceConnectionParameters>",
                    adapterPath, "DeviceStandIn", "DeviceStandIn.VideoDevice", ref device));
                if (device == null)
                    return;
                string rendererParams = "<DeviceRendererInitParameters><openRetrievalStreamParameters><videoSource>1</videoSource></openRetrievalStreamParameters></DeviceRendererInitParameters>";

                IRMRenderer camera = null;
                Console.WriteLine("GetCameraRenderer: " + device.GetCameraRenderer(rendererParams, ref camera));
                if (camera != null)
                {
                    PrintingSink sink = new PrintingSink();
                    // SubscribeForVideo is on IRMRenderer4; the cast throws InvalidCastException
                    // if the renderer does not implement it.
                    Console.WriteLine("SubscribeForVideo: " + ((IRMRenderer4)camera).SubscribeForVideo(sink));
                    Console.WriteLine("StartRendering: " + camera.StartRendering());
                    Thread.Sleep(1000);
                    Console.WriteLine("ReleaseCameraRenderer: " + device.ReleaseCameraRenderer(ref camera));
                    // Read after the release, so it counts what arrived during the one-second
                    // sleep and before the release returned.
                    Console.WriteLine("packets received in 1 s: " + sink.Packets);
                }

                IRMRenderer renderer = null;
                Console.WriteLine("GetRenderer: " + device.GetRenderer(rendererParams, ref renderer));
                if (renderer == null)
                    return;
                Console.WriteLine("StartRendering: " + renderer.StartRendering());
                Console.WriteLine("EnableFpsControl: " + renderer.EnableFpsControl(true) + ", frames a minute " + FramesPerMinute(renderer));
                RenderingLoadManager.PerformanceMonitoringEvent += (cpu, fps) => Console.WriteLine("  CPU load {0:0.0} %, suggested fps {1}", cpu, fps);
                Console.WriteLine("EnableAutoThrottling: " + manager.EnableAutoThrottling());
                // Any load above 0 % is high, to show the throttling on an idle machine; a sample each 500 ms.
                Console.WriteLine("SetAutoThrottlingParams: " + manager.SetAutoThrottlingParams(0, 5, 500));
                Stopwatch watch = Stopwatch.StartNew();
                // Waits until the frames-a-minute value moves away from 1800 or 10 s pass,
                // checking every 100 ms.
                while (FramesPerMinute(renderer) == 1800 && watch.ElapsedMilliseconds < 10000)
                    Thread.Sleep(100);
                Console.WriteLine("frames a minute after throttling: " + FramesPerMinute(renderer));
                Console.WriteLine("DisableAutoThrottling: " + manager.DisableAutoThrottling());
                Console.WriteLine("ReleaseRenderer: " + device.ReleaseRenderer(ref renderer));
            }
            finally
            {
                // Also ends the load manager's monitoring thread, which would keep the process alive.
                manager.Cleanup();
            }
        }

        private static uint FramesPerMinute(IRMRenderer renderer)
        {
            // Parses the renderer's bit-rate XML into a BitRate and returns its frameRate.
            return ((BitRate)TrinityXmlSerializeHelper.DeserializeXmlString(renderer.GetCurrentBitRate(), typeof(BitRate))).frameRate;
        }
    }
}
