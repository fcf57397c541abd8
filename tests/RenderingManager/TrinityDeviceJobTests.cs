/*
 * Tests devices opened through TrinityAdapter, whose connection features describe one remote
 * master and one camera. The adapter is expected to open an inner VideoDevice at a master's
 * address when a renderer, clip writer or sync playback needs it. RendererParams builds live
 * renderer XML that names a master ID and type, together with the assembly and class names for the
 * types to load. Master and Playing inspect the static VideoDevice.Devices table to see what the
 * adapter opened or closed. MarkDown and MarkUp switch whether an address can be opened, and most
 * tests end by releasing the outer device.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DeviceStandIn;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Services.RenderingManager;
using Trinity.Utilities;
using Xunit;

namespace Tests.RenderingManagerTests
{
    // Devices behind the stand-in Trinity adapter: remote masters are stand-in VideoDevices at 127.0.8.x.
    // Each test uses its own adapter address and master (the stand-ins' tables are shared by the process).
    // tests/App.config sets StreamDeviceCloseInterval to 1 s.
    public class TrinityDeviceJobTests
    {
        /// <summary>
        /// Master types as ints, turned into the MasterType string by RendererParams.
        /// </summary>
        const int NVR = (int)WellknownDeviceType.REMOTEMASTER_TYPE_NVR, VMS = (int)WellknownDeviceType.REMOTEMASTER_TYPE_VMS;
        static readonly string Adapter = typeof(TrinityAdapter).Assembly.Location;

        /// <summary>
        /// Feature values are semicolon-separated key=value lists: the Master entry holds address,
        /// port and credentials, and the Camera entry holds the frame rate and size. 1800 frames
        /// per minute is 30 per second, which the first test reads back as FramesPerSecond.
        /// </summary>
        internal static IRMStreamDevice OpenTrinityDevice(RenderingManager manager, string address, int masterID, string masterAddress, int callup)
        {
            streamDeviceConnectionParameters connection = new streamDeviceConnectionParameters()
            {
                address = address,
                Features = new[]
                {
                    new KeyValue() { Key = "Master." + masterID, Value = "Address=" + masterAddress + ";IOHTTPPort=80;Username=admin;Password=secret" },
                    new KeyValue() { Key = "Camera." + callup, Value = "FramesPerMinute=1800;Width=64;Height=48" }
                }
            };
            IRMStreamDevice device = null;
            Assert.Equal(TRESULT.TRESULT_OK, manager.GetStreamDevice(false, "VMS", Xml(connection), Adapter, "DeviceStandIn", typeof(TrinityAdapter).FullName, ref device));
            return device;
        }

        // A camera of a remote master; with remoteSystem, through a further Trinity adapter for that address.
        internal static string RendererParams(int masterID, int masterType, int callup, string remoteSystem = null)
        {
            // classname names VideoDevice, the type Master later finds at the master's address.
            // trinityclassname names TrinityAdapter, the type that appears at a remote system's
            // address. Both are loaded from this same assembly.
            KeyValue[] master =
            {
                new KeyValue() { Key = "assemblypath", Value = Adapter },
                new KeyValue() { Key = "assemblyname", Value = "DeviceStandIn" },
                new KeyValue() { Key = "classname", Value = typeof(VideoDevice).FullName },
                new KeyValue() { Key = "trinityassemblypath", Value = Adapter },
                new KeyValue() { Key = "trinityassemblyname", Value = "DeviceStandIn" },
                new KeyValue() { Key = "trinityclassname", Value = typeof(TrinityAdapter).FullName }
            };
            // Address "3" becomes the videoSource of the master's stream, as the first test
            // asserts, while videoSource here is the camera callup. RemoteVMSIPAddress is added
            // only when remoteSystem is given.
            return Xml(new DeviceRendererInitParameters()
            {
                displayWindowHandle = 1,
                openRetrievalStreamParameters = new openRetrievalStreamParameters()
                {
                    videoSource = callup.ToString(),
                    retrievalType = RetrievalType.LIVE,
                    Features = remoteSystem == null ? new KeyValue[0] : new[] { new KeyValue() { Key = "RemoteVMSIPAddress", Value = remoteSystem } },
                    remoteStreamInitParams = new RemoteStreamInitParams() { MasterID = masterID.ToString(), MasterType = masterType.ToString(), Address = "3", Features = master }
                }
            });
        }

        /// <summary>
        /// Fails the test if serialization reports failure, so callers never pass on null XML.
        /// </summary>
        internal static string Xml(object value)
        {
            string xml = null;
            Assert.True(TrinityXmlSerializeHelper.SerializeToXmlString(value, ref xml));
            return xml;
        }

        /// <summary>
        /// Devices also lists TrinityAdapter instances, so those are skipped to find the inner
        /// master at the address. Returns null when none is open.
        /// </summary>
        internal static VideoDevice Master(string address)
        {
            return VideoDevice.Devices.FirstOrDefault(d => !(d is TrinityAdapter) && d.Connection.address == address);
        }

        /// <summary>
        /// True once the master exists and at least one of its streams is streaming and has
        /// delivered a frame, so a stream that is only open does not count.
        /// </summary>
        static bool Playing(string masterAddress)
        {
            VideoDevice master = Master(masterAddress);
            return master != null && master.Streams.Any(s => s.Streaming && s.LastFrame != null);
        }

        /// <summary>
        /// Polls the condition for up to 10000 ms, for work that the adapter finishes on other
        /// threads.
        /// </summary>
        static bool Until(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 10000);
        }

        [Fact]
        public void RendererForACameraOfAnUpMasterPlays()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = OpenTrinityDevice(manager, "127.0.8.1", 11, "127.0.8.11", 5);
            IRMRenderer renderer = null;

            // The master is expected to open one stream for source 3 at 30 fps as the configured
            // user.
            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(11, NVR, 5), ref renderer));
            Assert.Equal(TRESULT.TRESULT_OK, renderer.StartRendering());

            Assert.True(Until(() => Playing("127.0.8.11")));
            VideoStream stream = Master("127.0.8.11").Streams.Single();
            Assert.Equal("3", stream.OpenParams.videoSource);
            Assert.Equal(30, stream.FramesPerSecond);
            Assert.Equal("admin", Master("127.0.8.11").Connection.username);
            Assert.Equal(TRESULT.TRESULT_OK, device.ReleaseRenderer(ref renderer));
            // Releasing the renderer closes the master's stream, while the master itself is still
            // listed.
            Assert.Empty(Master("127.0.8.11").Streams);
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref device));
        }

        [Fact]
        public void RendererForADownMasterIsAPlaceholderThatPlaysOnceTheReconnectRuns()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = OpenTrinityDevice(manager, "127.0.8.2", 12, "127.0.8.12", 5);
            VideoDevice.MarkDown("127.0.8.12");
            IRMRenderer renderer = null;

            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(12, VMS, 5), ref renderer));
            // With the master down, GetRenderer still succeeds, but StartRendering reports
            // NOT_INITIALIZED and no master device exists.
            Assert.Equal(TRESULT.TRESULT_NOT_INITIALIZED, renderer.StartRendering());
            Assert.Null(Master("127.0.8.12"));

            VideoDevice.MarkUp("127.0.8.12");
            // After MarkUp, the shortened timer lets the reconnect start playback with no further
            // call to the renderer.
            ShortenReconnect(device, 50);
            Assert.True(Until(() => Playing("127.0.8.12")));
            Assert.Equal(TRESULT.TRESULT_OK, renderer.StopRendering());
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref device));
        }

        // The reconnect timer's interval is fixed at 60 s; the test shortens the System.Timers.Timer it runs on.
        static void ShortenReconnect(IRMStreamDevice device, double milliseconds)
        {
            // Reaches private state by reflection: the device's m_VideoDeviceMap, each entry from
            // GetAllStreamDeviceInfo, its _ReConnectTimer and that object's ExecuteTimer. Entries
            // without a reconnect timer are skipped. Setting Interval on an enabled
            // System.Timers.Timer restarts its countdown, so the next attempt comes about 50 ms
            // later.
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
            object map = device.GetType().GetField("m_VideoDeviceMap", Private).GetValue(device);
            foreach (object info in (Array)map.GetType().GetMethod("GetAllStreamDeviceInfo").Invoke(map, null))
            {
                object timer = info.GetType().GetField("_ReConnectTimer", Private).GetValue(info);
                if (timer != null)
                    ((System.Timers.Timer)timer.GetType().GetField("ExecuteTimer", Private).GetValue(timer)).Interval = milliseconds;
            }
        }

        [Fact]
        public void MasterOpenedForAClipExportServesRenderers()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = OpenTrinityDevice(manager, "127.0.8.7", 18, "127.0.8.18", 5);
            // The renderer XML is parsed back only to reuse its remoteStreamInitParams for the
            // export request.
            DeviceRendererInitParameters camera = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(RendererParams(18, NVR, 5), typeof(DeviceRendererInitParameters));
            IRMClipWriter clipWriter = null;
            // The export names remotemasterid 18. Its result is not asserted, so the writer is
            // released only if one came back.
            device.GetClipWriter(Xml(new clipExportInitParams()
            {
                videoSource = "5",
                clipFileFullPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()),
                startTime = DateTime.UtcNow.AddMinutes(-1),
                endTime = DateTime.UtcNow,
                Features = new[] { new KeyValue() { Key = "remotemasterid", Value = "18" }, new KeyValue() { Key = "remoteAddress", Value = "3" } },
                remoteStreamInitParams = camera.openRetrievalStreamParameters.remoteStreamInitParams
            }), ref clipWriter);
            IRMRenderer renderer = null;

            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(18, NVR, 5), ref renderer));
            Assert.Equal(TRESULT.TRESULT_OK, renderer.StartRendering());
            Assert.True(Until(() => Playing("127.0.8.18")));
            if (clipWriter != null)
                device.ReleaseClipWriter(ref clipWriter);
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref device));
        }

        [Fact]
        public void CameraRendererForANewRemoteAddress()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = OpenTrinityDevice(manager, "127.0.8.3", 13, "127.0.8.13", 5);
            IRMRenderer renderer = null;

            // With RemoteVMSIPAddress set, a TrinityAdapter must appear at that new address while
            // the stream itself opens on master 13. ReleaseCameraRenderer closes that stream.
            Assert.Equal(TRESULT.TRESULT_OK, device.GetCameraRenderer(RendererParams(13, NVR, 5, "127.0.8.30"), ref renderer));

            Assert.Contains(VideoDevice.Devices, d => d is TrinityAdapter && d.Connection.address == "127.0.8.30");
            Assert.Single(Master("127.0.8.13").Streams);
            Assert.Equal(TRESULT.TRESULT_OK, device.ReleaseCameraRenderer(ref renderer));
            Assert.Empty(Master("127.0.8.13").Streams);
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref device));
        }

        [Fact]
        public void SyncPlaybackAndDstCallsReachTheInnerDevice()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice3 device = (IRMStreamDevice3)OpenTrinityDevice(manager, "127.0.8.4", 14, "127.0.8.14", 5);
            IRMRenderer renderer = null;
            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(14, NVR, 5), ref renderer));
            // The IRMStreamDevice3 overloads take this master XML first. Its remotemasterid 14
            // routes each call to the inner device of master 14.
            string master = Xml(new TrinityDeviceRendererParams() { Features = new[] { new KeyValues() { Key = "remotemasterid", Value = "14" } } });
            SyncPlaybackInitParams sync = new SyncPlaybackInitParams();
            int syncID;
            IRMRenderer syncRenderer = null;

            Assert.Equal(TRESULT.TRESULT_OK, device.InitializeSyncPlayback(master, sync, out syncID));
            Assert.Equal(TRESULT.TRESULT_OK, device.AddCameraToSyncplayback(master, syncID, RendererParams(14, NVR, 5), ref syncRenderer));
            Assert.Equal(TRESULT.TRESULT_OK, device.SetSyncPlaybackParameter(master, sync));
            Assert.Equal(TRESULT.TRESULT_OK, device.SetDSTPlaybackMode(master, true, "DST"));

            VideoDevice inner = Master("127.0.8.14");
            Assert.Single(inner.SyncGroup(syncID));
            // Assert.Same shows that the inner device holds the very SyncPlaybackInitParams object
            // passed in. After DisableSyncPlayback, its SyncGroup for the ID is null.
            Assert.Same(sync, inner.SyncPlaybackParameter);
            Assert.True(inner.DSTPlaybackMode);
            Assert.Equal("DST", inner.DSTSettings);
            Assert.Equal(TRESULT.TRESULT_OK, device.DisableSyncPlayback(master, syncID));
            Assert.Null(inner.SyncGroup(syncID));
            // ReleaseStreamDevice needs a ref IRMStreamDevice, so the IRMStreamDevice3 variable is
            // copied into one.
            IRMStreamDevice released = device;
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref released));
        }

        [Fact]
        public void ReleaseAndIdleCloseCleanTheInnerDevice()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = OpenTrinityDevice(manager, "127.0.8.5", 15, "127.0.8.15", 5);
            IRMRenderer renderer = null;
            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(15, VMS, 5), ref renderer));
            Assert.Equal(TRESULT.TRESULT_OK, device.ReleaseRenderer(ref renderer));

            // With its only renderer released, the master is expected to close on idle within the
            // 10 s wait.
            Assert.True(Until(() => Master("127.0.8.15") == null));

            // A new renderer reopens the master. Releasing the outer device then removes both the
            // master and the adapter's own entry.
            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(15, VMS, 5), ref renderer));
            Assert.NotNull(Master("127.0.8.15"));
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref device));
            Assert.Null(Master("127.0.8.15"));
            Assert.DoesNotContain(VideoDevice.Devices, d => d.Connection.address == "127.0.8.5");
        }

        [Fact]
        public void GetInfoFailureIsReportedAsAFailure()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = OpenTrinityDevice(manager, "127.0.8.6", 17, "127.0.8.17", 5);
            IRMRenderer renderer = null;

            // Unknown master ID 99 gives INVALID_CONFIG_OBJECTS. So does a known master while the
            // adapter's own address is down, and the renderer stays null.
            Assert.Equal(TRESULT.TRESULT_INVALID_CONFIG_OBJECTS, device.GetRenderer(RendererParams(99, NVR, 5), ref renderer));
            VideoDevice.MarkDown("127.0.8.6");
            Assert.Equal(TRESULT.TRESULT_INVALID_CONFIG_OBJECTS, device.GetRenderer(RendererParams(17, NVR, 5), ref renderer));
            Assert.Null(renderer);
            VideoDevice.MarkUp("127.0.8.6");
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref device));
        }

        [Fact]
        public void RemoteSystemWhoseAdapterFailedToStartIsStartedAgainAndTheOwnSystemStillServes()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = OpenTrinityDevice(manager, "127.0.8.9", 20, "127.0.8.20", 5);
            IRMRenderer renderer = null, remoteRenderer = null;
            VideoDevice.MarkDown("127.0.8.90");
            // The first request to a remote system that is down fails with INITIALIZE_FAILED.
            Assert.Equal(TRESULT.TRINITY_RESULT_INITIALIZE_FAILED, device.GetRenderer(RendererParams(20, NVR, 5, "127.0.8.90"), ref remoteRenderer));
            VideoDevice.MarkUp("127.0.8.90");

            // After MarkUp, the own system still serves master 20, and a second request to the
            // same remote system succeeds.
            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(20, NVR, 5), ref renderer));
            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(20, NVR, 5, "127.0.8.90"), ref remoteRenderer));
            Assert.NotNull(remoteRenderer);
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref device));
        }

        [Fact]
        public void SyncPlaybackCameraGoesOnlyToItsOwnMaster()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = OpenTrinityDevice(manager, "127.0.8.10", 21, "127.0.8.21", 5);
            IRMStreamDevice registrar = OpenTrinityDevice(manager, "127.0.8.10", 22, "127.0.8.22", 5); // puts master 22 in the adapters' table
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref registrar));
            IRMRenderer renderer = null, otherRenderer = null, syncRenderer = null;
            // Renderers for both masters are open before sync playback is initialized.
            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(21, NVR, 5), ref renderer));
            Assert.Equal(TRESULT.TRESULT_OK, device.GetRenderer(RendererParams(22, NVR, 5), ref otherRenderer));
            int syncID;

            Assert.Equal(TRESULT.TRESULT_OK, device.InitializeSyncPlayback(new SyncPlaybackInitParams(), out syncID));
            Assert.Equal(TRESULT.TRESULT_OK, device.AddCameraToSyncplayback(syncID, RendererParams(22, NVR, 5), ref syncRenderer));

            // The sync camera for master 22 must land in master 22's group only. Master 21's group
            // for that ID must be empty rather than null.
            Assert.Single(Master("127.0.8.22").SyncGroup(syncID));
            Assert.Empty(Master("127.0.8.21").SyncGroup(syncID));
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref device));
        }

        [Fact]
        public void CameraRendererRequestIsLoggedWithoutItsPassword()
        {
            RenderingManager manager = new RenderingManager();
            IRMStreamDevice device = OpenTrinityDevice(manager, "127.0.8.8", 19, "127.0.8.19", 5);
            DeviceRendererInitParameters camera = (DeviceRendererInitParameters)TrinityXmlSerializeHelper.DeserializeXmlString(RendererParams(19, NVR, 5), typeof(DeviceRendererInitParameters));
            camera.openRetrievalStreamParameters.Features = new[]
            {
                new KeyValue() { Key = "RemoteVMSIPAddress", Value = "127.0.8.8" },
                new KeyValue() { Key = "RemoteVMSUserName", Value = "operator" },
                new KeyValue() { Key = "RemoteVMSPassword", Value = "pw-of-127.0.8.8" }
            };
            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            IRMRenderer renderer = null;

            // Sends Trace output to a StringWriter while GetCameraRenderer runs. The log must
            // contain the remote user name but not the password.
            Trace.Listeners.Add(listener);
            try
            {
                Assert.Equal(TRESULT.TRESULT_OK, device.GetCameraRenderer(Xml(camera), ref renderer));
            }
            finally
            {
                // Removed in finally, so that a failing call does not leave the listener attached
                // to the process-wide Trace.Listeners.
                Trace.Listeners.Remove(listener);
            }
            Assert.Contains("operator", log.ToString());
            Assert.DoesNotContain("pw-of-127.0.8.8", log.ToString());
            Assert.Equal(TRESULT.TRESULT_OK, manager.ReleaseStreamDevice(ref device));
        }

        // The password encryption the analytics renderer decrypts with (Trinity.Cameo.CameoProvider).
        [Fact]
        public void PasswordsWithAccentedLettersSurviveEncryption()
        {
            Type cameoType = typeof(RenderingManager).Assembly.GetType("Trinity.Cameo.CameoProvider");
            // The true argument lets Activator use a non-public constructor, and call invokes a
            // named method that takes one string.
            object cameo = Activator.CreateInstance(cameoType, true);
            Func<string, string, string> call = (method, value) => (string)cameoType.GetMethod(method).Invoke(cameo, new object[] { value });

            // Both the Encrypt/Decrypt pair and the DES pair must round-trip a password with
            // non-ASCII letters unchanged.
            Assert.Equal("pässwörd", call("Decrypt", call("Encrypt", "pässwörd")));
            Assert.Equal("pässwörd", call("DESDecrypt", call("DESEncrypt", "pässwörd")));
        }
    }
}
