// Stand-in for the COM class TrinityRenderingAdapterLib.TrinityClipWriterClass, the adapter that
// writes a stream into a clip file. Nothing is written: it hands out itself as stream sink and
// renderer initializer so the library's code can run.
namespace TrinityRenderingAdapterLib
{
    public class TrinityClipWriterClass : ITrinityClipWriter, IStreamSink, IRendererInitializer
    {
        public bool Initialize(string clipFileFullPath, string clipFormat, int reserved, int writeTimestamp) { return true; }
        public void GetStreamSink(ref IStreamSink streamSink) { streamSink = this; }
        public void GetRenderingInitializer(ref IRendererInitializer rendererInitializer) { rendererInitializer = this; }
        public void TearDown() { }
        public void RendererAnnotationSample(string annotationXml, _enumAnnotationType annotationType) { }
        public void RenderVideoSample(byte[] frame, int width, int height, long timeStamp) { }
    }
}
