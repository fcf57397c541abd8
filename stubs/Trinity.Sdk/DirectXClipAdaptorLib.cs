// Stand-in for the COM interop library TrinityDirectXClipAdaptorLib (the DirectX clip player):
// its event type; its structs are in Trinity.Runtime.Rendering.Types, the creatable adaptor is in
// DirectXClipAdaptorClass.cs.
namespace TrinityDirectXClipAdaptorLib
{
    public enum _ClipRenderEventType { eEVENT_CLIP_PLAY_REACHED_END }
}
