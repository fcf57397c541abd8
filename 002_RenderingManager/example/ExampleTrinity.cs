/*
 * Opens a camera that sits behind a remote master: the device comes from an adapter class named in
 * the call, and the renderer request carries remoteStreamInitParams naming the master, its type
 * and the assembly, file and class that serve it. Each result goes through Program.Print, and
 * nothing after the device lookup runs if it returns no device. The same remote master id is then
 * passed as an XML feature to the timeline and DST playback calls, before renderer, device and
 * manager are released in that order.
 */
using System;
using System.Threading;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Services.RenderingManager;
using Trinity.Utilities;

namespace RenderingManagerExample
{
    // A device behind a Trinity adapter: the stand-in Trinity adapter answers for a system whose remote
    // master 1 (a stand-in device at 127.0.0.2) has camera 5; the library opens the master and renders the camera.
    public static class ExampleTrinity
    {
        public static void Run(string adapterPath)
        {
            RenderingManager manager = new RenderingManager();
            // Remote masters and cameras travel as Features keyed by kind and number, each value a
            // semicolon-separated list of settings; the manager receives them only as the XML
            // built by Xml.
            streamDeviceConnectionParameters system = new streamDeviceConnectionParameters()
            {
                address = "127.0.0.1",
                Features = new[]
                {
                    new KeyValue() { Key = "Master.1", Value = "Address=127.0.0.2;IOHTTPPort=80;Username=viewer;Password=secret" },
                    new KeyValue() { Key = "Camera.5", Value = "FramesPerMinute=600;Width=64;Height=48" }
                }
            };
            IRMStreamDevice device = null;
            // C# evaluates arguments left to right, so GetStreamDevice has already filled device
            // when the detail string is built.
            Program.Print("GetStreamDevice (Trinity adapter)", manager.GetStreamDevice(false, "VMS", Xml(system), adapterPath, "DeviceStandIn", "DeviceStandIn.TrinityAdapter", ref device),
                device == null ? "no device" : device.GetType().Name + " " + device.GetID() + " at " + device.Address);
            if (device == null)
                return;

            // MasterType is the enum member's numeric value written as text.
            RemoteStreamInitParams master = new RemoteStreamInitParams()
            {
                MasterID = "1",
                MasterType = ((int)WellknownDeviceType.REMOTEMASTER_TYPE_NVR).ToString(),
                Address = "3",
                Features = new[]
                {
                    new KeyValue() { Key = "assemblypath", Value = adapterPath },
                    new KeyValue() { Key = "assemblyname", Value = "DeviceStandIn" },
                    new KeyValue() { Key = "classname", Value = "DeviceStandIn.VideoDevice" }
                }
            };
            // videoSource picks the camera, and remoteStreamInitParams attaches the master
            // description to the request.
            string camera = Xml(new DeviceRendererInitParameters()
            {
                displayWindowHandle = 1,
                openRetrievalStreamParameters = new openRetrievalStreamParameters() { videoSource = "5", retrievalType = RetrievalType.LIVE, Features = new KeyValue[0], remoteStreamInitParams = master }
            });
            IRMRenderer renderer = null;
            Program.Print("GetRenderer (camera 5 of remote master 1)", device.GetRenderer(camera, ref renderer),
                renderer == null ? "no renderer" : renderer.GetType().Name + " " + renderer.GetID() + ", " + renderer.GetCurrentRetrievalMode());
            if (renderer != null)
            {
                DateTime position;
                Program.Print("StartRendering", renderer.StartRendering(), null);
                // The half-second wait lets rendering start before the position is read.
                Thread.Sleep(500);
                Program.Print("GetCurrentPosition", renderer.GetCurrentPosition(out position), position.ToString("HH:mm:ss.fff"));
            }

            // The remote master is named here through TrinityDeviceRendererParams, whose Features
            // use KeyValues with a remotemasterid key.
            string remoteMaster = Xml(new TrinityDeviceRendererParams() { Features = new[] { new KeyValues() { Key = "remotemasterid", Value = "1" } } });
            string timeline = null;
            // These casts throw InvalidCastException if the device does not implement
            // IRMStreamDevice2 or IRMStreamDevice3.
            Program.Print("GetTimelineData (remote master 1)", ((IRMStreamDevice2)device).GetTimelineData(remoteMaster,
                "<timelineDataCriteria><videoSource>3</videoSource><startTime>2024-05-01T10:00:00Z</startTime><endTime>2024-05-01T12:30:00Z</endTime></timelineDataCriteria>", ref timeline), timeline);
            Program.Print("SetDSTPlaybackMode (remote master 1)", ((IRMStreamDevice3)device).SetDSTPlaybackMode(remoteMaster, true, null), null);
            // The renderer is released before the device that created it, and Cleanup runs last.
            Program.Print("ReleaseRenderer", device.ReleaseRenderer(ref renderer), null);
            // device is read after the call, so released shows that the manager cleared the
            // variable.
            Program.Print("ReleaseStreamDevice", manager.ReleaseStreamDevice(ref device), device == null ? "released" : "kept");
            Console.WriteLine("Cleanup -> " + manager.Cleanup());
        }

        /// <summary>
        /// The helper's result code is not checked, and the string is returned as the helper leaves
        /// it, null if it sets nothing.
        /// </summary>
        private static string Xml(object value)
        {
            string xml = null;
            TrinityXmlSerializeHelper.SerializeToXmlString(value, ref xml);
            return xml;
        }
    }
}
