// Stand-in for a device's own clip writer (ICustomClipWriter) for its custom export formats. It writes
// the file named in clipExportInitParams.clipFileFullPath: a header line, then one frame per second of
// the asked range, on a worker thread; GetProgress follows the written position. It raises
// RENDERING_WRITING_START through OnCustomClipWriterEvent and CLIP_COMPLETED through
// OnStreamEventHandler; CancelClipGeneration stops and deletes the unfinished file.
using System;
using System.IO;
using System.Text;
using System.Threading;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Device;
using Trinity.Runtime.Types;
using Trinity.ServiceAgent.Types.XML;
using Trinity.Utilities;

namespace DeviceStandIn
{
    public class CustomClipWriter : ICustomClipWriter
    {
        private readonly object m_Lock = new object();
        private Thread m_Worker;
        private volatile bool m_Cancelled;

        public clipExportInitParams Params { get; private set; }
        public uint ClipWriterID { get; private set; }
        public uint DeviceID { get; private set; }
        public DateTime Position { get; private set; }
        public bool Completed { get; private set; }
        public event CustomClipWriterEvent OnCustomClipWriterEvent;
        public event OnStreamEvents OnStreamEventHandler;

        public TRESULT Initialize(string strClipExportInitParams, uint clipWriterID, uint deviceID)
        {
            Params = (clipExportInitParams)TrinityXmlSerializeHelper.DeserializeXmlString(strClipExportInitParams, typeof(clipExportInitParams));
            ClipWriterID = clipWriterID;
            DeviceID = deviceID;
            if (Params == null || string.IsNullOrEmpty(Params.clipFileFullPath) || Params.endTime < Params.startTime)
                return TRESULT.TR_ERROR_ARGUMENT;
            Position = Params.startTime;
            return TRESULT.TR_OK;
        }

        public TRESULT StartClipGeneration()
        {
            lock (m_Lock)
            {
                if (Params == null || m_Worker != null)
                    return TRESULT.TR_ERROR_ARGUMENT;
                m_Worker = new Thread(Write);
                m_Worker.IsBackground = true;
                m_Worker.Start();
            }
            return TRESULT.TR_OK;
        }

        private void Write()
        {
            try
            {
                using (FileStream file = File.Create(Params.clipFileFullPath))
                {
                    byte[] header = Encoding.ASCII.GetBytes(string.Format("STANDIN-CLIP {0} {1} {2:o} {3:o}\n", Params.clipFormat, Params.videoSource, Params.startTime, Params.endTime));
                    file.Write(header, 0, header.Length);
                    Raise(OnCustomClipWriterEvent, RenderingEventID.RenderingEventID_RENDERING_WRITING_START, "Clip writing started");
                    for (DateTime at = Params.startTime; at < Params.endTime && !m_Cancelled; at = at.AddSeconds(1))
                    {
                        byte[] frame = Frame.Make(Frame.DefaultWidth, Frame.DefaultHeight, at.Ticks);
                        file.Write(frame, 0, frame.Length);
                        Position = at.AddSeconds(1) < Params.endTime ? at.AddSeconds(1) : Params.endTime;
                        Thread.Sleep(10);
                    }
                }
                if (m_Cancelled)
                {
                    File.Delete(Params.clipFileFullPath);
                    return;
                }
                Completed = true;
                Raise(OnStreamEventHandler, RenderingEventID.RenderingEventID_CLIP_COMPLETED, "Clip export completed");
            }
            catch (Exception ex)
            {
                Raise(OnStreamEventHandler, RenderingEventID.RenderingEventID_RENDER_ERROR, ex.Message);
            }
        }

        private void Raise(Delegate handler, RenderingEventID eventId, string message)
        {
            if (handler != null)
                handler.DynamicInvoke(VideoDevice.EventXml(eventId, message, ClipWriterID));
        }

        public TRESULT GetProgress(ref DateTime currentPosition, ref int progressPercentage)
        {
            if (Params == null)
                return TRESULT.TR_ERROR_ENODATA;
            currentPosition = Position;
            long duration = (Params.endTime - Params.startTime).Ticks;
            progressPercentage = duration == 0 ? (Completed ? 100 : 0) : (int)((Position - Params.startTime).Ticks * 100 / duration);
            return TRESULT.TR_OK;
        }

        public TRESULT CancelClipGeneration()
        {
            m_Cancelled = true;
            Thread worker = m_Worker;
            if (worker != null)
                worker.Join();
            return TRESULT.TR_OK;
        }

        public void Cleanup()
        {
            CancelClipGeneration();
            OnCustomClipWriterEvent = null;
            OnStreamEventHandler = null;
        }
    }
}
