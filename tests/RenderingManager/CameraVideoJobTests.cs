/*
 * xUnit tests of RenderingManager, driving it through devices loaded from the DeviceStandIn
 * assembly by address and checking what reaches a sink, the analytics adapter and the rendering
 * adapter those devices hold. Each test makes its own manager and calls Cleanup in finally.
 * OpenDevice and RendererParams build the device and the XML renderer parameters, and Encrypt
 * gives the password in the form the library decrypts. WaitFor polls with a timeout, because
 * frames, annotations and frame-rate changes arrive on other threads.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ActivEyeAnalyticAdapter;
using DeviceStandIn;
using Trinity.Common.Types;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Types;
using Trinity.Services.RenderingManager;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;
using TrinityRenderingAdapterLib;
using Xunit;

namespace Tests.RenderingManagerTests
{
    public class CameraVideoJobTests
    {
        /// <summary>
        /// Counts packets that have a non-zero image pointer and keeps the last size. Count is
        /// incremented atomically because packets arrive on another thread while WaitFor reads it.
        /// </summary>
        private class PacketSink : ITrinityVideoSink
        {
            public int Count, Height, Width;

            public void OnVideoPacketReceivedHandler(long imageDataPtr, long timeStamp, int imageHeight, int imageWidth)
            {
                // A zero pointer carries no image, so it is not counted.
                if (imageDataPtr == 0)
                    return;
                Height = imageHeight;
                Width = imageWidth;
                Interlocked.Increment(ref Count);
            }
        }

        [Fact]
        public void SubscribedSinkGetsTheStreamsPacketsUntilTheCameraRendererIsReleased()
        {
            RenderingManager manager = new RenderingManager();
            try
            {
                IRMStreamDevice device = OpenDevice(manager, "camera-video");
                IRMRenderer renderer = null;
                Assert.Equal(TRESULT.TRINITY_RESULT_SUCCESS, device.GetCameraRenderer(RendererParams(null, 0), ref renderer));
                PacketSink sink = new PacketSink();
                // SubscribeForVideo is only on IRMRenderer4, so the renderer is cast.
                Assert.Equal(TRESULT.S_OK, ((IRMRenderer4)renderer).SubscribeForVideo(sink));
                Assert.Equal(TRESULT.S_OK, renderer.StartRendering());

                // Three packets show a running stream, not a single stray frame, and their size is
                // expected to be the Frame defaults.
                Assert.True(WaitFor(() => sink.Count >= 3));
                Assert.Equal(Frame.DefaultHeight, sink.Height);
                Assert.Equal(Frame.DefaultWidth, sink.Width);

                Assert.Equal(TRESULT.TRINITY_RESULT_SUCCESS, device.ReleaseCameraRenderer(ref renderer));
                // If no packet arrives in the 300 ms after release, the sink is no longer fed.
                int released = sink.Count;
                Thread.Sleep(300);
                Assert.Equal(released, sink.Count);
            }
            finally
            {
                manager.Cleanup();
            }
        }

        [Fact]
        public void AnnotationOptionStartsAnalyticsWithTheRendererCredentialsAndPauseStopsItsAnnotations()
        {
            RenderingManager manager = new RenderingManager();
            try
            {
                IRMStreamDevice device = OpenDevice(manager, "camera-analytics");
                AnnotationInitParams analytics = new AnnotationInitParams()
                {
                    IsAnalyticsEnabled = true,
                    ServerIpAddress = "localhost",
                    Username = "operator",
                    Password = Encrypt("analytics-secret")
                };
                IRMRenderer renderer = null;
                // Camera key 907 lets the test find this renderer's analytics adapter among all
                // instances, and its annotations by CameraNumber.
                Assert.Equal(TRESULT.TRINITY_RESULT_SUCCESS, device.GetRenderer(RendererParams(analytics, 907), ref renderer));
                Assert.Equal(TRESULT.TR_OK, renderer.StartRendering());

                renderer.ChangeAnnotationOption(new AnnotationOSDOption() { EnableAnnotation = true });

                ActivEyeImplementation analyticsAdapter = Array.Find(ActivEyeImplementation.Instances, a => a.InitData.CameraNumber == 907);
                Assert.NotNull(analyticsAdapter);
                Assert.Equal("localhost", analyticsAdapter.InitData.ServerHostName);
                Assert.Equal("operator", analyticsAdapter.InitData.UserID);
                // The adapter is expected to get the decrypted password back, so Encrypt must
                // match the library's decryption.
                Assert.Equal("analytics-secret", analyticsAdapter.InitData.Password);
                VideoDevice standIn = Array.Find(VideoDevice.Devices, d => d.Connection.address == "camera-analytics");
                // The first stream of the device with this address holds the rendering adapter
                // that the annotations are sent to.
                TrinityRenderingAdapterClass renderingAdapter = (TrinityRenderingAdapterClass)standIn.Streams[0].RendererInitializer;
                Assert.True(WaitFor(() => renderingAdapter.AnnotationSample != null));
                Assert.Contains("CameraNumber=\"907\"", renderingAdapter.AnnotationSample);

                // After Pause(true), the last annotation is expected to stay unchanged for 300 ms.
                Assert.Equal(TRESULT.TR_OK, renderer.Pause(true));
                string lastAnnotation = renderingAdapter.AnnotationSample;
                Thread.Sleep(300);
                Assert.Equal(lastAnnotation, renderingAdapter.AnnotationSample);
            }
            finally
            {
                manager.Cleanup();
            }
        }

        [Fact]
        public void AnnotationStreamingRetriesAnalyticsWhoseInitializationFailed()
        {
            // AnnotationRenderer is used directly here, without a manager or a device.
            TrinityRenderingAdapterClass renderingAdapter = new TrinityRenderingAdapterClass();
            AnnotationInitParams analytics = new AnnotationInitParams()
            {
                IsAnalyticsEnabled = true,
                ServerIpAddress = "",
                Username = "operator",
                Password = Encrypt("analytics-secret")
            };
            DeviceRendererInitParameters initParams = new DeviceRendererInitParameters() { AnnotationInitParams = analytics, CameraUniqueKey = 908 };
            AnnotationRenderer annotations = new AnnotationRenderer();
            try
            {
                // No analytics server given: its initialization fails.
                Assert.True(annotations.Initialize(renderingAdapter, initParams));
                // Initialize still returns true, and streaming after a failed analytics start is
                // expected to allow a later retry.
                annotations.StartAnnotationStreaming();

                // The same params object is changed and passed again, so the second Initialize
                // sees a server and annotations are expected to flow.
                analytics.ServerIpAddress = "localhost";
                Assert.True(annotations.Initialize(renderingAdapter, initParams));
                annotations.StartAnnotationStreaming();
                Assert.True(WaitFor(() => renderingAdapter.AnnotationSample != null));
                Assert.Contains("CameraNumber=\"908\"", renderingAdapter.AnnotationSample);
            }
            finally
            {
                annotations.Cleanup();
            }
        }

        [Fact]
        public void HighCpuLoadLowersAThrottledRenderersFrameRateOnceThrottlingIsEnabled()
        {
            RenderingManager manager = new RenderingManager();
            try
            {
                // Before throttling is enabled, setting its parameters is expected to give
                // TRESULT_ENGINE_IS_NOT_AVAILBLE.
                Assert.Equal(TRESULT.TRESULT_ENGINE_IS_NOT_AVAILBLE, manager.SetAutoThrottlingParams(-1, 5, 50));
                IRMStreamDevice device = OpenDevice(manager, "camera-throttled");
                IRMRenderer renderer = null;
                Assert.Equal(TRESULT.TRINITY_RESULT_SUCCESS, device.GetRenderer(RendererParams(null, 0), ref renderer));
                Assert.Equal(TRESULT.TR_OK, renderer.StartRendering());
                Assert.Equal(TRESULT.TR_OK, renderer.EnableFpsControl(true));
                // With FPS control on, the starting rate is 1800 frames a minute, that is, 30 a
                // second; the throttled rate must fall below this.
                Assert.Equal(1800u, FramesPerMinute(renderer));

                // Below any load a sample can read: every sample is a high load.
                Assert.Equal(TRESULT.TRESULT_OK, manager.EnableAutoThrottling());
                Assert.Equal(TRESULT.TRESULT_OK, manager.SetAutoThrottlingParams(-1, 5, 50));

                // Up to 10000 ms is allowed for the manager's load samples to lower the rate.
                Assert.True(WaitFor(() => FramesPerMinute(renderer) < 1800, 10000));
            }
            finally
            {
                manager.Cleanup();
            }
        }

        /// <summary>
        /// The device type is loaded by assembly path, assembly name and full type name, with the
        /// address inside the connection XML. That address also lets the tests find the device in
        /// VideoDevice.Devices.
        /// </summary>
        private static IRMStreamDevice OpenDevice(RenderingManager manager, string address)
        {
            IRMStreamDevice device = null;
            Assert.Equal(TRESULT.TRESULT_OK, manager.GetStreamDevice(false, "Camera",
                "<streamDeviceConnectionParameters><address>" + address + "</address></streamDeviceConnectionParameters>",
                typeof(VideoDevice).Assembly.Location, "DeviceStandIn", typeof(VideoDevice).FullName, ref device));
            return device;
        }

        /// <summary>
        /// Returns the parameters as the XML string that GetRenderer takes; xml stays null if
        /// serialization fails.
        /// </summary>
        private static string RendererParams(AnnotationInitParams analytics, int cameraUniqueKey)
        {
            DeviceRendererInitParameters initParams = new DeviceRendererInitParameters()
            {
                openRetrievalStreamParameters = new openRetrievalStreamParameters() { videoSource = "1" },
                AnnotationInitParams = analytics,
                CameraUniqueKey = cameraUniqueKey
            };
            string xml = null;
            TrinityXmlSerializeHelper.SerializeToXmlString(initParams, ref xml);
            return xml;
        }

        // The library's own encryption, counterpart of the Decrypt the analytics password goes through.
        private static string Encrypt(string password)
        {
            // The type is reached by reflection, and CreateInstance with true also accepts a
            // non-public constructor.
            Type cameo = typeof(RenderingManager).Assembly.GetType("Trinity.Cameo.CameoProvider");
            return (string)cameo.GetMethod("Encrypt").Invoke(Activator.CreateInstance(cameo, true), new object[] { password });
        }

        private static uint FramesPerMinute(IRMRenderer renderer)
        {
            // GetCurrentBitRate returns XML, and its frameRate is read as frames per minute.
            return ((BitRate)TrinityXmlSerializeHelper.DeserializeXmlString(renderer.GetCurrentBitRate(), typeof(BitRate))).frameRate;
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or timeoutMs passes, then checks once more,
        /// so a condition met at the deadline still counts.
        /// </summary>
        private static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < timeoutMs)
                Thread.Sleep(20);
            return condition();
        }
    }
}
