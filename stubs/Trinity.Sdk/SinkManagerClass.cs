// Stand-in for the COM class TrinityGenericSinkManagerLib.SinkManagerClass: hands out itself as
// stream sink and renderer initializer; raises no packets of its own.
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
        public void RenderVideoSample(byte[] frame, int width, int height, long timeStamp) { }
    }
}
