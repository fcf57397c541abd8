// Stand-in for a native video device adapter (the maker's device SDK): the class the library loads by
// assembly path and class name. A device is not rebuilt: it answers from the connection it was opened
// with and from what it is asked. Connection Features (KeyValue Key/Value) choose its preferences:
// CustomRendering, CustomClipWriter, TrinityClipWriter ("true"/"false"; defaults false, false, true)
// and CustomClipExportExtensions (formats joined by ':'). Requests (timeline, clips, snapshots) are read
// by element name: startTime, endTime (xs:dateTime), videoSource, interval (seconds).
// MarkDown(address) makes Initialize and OpenStream fail for that address until MarkUp(address).
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Device;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;

namespace DeviceStandIn
{
    public class VideoDevice : IVideoDevice, IVideoDevice2, ITrinityCustomTDA, ILocalVideoDeviceBase
    {
        private const TRESULT OK = TRESULT.TRINITY_RESULT_SUCCESS, INVALID = TRESULT.TRINITY_RESULT_INVALID_ARGS;
        private static readonly HashSet<string> s_DownAddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<VideoDevice> s_Devices = new List<VideoDevice>();
        private readonly Dictionary<int, List<VideoStream>> m_SyncGroups = new Dictionary<int, List<VideoStream>>();
        private readonly List<VideoStream> m_Streams = new List<VideoStream>();
        private int m_LastSyncID;

        public streamDeviceConnectionParameters Connection { get; private set; }
        public string ProgID { get; private set; }
        public uint DeviceID { get; private set; }
        public TRINITY_LOG_TYPE LogType { get; private set; }
        public bool DSTPlaybackMode { get; private set; }
        public string DSTSettings { get; private set; }
        public SyncPlaybackInitParams SyncPlaybackParameter { get; private set; }
        public event DeviceEvent DeviceEventHandler;

        // Takes an address down: its open devices raise a RENDER_ERROR device event.
        public static void MarkDown(string address)
        {
            List<VideoDevice> devices;
            lock (s_Devices)
            {
                s_DownAddresses.Add(address);
                devices = s_Devices.FindAll(d => string.Equals(d.Connection.address, address, StringComparison.OrdinalIgnoreCase));
            }
            foreach (VideoDevice device in devices)
            {
                DeviceEvent handler = device.DeviceEventHandler;
                if (handler != null)
                    handler(EventXml(RenderingEventID.RenderingEventID_RENDER_ERROR, "Device " + address + " disconnected", device.DeviceID));
            }
        }

        public static void MarkUp(string address)
        {
            lock (s_Devices)
                s_DownAddresses.Remove(address);
        }

        public static bool IsDown(string address)
        {
            lock (s_Devices)
                return address != null && s_DownAddresses.Contains(address);
        }

        public static VideoDevice[] Devices
        {
            get { lock (s_Devices) return s_Devices.ToArray(); }
        }

        public virtual TDA_TYPE RenderingTDAType { get { return TDA_TYPE.TDA_Native; } }

        public virtual TRESULT GetInfo(ref string xml) { return TRESULT.TRINITY_RESULT_NOT_IMPLEMENTED; }

        public virtual TRESULT Initialize(string progID, string openDeviceParams)
        {
            streamDeviceConnectionParameters connection = (streamDeviceConnectionParameters)TrinityXmlSerializeHelper.DeserializeXmlString(openDeviceParams, typeof(streamDeviceConnectionParameters));
            if (connection == null || string.IsNullOrEmpty(connection.address))
                return INVALID;
            if (IsDown(connection.address))
                return TRESULT.TRINITY_RESULT_INITIALIZE_FAILED;
            ProgID = progID;
            Connection = connection;
            lock (s_Devices)
                s_Devices.Add(this);
            return OK;
        }

        public TRESULT Cleanup()
        {
            lock (s_Devices)
                s_Devices.Remove(this);
            foreach (VideoStream stream in Streams)
                stream.Cleanup();
            return OK;
        }

        public void ChangeLogType(TRINITY_LOG_TYPE logType) { LogType = logType; }

        public void SetDeviceID(uint deviceID) { DeviceID = deviceID; }

        public string Feature(string key)
        {
            KeyValue[] features = Connection == null ? null : Connection.Features;
            KeyValue feature = features == null ? null : Array.Find(features, f => f != null && string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));
            return feature == null ? null : feature.Value;
        }

