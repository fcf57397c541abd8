// Stand-in for the COM class TrinityGenericSinkManagerLib.SinkManagerClass, the sink manager that hands
// the raw video of a stream to its caller: it hands out itself as stream sink and renderer initializer,
// and raises OnPacketReceived for each frame the stream renders into it (the frame's bytes pinned for
// the time of the call).
using System.Runtime.InteropServices;
using TrinityRenderingAdapterLib;

namespace TrinityGenericSinkManagerLib
{
    public class SinkManagerClass : SinkManager, IStreamSink, IRendererInitializer
    {
        public event OnPacketReceivedEventHandler OnPacketReceived;

        public void GetRenderingObjects(ref object streamSink, ref object renderingInitializer)
        {
            streamSink = this;
            renderingInitializer = this;
        }

        public void RendererAnnotationSample(string annotationXml, _enumAnnotationType annotationType) { }

        public void RenderVideoSample(byte[] frame, int width, int height, long timeStamp)
        {
            OnPacketReceivedEventHandler handler = OnPacketReceived;
            if (handler == null)
                return;
            GCHandle pin = GCHandle.Alloc(frame, GCHandleType.Pinned);
            try
            {
                handler(pin.AddrOfPinnedObject().ToInt64(), timeStamp, height, width);
            }
            finally
            {
                pin.Free();
            }
        }
    }
}
