// Stand-in for the COM interop library TrinityDirectXClipAdaptorLib (the DirectX clip player):
// its event type and structs (same shapes as TrinityRenderingAdapterLib's). The creatable adaptor is in DirectXClipAdaptorClass.cs.
using Trinity.Common.Types;

namespace TrinityDirectXClipAdaptorLib
{
    public enum _ClipRenderEventType { eEVENT_CLIP_PLAY_REACHED_END }

    public struct _NormalizedRect
    {
        public float fLeft;
        public float fTop;
        public float fWidth;
        public float fHeight;
    }

    public struct _DigitalPTZConfiguration
    {
        public enumPTZOperation ptzOperation;
        public _NormalizedRect normalizedRect;
        public int nSpeed;
    }

    public struct _ColorCorrection
    {
        public int bBlur, bSharpness, bDeinterlacingFlag, bEnable, bReset;
        public float nBrightness, nContrast, nSaturation, nHue;
        public int nDeinterOption;
        public _NormalizedRect RoiRect;
    }

    public struct _TextProperty
    {
        public int Color;
        public short DisplayFlag;
        public string Fontname;
        public int FontSize;
        public int PosX;
        public int PosY;
        public string Text;
        public int FontStyle;
        public uint Identity;
        public short bFill;
        public int eGdiObject;
        public int eGeomType;
        public _NormalizedRect rRect;
    }
}
