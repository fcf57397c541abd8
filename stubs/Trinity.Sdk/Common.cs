// Stand-in for the Trinity SDK's Trinity.Common and Trinity.Common.Types (renderer text, PTZ and
// annotation option types).
namespace Trinity.Common
{
    // The viewer's configuration service; handed in by the caller, stored only.
    public interface IViewerSDKFactory
    {
    }
}

namespace Trinity.Common.Types
{
    public enum enumPTZOperation { CD_PTZ_NORMALRECT, eZOOM = CD_PTZ_NORMALRECT }

    public struct rect
    {
        public float left;
        public float top;
        public float right;
        public float bottom;
    }

    public class DigitalPTZConfiguration
    {
        public enumPTZOperation ptzOperation;
        public rect normalizedRect;
        public int nSpeed;
    }

    public class TextProperty
    {
        public int Color;
        public int FontSize;
        public int FontStyle;
        public int PosX;
        public int PosY;
        public int eGdiObject;
        public int eGeomType;
        public bool bShow;
        public bool bFill;
        public string Fontname;
        public string Text;
        public uint eTextDefinition;
        public rect rRect;
    }

    public class AnnotationOSDOption
    {
        public bool EnableAnnotation;
    }
}

// Namespaces the library imports without using a type from them; a namespace exists only with a type in it.
namespace Trinity.Common.Types.ExceptionTypes { internal static class NamespaceMarker { } }
namespace Trinity.Common.Configuration { internal static class NamespaceMarker { } }
namespace Trinity.Runtime { internal static class NamespaceMarker { } }
namespace Trinity.Runtime.Core { internal static class NamespaceMarker { } }
namespace Trinity.Runtime.Rendering.Utilities { internal static class NamespaceMarker { } }
namespace Trinity.ServiceAgent { internal static class NamespaceMarker { } }
namespace Trinity.ServiceAgent.Types { internal static class NamespaceMarker { } }
namespace Trinity.Interop.AbstractObjects { internal static class NamespaceMarker { } }
namespace Trinity.Utilities.Threading { internal static class NamespaceMarker { } }
namespace Trinity.Utilities.Diagnostics { internal static class NamespaceMarker { } }
namespace TrinityRenderingAdapter { internal static class NamespaceMarker { } }
namespace Trinity.Runtime.Configuration
{
    public interface IPhysicalDeviceTypeList { }
    public interface IAssemblyList { }
}
