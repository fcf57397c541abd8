// Stand-in for the COM class TrinityRenderingAdapterLib.TrinityRenderingAdapterClass, the
// DirectShow rendering adapter that draws a stream into a window. Nothing is drawn: it hands out
// itself as stream sink and renderer initializer, keeps the state the renderer sets (window,
// aspect ratio, PTZ, colour, text items, mute, volume) and gives the last frame the stream fed it
// (RenderVideoSample) as the current frame. The library reads the frame's address as a 32-bit int
// (the real adapter is a 32-bit COM server), so in a 64-bit process (Linux) the frame is copied
// into memory below 2 GB.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Trinity.Runtime.Rendering.Types;

namespace TrinityRenderingAdapterLib
{
    public class TrinityRenderingAdapterClass : ITrinityRenderingAdapter, IStreamSink, IRendererInitializer
    {
        private readonly object m_Lock = new object();
        private readonly Dictionary<ushort, _TextProperty> m_Texts = new Dictionary<ushort, _TextProperty>();
        private ushort m_LastTextID;
        private byte[] m_Frame;
        private int m_Width, m_Height;

        public uint Window { get; private set; }
        public int AspectRatio { get; private set; }
        public _DigitalPTZConfiguration PTZ { get; private set; }
        public _ColorCorrection ColorCorrection { get; private set; }
        public bool TextShown { get; private set; }
        public bool Muted { get; private set; }
        public int Volume { get; private set; }

        public Dictionary<ushort, _TextProperty> Texts
        {
            get { lock (m_Lock) return new Dictionary<ushort, _TextProperty>(m_Texts); }
        }

        public bool Initialize(uint hwnd, Trinity.ServiceAgent.Types.XML.RenderingOption renderingOption, int colorCorrection) { Window = hwnd; return true; }
        public bool Initialize2(uint hwnd, Trinity.ServiceAgent.Types.XML.RenderingOption renderingOption, int colorCorrection, _DewarpParameters dewarpParameters) { Window = hwnd; return true; }
        public void GetStreamSink(ref IStreamSink streamSink) { streamSink = this; }
        public void GetRenderingInitializer(ref IRendererInitializer rendererInitializer) { rendererInitializer = this; }
        public void TearDown() { lock (m_Lock) m_Frame = null; }
        public void Run() { }
        public void Pause() { }
        public void Mirror() { }
        public void Flip() { }
        public void RefreshVideoWindow() { }
        public void GetAdapterCapabilities(ref _AdapterCapabilities capabilities) { }

        public void GetCurrentFrame(ref VMRFrame frame)
        {
            lock (m_Lock)
                frame = m_Frame == null ? null : new Frame(m_Frame, m_Width, m_Height);
        }

        public void PerformDigitalPTZ(_DigitalPTZConfiguration ptzConfiguration) { PTZ = ptzConfiguration; }
        public void PerformColorCorrection(_ColorCorrection colorCorrection) { ColorCorrection = colorCorrection; }
        public void SaveQuadPTZValues(ref _QuadModePTZValues quadValues) { }
        public void GetMouseWheel(int x, int y) { }
        public void IsZoomed(ref int bZoomed) { }

        public void DrawTxt(_TextProperty textProperty, ref ushort identity)
        {
            lock (m_Lock)
            {
                identity = ++m_LastTextID;
                m_Texts[identity] = textProperty;
            }
        }

        public void ModifyText(_TextProperty textProperty, ushort identity, ref bool bSuccess)
        {
            lock (m_Lock)
            {
                bSuccess = m_Texts.ContainsKey(identity);
                if (bSuccess)
                    m_Texts[identity] = textProperty;
            }
        }

        public void RemoveText(ushort identity, ref bool bSuccess)
        {
            lock (m_Lock)
                bSuccess = m_Texts.Remove(identity);
        }

        public void SetMaxFps(ushort nMaxFps) { }
        public void ChangeImmervisionMode(int mode) { }
        public void ShowText(int bShow) { TextShown = bShow != 0; }
        public void RenderTimeStamp(int bRender) { }
        public void MaintainAspectRatio(int aspectRatioType) { AspectRatio = aspectRatioType; }
        public void EnableDiangosticMode(int bEnable) { }
        public void EnableFpsControl(int bEnable) { }
        public void MuteAudio(int bMute) { Muted = bMute != 0; }
        public void SetVolume(int iVolume) { Volume = iVolume; }
        public string AnnotationSample { get; private set; }
        public void RendererAnnotationSample(string annotationXml, _enumAnnotationType annotationType) { AnnotationSample = annotationXml; }

        public void RenderVideoSample(byte[] frame, int width, int height, long timeStamp)
        {
            lock (m_Lock)
            {
                m_Frame = frame;
                m_Width = width;
                m_Height = height;
            }
        }

        // A 24-bit copy of a frame, freed by Cleanup.
        private class Frame : VMRFrame
        {
            private readonly _TRINITYBITMAPINFOHEADER m_Header;
            private IntPtr m_Bits;

            public Frame(byte[] frame, int width, int height)
            {
                m_Header.biSize = 40;
                m_Header.biWidth = width;
                m_Header.biHeight = height;
                m_Header.biPlanes = 1;
                m_Header.biBitCount = 24;
                m_Header.biSizeImage = (uint)frame.Length;
                m_Bits = Allocate(frame.Length);
                if (m_Bits != IntPtr.Zero)
                    Marshal.Copy(frame, 0, m_Bits, frame.Length);
            }

            public void GetImageHeader(ref _TRINITYBITMAPINFOHEADER header) { header = m_Header; }

            public void GetImageData(ref int bitmapPointer) { bitmapPointer = m_Bits.ToInt32(); }

            public void Cleanup()
            {
                if (m_Bits == IntPtr.Zero)
                    return;
                if (IntPtr.Size == 4)
                    Marshal.FreeHGlobal(m_Bits);
                else
                    munmap(m_Bits, (UIntPtr)m_Header.biSizeImage);
                m_Bits = IntPtr.Zero;
            }

            private static IntPtr Allocate(int size)
            {
                if (IntPtr.Size == 4)
                    return Marshal.AllocHGlobal(size);
                for (long hint = 0x10000000; hint < int.MaxValue; hint += 0x10000000)
                {
                    IntPtr bits = mmap(new IntPtr(hint), (UIntPtr)size, PROT_READ_WRITE, MAP_PRIVATE_ANONYMOUS, -1, IntPtr.Zero);
                    if (bits.ToInt64() > 0 && bits.ToInt64() + size < int.MaxValue)
                        return bits;
                    if (bits.ToInt64() != -1)
                        munmap(bits, (UIntPtr)size);
                }
                return IntPtr.Zero;
            }

            private const int PROT_READ_WRITE = 3, MAP_PRIVATE_ANONYMOUS = 0x22;

            [DllImport("libc")]
            private static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

            [DllImport("libc")]
            private static extern int munmap(IntPtr address, UIntPtr length);
        }
    }
}
