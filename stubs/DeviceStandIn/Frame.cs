// Stand-in for a device's video frames: a small 24-bit picture (a gradient moved by its time stamp),
// as a device's stream hands to its sink, and the same picture as an ITrinityImage snapshot.
using System;
using System.Runtime.InteropServices;
using Trinity.Runtime.Rendering.Types;

namespace DeviceStandIn
{
    public static class Frame
    {
        public const int DefaultWidth = 32;
        public const int DefaultHeight = 24;

        public static byte[] Make(int width, int height, long timeStamp)
        {
            byte[] frame = new byte[width * height * 3];
            int shift = (int)((timeStamp / TimeSpan.TicksPerSecond) % 256);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < 3; c++)
                        frame[(y * width + x) * 3 + c] = (byte)(x * 8 + y * 4 + c * 64 + shift);
            return frame;
        }

        public static ITrinityImage ToImage(byte[] frame, int width, int height, string deviceType, string address, string videoSource, DateTime at)
        {
            TRINITY_BITMAPINFOHEADER header = new TRINITY_BITMAPINFOHEADER();
            header.biSize = 40;
            header.biWidth = width;
            header.biHeight = height;
            header.biPlanes = 1;
            header.biBitCount = 24;
            header.biSizeImage = (uint)frame.Length;
            TrinityImage image = new TrinityImage();
            GCHandle pin = GCHandle.Alloc(frame, GCHandleType.Pinned);
            try
            {
                if (!image.SetImageBitmap(header, pin.AddrOfPinnedObject()))
                    return null;
            }
            finally
            {
                pin.Free();
            }
            image.SetImageType(IMAGETYPE.IMAGETYPE_BITMAP);
            image.SetVideoSourceInfo(deviceType, address, videoSource, at);
            return image;
        }
    }
}
