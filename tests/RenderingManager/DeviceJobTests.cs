/*
 * Tests the stream device lifecycle and rendering through RenderingManager, with
 * DeviceStandIn.VideoDevice or TrinityAdapter types loaded from AdapterPath. Open builds the
 * connection XML by string concatenation and asserts success. Range, Time and RendererXml build
 * the query and renderer XML, with times in round-trip form. The tests cover reuse in
 * single-connection mode, reference-counted release, queries, renderer control, sync playback,
 * error info and cleanup. They read device state back through the static VideoDevice.Devices
 * table, which is why each test uses its own address.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml;
using DeviceStandIn;
using Trinity.Common.Types;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using Trinity.Services.RenderingManager;
using Trinity.Utilities;
using Xunit;

namespace Tests.RenderingManagerTests
{
    // Open a device, query it and render its video through the native adapter path.
    public class DeviceJobTests
    {
        private const TRESULT OK = TRESULT.TRESULT_OK;
        /// <summary>
        /// Kind Utc makes Time write the value with a trailing Z, so the device reads the same
        /// instant on any machine time zone.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
        private static readonly string AdapterPath = typeof(VideoDevice).Assembly.Location;

        /// <summary>
        /// Defaults to an NVR VideoDevice with no features. features is raw XML placed inside the
        /// Features element, as the renderer test does with a CustomRendering KeyValue.
        /// </summary>
        private static IRMStreamDevice Open(RenderingManager manager, string address, string deviceType = "NVR", string features = "", string className = "DeviceStandIn.VideoDevice")
        {
            IRMStreamDevice device = null;
            Assert.Equal(OK, manager.GetStreamDevice(false, deviceType, "<streamDeviceConnectionParameters><address>" + address
                + "</address><Features>" + features + "</Features></streamDeviceConnectionParameters>", AdapterPath, "DeviceStandIn", className, ref device));
            return device;
        }

        private static string Time(DateTime time)
        {
            return XmlConvert.ToString(time, XmlDateTimeSerializationMode.RoundtripKind);
        }

        /// <summary>
        /// Query criteria for video source 1. Nothing here checks that start comes before end,
        /// which lets the query test send a reversed range.
        /// </summary>
        private static string Range(DateTime start, DateTime end)
        {
            return "<criteria><videoSource>1</videoSource><startTime>" + Time(start) + "</startTime><endTime>" + Time(end) + "</endTime></criteria>";
        }

        /// <summary>
        /// Renderer init XML for source 1 starting at Start with window handle 1, shared by the
        /// renderer and sync tests.
        /// </summary>
        private static string RendererXml()
        {
            return "<DeviceRendererInitParameters><openRetrievalStreamParameters><videoSource>1</videoSource><startTime>" + Time(Start)
                + "</startTime></openRetrievalStreamParameters><displayWindowHandle>1</displayWindowHandle></DeviceRendererInitParameters>";
        }

        /// <summary>
        /// Fails the test unless GetCurrentPosition succeeds, so callers such as SpinUntil get a
        /// plain DateTime.
        /// </summary>
        private static DateTime Position(IRMRenderer renderer)
        {
            DateTime position;
            Assert.Equal(OK, renderer.GetCurrentPosition(out position));
            return position;
        }

        [Fact]
        public void SingleConnectionReusesADeviceOnlyForTheSameAddressAndType()
        {
            // A manager built with true returns the same object for the same address and type. A
            // different type or address gives a new device, and the default manager opens a new
            // device on every call.
            RenderingManager manager = new RenderingManager(true), plain = new RenderingManager();
            IRMStreamDevice device = Open(manager, "device-reuse");

            Assert.Same(device, Open(manager, "device-reuse"));
            Assert.NotSame(device, Open(manager, "device-reuse", "DVR"));
            Assert.NotSame(device, Open(manager, "device-reuse-other"));
            Assert.NotSame(Open(plain, "device-reuse"), Open(plain, "device-reuse"));
            Assert.True(manager.Cleanup());
            Assert.True(plain.Cleanup());
        }

        [Fact]
        public void ReleaseKeepsTheDeviceWhileReferencesRemain()
        {
            RenderingManager manager = new RenderingManager(true);
            // Both opens return one device that holds two references.
            IRMStreamDevice device = Open(manager, "device-release"), reference = Open(manager, "device-release");
            string timeline = null;

            // Releasing one reference leaves the device usable; the following GetTimelineData
            // still returns OK.
            Assert.Equal(OK, manager.ReleaseStreamDevice(ref reference));
            Assert.Equal(OK, device.GetTimelineData(Range(Start, Start.AddHours(1)), ref timeline));
            // reference is pointed at the device again so that its second reference is released
            // through the same ref parameter. After that, calls fail with TRINITY_RESULT_FAILED
            // and Open builds a new device.
            reference = device;
            Assert.Equal(OK, manager.ReleaseStreamDevice(ref reference));
            Assert.Equal(TRESULT.TRINITY_RESULT_FAILED, device.GetTimelineData(Range(Start, Start.AddHours(1)), ref timeline));
            Assert.NotSame(device, Open(manager, "device-release"));
            Assert.True(manager.Cleanup());
        }

        [Fact]
        public void QueriesAnswerForTheAskedRangeAndReportTheDevicesFailure()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = Open(manager, "device-query");
            string timeline = null;
            ITrinityImage[] images = null;
            string capabilities = null;

            Assert.Equal(OK, device.GetCapabilities(ref capabilities));
            Assert.Contains("<string>asf</string>", capabilities);
            // A range of 2 h 30 min is expected to give 3 timeline segments. A range whose end is
            // before its start gives INVALID_ARGS and a null timeline.
            Assert.Equal(OK, device.GetTimelineData(Range(Start, Start.AddHours(2).AddMinutes(30)), ref timeline));
            Assert.Equal(3, XmlDocumentOf(timeline).GetElementsByTagName("segment").Count);
            Assert.Equal(TRESULT.TRINITY_RESULT_INVALID_ARGS, device.GetTimelineData(Range(Start, Start.AddHours(-1)), ref timeline));
            Assert.Null(timeline);
            // Splices an interval element in by replacing the closing criteria tag. A 30-second
            // range at interval 10 is expected to give 4 images.
            Assert.Equal(OK, device.GetPeriodicSnapshots(Range(Start, Start.AddSeconds(30)).Replace("</criteria>", "<interval>10</interval></criteria>"), ref images));
            Assert.Equal(4, images.Length);
            Assert.Equal(OK, device.SetDSTPlaybackMode(true, "<DST />"));
            // DSTPlaybackMode is read from the VideoDevice registered for this address, which
            // shows that the call reached that device.
            Assert.True(VideoDevice.Devices.Single(d => d.Connection.address == "device-query").DSTPlaybackMode);
            Assert.True(manager.Cleanup());
        }

        private static XmlDocument XmlDocumentOf(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// Runs once with CustomRendering false and once with true, and checks the concrete type
        /// name of the renderer returned.
        /// </summary>
        [Theory]
        [InlineData(false, "DeviceRenderer")]
        [InlineData(true, "DeviceCustomRenderer")]
        public void RendererPlaysPausesSeeksGivesTheFrameAndDrawsText(bool customRendering, string rendererKind)
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = Open(manager, "device-render-" + rendererKind, "NVR",
                "<KeyValue><Key>CustomRendering</Key><Value>" + customRendering.ToString().ToLower() + "</Value></KeyValue>");
            IRMRenderer renderer = null;
            Assert.Equal(OK, device.GetRenderer(RendererXml(), ref renderer));
            Assert.Equal(rendererKind, renderer.GetType().Name);

            Assert.Equal(OK, renderer.StartRendering());
            // Waits up to 5000 ms for playback to move the position past Start before pausing.
            Assert.True(SpinWait.SpinUntil(() => Position(renderer) > Start, 5000));
            Assert.Equal(OK, renderer.Pause(true));
            Assert.True(renderer.IsPaused());
            DateTime seek = Start.AddHours(1);
            // The seek time is passed as round-trip XML text. The position must then equal it
            // exactly, and Step(1) must move it forward.
            Assert.Equal(OK, renderer.SetPlayPostion(Time(seek)));
            Assert.Equal(seek, Position(renderer));
            Assert.Equal(OK, renderer.Step(1));
            DateTime stepped = Position(renderer);
            Assert.True(stepped > seek);

            ITrinityImage image;
            Assert.Equal(OK, renderer.GetCurrentFrame(out image));
            // The expected bits are built from the default size and the ticks of the stepped
            // position, so the frame content must match the position the renderer reports.
            Assert.Equal(Frame.Make(Frame.DefaultWidth, Frame.DefaultHeight, stepped.Ticks), ((TrinityImage)image).Bits);
            Assert.Equal(Frame.DefaultWidth, ((TrinityImage)image).Header.biWidth);

            uint textID;
            TextProperty text = new TextProperty() { Text = "Camera 1", bShow = true };
            Assert.Equal(OK, renderer.DrawText(text, out textID));
            // Text IDs are non-zero, and removing the same ID a second time must not return OK.
            Assert.NotEqual(0u, textID);
            Assert.Equal(OK, renderer.ModifyText(textID, text));
            Assert.Equal(OK, renderer.TextOverlay(true));
            Assert.Equal(OK, renderer.RemoveText(textID));
            Assert.NotEqual(OK, renderer.RemoveText(textID));
            Assert.Equal(OK, renderer.MuteAudio(true));
            Assert.Equal(OK, renderer.SetVolume(40));

            Assert.Equal(OK, device.ReleaseRenderer(ref renderer));
            Assert.True(manager.Cleanup());
        }

        [Fact]
        public void SyncPlaybackAddsCamerasOnlyToAnInitializedPlayback()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = Open(manager, "device-sync");
            int syncID;
            IRMRenderer renderer = null, other = null;

            // InitializeSyncPlayback hands back the syncID. After StartRendering, the device's
            // SyncGroup for that ID holds exactly one camera.
            Assert.Equal(OK, device.InitializeSyncPlayback(new SyncPlaybackInitParams(), out syncID));
            Assert.Equal(OK, device.SetSyncPlaybackParameter(new SyncPlaybackInitParams()));
            Assert.Equal(OK, device.AddCameraToSyncplayback(syncID, RendererXml(), ref renderer));
            Assert.Equal(OK, renderer.StartRendering());
            Assert.Single(VideoDevice.Devices.Single(d => d.Connection.address == "device-sync").SyncGroup(syncID));
            // syncID + 1 was never initialized, so adding to it gives NOT_LOADED and leaves the
            // out renderer null.
            Assert.Equal(TRESULT.TRINITY_RESULT_NOT_LOADED, device.AddCameraToSyncplayback(syncID + 1, RendererXml(), ref other));
            Assert.Null(other);
            Assert.Equal(OK, device.DisableSyncPlayback(syncID));
            Assert.True(manager.Cleanup());
        }

        [Fact]
        public void LastErrorInfoDescribesTheFailedCall()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = Open(manager, "device-error");
            IRMRenderer renderer = null;
            string errorXml = null;

            // Empty init parameters make GetRenderer fail. GetLastErrorInfo then returns
            // TrinityErrorInfo XML naming GetRenderer, with the same code as an int.
            Assert.Equal(TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR, device.GetRenderer("<DeviceRendererInitParameters />", ref renderer));
            Assert.True(device.GetLastErrorInfo(ref errorXml));
            TrinityErrorInfo error = (TrinityErrorInfo)TrinityXmlSerializeHelper.DeserializeXmlString(errorXml, typeof(TrinityErrorInfo));
            Assert.Equal("GetRenderer", error.Function);
            Assert.Equal((int)TRESULT.TRINITY_RESULT_UNEXPECTED_ERROR, error.Code);
            Assert.True(manager.Cleanup());
        }

        [Fact]
        public void CleanupAndFinalReleaseCloseTrinityDevicesToo()
        {
            RenderingManager manager = new RenderingManager();
            // Two TrinityAdapter devices of type VMS and one native NVR device.
            // ReleaseStreamDeviceFinal must remove the first adapter at once, and Cleanup must
            // remove the rest.
            IRMStreamDevice trinity = Open(manager, "device-trinity-1", "VMS", "", "DeviceStandIn.TrinityAdapter");
            Open(manager, "device-trinity-2", "VMS", "", "DeviceStandIn.TrinityAdapter");
            Open(manager, "device-native", "NVR");

            Assert.Equal(OK, manager.ReleaseStreamDeviceFinal(ref trinity));
            Assert.DoesNotContain(VideoDevice.Devices, d => d.Connection.address == "device-trinity-1");
            Assert.True(manager.Cleanup());
            Assert.DoesNotContain(VideoDevice.Devices, d => d.Connection.address.StartsWith("device-trinity") || d.Connection.address == "device-native");
        }

        // The graph manager singleton (reached by reflection, it is internal) releases renderers after its Cleanup.
        [Fact]
        public void GraphManagerReleasesRenderersAfterItsCleanup()
        {
            Type type = typeof(RenderingManager).Assembly.GetType("Trinity.Services.RenderingManager.GraphManager");
            object graph = type.GetProperty("Instance").GetValue(null);
            // Each array is the argument list for a getter. Reflection writes the out or ref
            // renderer back into element 0, and the second element is passed as 1u.
            object[] device = { null, 1u }, clip = { null, 1u };
            Assert.Equal(TRESULT.TR_OK, type.GetMethod("GetDeviceRenderer").Invoke(graph, device));
            Assert.Equal(TRESULT.TR_OK, type.GetMethod("GetClipRenderer").Invoke(graph, clip));
            type.GetMethod("Cleanup").Invoke(graph, null);

            // The renderers written into element 0 above are released after Cleanup has run.
            Assert.Equal(TRESULT.TR_OK, type.GetMethod("ReleaseDeviceRenderer").Invoke(graph, new object[] { device[0] }));
            Assert.Equal(TRESULT.TR_OK, type.GetMethod("ReleaseClipRenderer").Invoke(graph, new object[] { clip[0] }));
        }
    }
}
