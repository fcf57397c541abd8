/*
 * Adds a way to subscribe an ITrinityVideoSink for video, with the outcome reported as a TRESULT.
 */
using Trinity.Common.Types;
using Trinity.Common.Types.ErrorTypes;
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;

namespace Trinity.Services.RenderingManager
{
    public interface IRMRenderer4 : IRMRenderer, IRMRenderer2, IRMRenderer3
    {
        TRESULT SubscribeForVideo(ITrinityVideoSink objVideoSinkInterface);
    }
}
