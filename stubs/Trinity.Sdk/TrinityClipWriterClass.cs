// Stand-in for the COM class TrinityRenderingAdapterLib.TrinityClipWriterClass, the adapter that
// writes a stream into a clip file. No container is made: Initialize creates the file it names, each
// frame the stream hands to the sink (RenderVideoSample) is appended as fed, TearDown closes the file.
// The file may be deleted while it is open (a cancelled or rejected export). It hands out itself as
// stream sink and renderer initializer.
using System;
using System.IO;

namespace TrinityRenderingAdapterLib
{
    public class TrinityClipWriterClass : ITrinityClipWriter, IStreamSink, IRendererInitializer
    {
        private readonly object m_Lock = new object();
        private FileStream m_File;

        public bool Initialize(string clipFileFullPath, string clipFormat, int reserved, int writeTimestamp)
        {
            try
            {
                lock (m_Lock)
                    m_File = new FileStream(clipFileFullPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void GetStreamSink(ref IStreamSink streamSink) { streamSink = this; }

        public void GetRenderingInitializer(ref IRendererInitializer rendererInitializer) { rendererInitializer = this; }

        public void TearDown()
        {
            lock (m_Lock)
            {
                if (m_File != null)
                    m_File.Dispose();
                m_File = null;
            }
        }

        public void RendererAnnotationSample(string annotationXml, _enumAnnotationType annotationType) { }

        public void RenderVideoSample(byte[] frame, int width, int height, long timeStamp)
        {
            lock (m_Lock)
            {
                if (m_File == null)
                    return;
                m_File.Write(frame, 0, frame.Length);
                m_File.Flush();
            }
        }
    }
}
