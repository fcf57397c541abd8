// Stand-in for a Trinity device adapter (a TDA answering TDA_Trinity): it stands for a system of
// remote masters and cameras. Otherwise a device like VideoDevice, it answers ITrinityCustomTDA.GetInfo
// (TrinityDeviceRendererParams XML) from a table given in the Features of its connection XML:
//   Key "Master.<RemoteMasterID>"     Value "Key=Value;Key=Value..." answers GET_DEVICE_PARAM
//   Key "Camera.<RemoteCallupNumber>" Value "Key=Value;Key=Value..." answers GET_CAMERA_PARAM
// Each pair comes back as a STRING KeyValues. The table is shared by all adapters of the process
// (the library loads further adapters for remote systems without Features). A master is a VideoDevice;
// VideoDevice.MarkDown/MarkUp on its address take it down and up; while the adapter's own address is
// down, GetInfo throws, as a call into an adapter whose system is unreachable does.
using System;
using System.Collections.Generic;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;

namespace DeviceStandIn
{
    public class TrinityAdapter : VideoDevice
    {
        private static readonly Dictionary<string, string> s_Table = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public override TDA_TYPE RenderingTDAType { get { return TDA_TYPE.TDA_Trinity; } }

        public override TRESULT Initialize(string progID, string openDeviceParams)
        {
            TRESULT result = base.Initialize(progID, openDeviceParams);
            if (result == TRESULT.TRESULT_SUCCESSFUL && Connection.Features != null)
                lock (s_Table)
                    foreach (KeyValue feature in Connection.Features)
                        if (feature != null && feature.Key != null && (feature.Key.StartsWith("Master.") || feature.Key.StartsWith("Camera.")))
                            s_Table[feature.Key] = feature.Value;
            return result;
        }

        public override TRESULT GetInfo(ref string xml)
        {
            if (IsDown(Connection.address))
                throw new InvalidOperationException("Trinity system " + Connection.address + " is unreachable");
            TrinityDeviceRendererParams request = (TrinityDeviceRendererParams)TrinityXmlSerializeHelper.DeserializeXmlString(xml, typeof(TrinityDeviceRendererParams));
            if (request == null || request.Features == null)
                return TRESULT.TRESULT_INVALID_XML;
            string idKey = request.Operation == TDA_OPERATIONS.GET_DEVICE_PARAM ? "RemoteMasterID" : "RemoteCallupNumber";
            string rowKey = (request.Operation == TDA_OPERATIONS.GET_DEVICE_PARAM ? "Master." : "Camera.") + Array.Find(request.Features, f => f != null && f.Key == idKey)?.Value;
            string row;
            lock (s_Table)
                if (!s_Table.TryGetValue(rowKey, out row) || string.IsNullOrEmpty(row))
                    return TRESULT.TRESULT_INVALID_PARAM;
            List<KeyValues> answer = new List<KeyValues>();
            foreach (string pair in row.Split(';'))
            {
                int split = pair.IndexOf('=');
                if (split > 0)
                    answer.Add(new KeyValues() { Key = pair.Substring(0, split).Trim(), Value = pair.Substring(split + 1), Type = KEYVALUE_TYPE.STRING });
            }
            request.Features = answer.ToArray();
            return TrinityXmlSerializeHelper.SerializeToXmlString(request, ref xml) ? TRESULT.TRESULT_SUCCESSFUL : TRESULT.TRESULT_UNSUCCESSFUL;
        }
    }
}