        private bool FeatureIsTrue(string key, bool defaultValue)
        {
            string value = Feature(key);
            return value == null ? defaultValue : string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public void GetRenderingPreference(ref bool bCustomRendering) { bCustomRendering = FeatureIsTrue("CustomRendering", false); }

        public void GetClipWriterPreference(ref bool bCustomClipWriter, ref bool bTrinityClipWriter)
        {
            bCustomClipWriter = FeatureIsTrue("CustomClipWriter", false);
            bTrinityClipWriter = FeatureIsTrue("TrinityClipWriter", true);
        }

        public void GetCustomClipWriter(ref ICustomClipWriter customClipWriter)
        {
            customClipWriter = FeatureIsTrue("CustomClipWriter", false) ? new CustomClipWriter() : null;
        }

        public TRESULT GetCapabilities(ref string strCapabilities)
        {
            string extensions = Feature("CustomClipExportExtensions");
            streamDeviceCapabilities capabilities = new streamDeviceCapabilities();
            capabilities.customClipExportExtensions = string.IsNullOrEmpty(extensions) ? null : extensions.Split(':');
            return TrinityXmlSerializeHelper.SerializeToXmlString(capabilities, ref strCapabilities) ? OK : TRESULT.TRINITY_RESULT_FAILED;
        }

        // The connection's Feature of the selector's name.
        public TRESULT GetConfiguration(string selector, ref string configurationResult)
        {
            configurationResult = string.Format("<configuration selector=\"{0}\" address=\"{1}\">{2}</configuration>",
                SecurityElement.Escape(selector), SecurityElement.Escape(Connection.address), SecurityElement.Escape(Feature(selector)));
            return OK;
        }

        public TRESULT GetTimelineData(string timelineDataCriteria, ref string timelineResult)
        {
            return ListRange(timelineDataCriteria, "timelineData", "segment", ref timelineResult);
        }

        public TRESULT EnumerateClips(string enumerateClipCriteria, ref string clipDataResult)
        {
            return ListRange(enumerateClipCriteria, "clipData", "clip", ref clipDataResult);
        }

        // One recording per clock hour of the asked range, cut to the range.
        private TRESULT ListRange(string criteria, string root, string item, ref string result)
        {
            DateTime start, end;
            if (!ReadTime(criteria, "startTime", out start) || !ReadTime(criteria, "endTime", out end) || end < start)
                return INVALID;
            StringBuilder xml = new StringBuilder("<" + root + " videoSource=\"" + SecurityElement.Escape(Read(criteria, "videoSource")) + "\">");
            for (DateTime slot = start; slot < end; )
            {
                DateTime next = new DateTime(slot.Year, slot.Month, slot.Day, slot.Hour, 0, 0, slot.Kind).AddHours(1);
                next = next < end ? next : end;
                xml.AppendFormat("<{0} startTime=\"{1}\" endTime=\"{2}\" />", item, XmlConvert.ToString(slot, XmlDateTimeSerializationMode.RoundtripKind), XmlConvert.ToString(next, XmlDateTimeSerializationMode.RoundtripKind));
                slot = next;
            }
            result = xml.Append("</" + root + ">").ToString();
            return OK;
        }

        // One image per videoSource the request names, at its startTime (or now).
        public TRESULT GetSnapshots(string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            DateTime at;
            return Snapshots(snapshotParameters, ReadTime(snapshotParameters, "startTime", out at) ? at : DateTime.Now, null, ref imageArray);
        }

        // One image per videoSource and per interval (seconds) from startTime through endTime.
        public TRESULT GetPeriodicSnapshots(string snapshotParameters, ref ITrinityImage[] imageArray)
        {
            DateTime start;
            return ReadTime(snapshotParameters, "startTime", out start) ? Snapshots(snapshotParameters, start, "endTime", ref imageArray) : INVALID;
        }

        private TRESULT Snapshots(string request, DateTime start, string endName, ref ITrinityImage[] imageArray)
        {
            DateTime end = start;
            int interval = 1;
            if (endName != null && (!ReadTime(request, endName, out end) || !int.TryParse(Read(request, "interval"), out interval) || interval <= 0 || end < start))
                return INVALID;
            List<ITrinityImage> images = new List<ITrinityImage>();
            foreach (XmlNode source in Parse(request).GetElementsByTagName("videoSource"))
                for (DateTime at = start; at <= end; at = at.AddSeconds(interval))
                    images.Add(Frame.ToImage(Frame.Make(Frame.DefaultWidth, Frame.DefaultHeight, at.Ticks), Frame.DefaultWidth, Frame.DefaultHeight, "Native", Connection.address, source.InnerText, at));
            imageArray = images.ToArray();
            return OK;
        }

        public TRESULT OpenStream(bool bUseExistingSession, string openRetrievalStreamParameters, ref IVideoStream videoStream)
        {
            openRetrievalStreamParameters openParams = (openRetrievalStreamParameters)TrinityXmlSerializeHelper.DeserializeXmlString(openRetrievalStreamParameters, typeof(openRetrievalStreamParameters));
            if (openParams == null)
                return INVALID;
            if (IsDown(Connection.address))
                return TRESULT.TRINITY_RESULT_NOT_LOADED;
            VideoStream stream = new VideoStream(this, openParams);
            lock (m_Streams)
                m_Streams.Add(stream);
            videoStream = stream;
            return OK;
        }

        public TRESULT CloseStream(ref IVideoStream videoStream)
        {
            if (!(videoStream is VideoStream))
                return INVALID;
            videoStream.Cleanup();
            videoStream = null;
            return OK;
        }

        internal void Forget(VideoStream stream)
        {
            lock (m_Streams)
            {
                m_Streams.Remove(stream);
                foreach (List<VideoStream> group in m_SyncGroups.Values)
                    group.Remove(stream);
            }
        }

        public VideoStream[] Streams
        {
            get { lock (m_Streams) return m_Streams.ToArray(); }
        }

        public TRESULT InitializeSyncPlayback(SyncPlaybackInitParams syncPlaybackInfo, ref int syncOperationID)
        {
            lock (m_Streams)
            {
                syncOperationID = ++m_LastSyncID;
                m_SyncGroups[syncOperationID] = new List<VideoStream>();
                SyncPlaybackParameter = syncPlaybackInfo;
            }
            return OK;
        }

        public TRESULT SetSyncPlaybackParameter(SyncPlaybackInitParams syncPlaybackInfo)
        {
            lock (m_Streams)
            {
                if (m_SyncGroups.Count == 0)
                    return TRESULT.TRINITY_RESULT_FAILED;
                SyncPlaybackParameter = syncPlaybackInfo;
            }
            return OK;
        }

        public TRESULT AddCameraToSyncplayback(int syncOperationID, string openRetrievalStreamParameters, ref IVideoStream videoStream)
        {
            if (SyncGroup(syncOperationID) == null)
                return INVALID;
            TRESULT result = OpenStream(false, openRetrievalStreamParameters, ref videoStream);
            lock (m_Streams)
                if (result == OK && m_SyncGroups.ContainsKey(syncOperationID))
                    m_SyncGroups[syncOperationID].Add((VideoStream)videoStream);
            return result;
        }

        public TRESULT DisableSyncPlayback(int syncOperationID)
        {
            lock (m_Streams)
                return m_SyncGroups.Remove(syncOperationID) ? OK : INVALID;
        }

        // The streams of a sync playback, null when there is none of that id.
        public VideoStream[] SyncGroup(int syncOperationID)
        {
            lock (m_Streams)
                return m_SyncGroups.ContainsKey(syncOperationID) ? m_SyncGroups[syncOperationID].ToArray() : null;
        }

        public TRESULT SetDSTPlaybackMode(bool bSetDSTPlaybackMode, string DSTSettings)
        {
            DSTPlaybackMode = bSetDSTPlaybackMode;
            this.DSTSettings = DSTSettings;
            return OK;
        }

        internal static string EventXml(RenderingEventID eventId, string message, uint sourceID)
        {
            RenderingEventMsg msg = new RenderingEventMsg() { eventId = eventId, message = message, sourceID = sourceID };
            msg.type = eventId == RenderingEventID.RenderingEventID_RENDER_ERROR ? RenderingEventTypes.RenderingEventTypes_ERROR : RenderingEventTypes.EVENTTYPE_INFO;
            string xml = null;
            TrinityXmlSerializeHelper.SerializeToXmlString(msg, ref xml);
            return xml;
        }

        internal static XmlDocument Parse(string xml)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (Exception)
            {
            }
            return doc;
        }

        // The text of the first element of that name in a request, whatever its schema.
        internal static string Read(string xml, string name)
        {
            XmlNodeList nodes = Parse(xml).GetElementsByTagName(name);
            return nodes.Count > 0 ? nodes[0].InnerText : null;
        }

        internal static bool ReadTime(string xml, string name, out DateTime value)
        {
            return ToTime(Read(xml, name), out value);
        }

        internal static bool ToTime(string text, out DateTime value)
        {
            value = DateTime.MinValue;
            try
            {
                value = XmlConvert.ToDateTime(text.Trim(), XmlDateTimeSerializationMode.RoundtripKind);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
