// Stand-in for a custom clip renderer plug-in (ICustomClipRenderer), loaded by the library by assembly
// path and class name. A renderer is not rebuilt: it plays like the SDK's DirectX clip adaptor stand-in
// it derives from (the clip file named in the clipFileFullPath element of its init XML, one second of
// clip per frame of the device's picture size, 32x24 24-bit; the state set on it kept;
// EVENTID_CLIP_PLAYBACK_ENDED through OnClipRendererEvent at the end) and also gives the current frame.
using System;
using System.IO;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;
using TrinityDirectXClipAdaptorLib;

namespace DeviceStandIn
{
    public class CustomClipRenderer : DirectXClipAdaptorClass
    {
        // The frame of the current second: the clip file ends with one frame a second.
        public override TRESULT GetCurrentFrame(out ITrinityImage image)
        {
            byte[] frame = new byte[FrameBytes];
            using (FileStream file = File.OpenRead(ClipFile))
            {
                file.Seek(Math.Max(0, file.Length - (Duration - Math.Min((long)Position, Duration - 1)) * FrameBytes), SeekOrigin.Begin);
                file.Read(frame, 0, FrameBytes);
            }
            image = Frame.ToImage(frame, Frame.DefaultWidth, Frame.DefaultHeight, "Clip", ClipFile, null, DateTime.Now);
            return TRESULT.TR_OK;
        }
    }
}
