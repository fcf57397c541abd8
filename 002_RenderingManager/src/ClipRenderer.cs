using TrinityDirectXClipAdaptorLib;

namespace Trinity.Services.RenderingManager
{
    // Clip renderer that plays a clip through TrinityDirectXClipAdaptorLib's DirectX adaptor;
    // everything else is CustomClipRenderer's.
    class ClipRenderer : CustomClipRenderer
    {
        /// <summary>
        /// Only the adaptor differs; renderer and manager IDs pass to the base unchanged.
        /// </summary>
        public ClipRenderer(uint RendererID, uint ClipMgrID)
            : base(RendererID, ClipMgrID, new DirectXClipAdaptorClass())
        {
        }
    }
}
