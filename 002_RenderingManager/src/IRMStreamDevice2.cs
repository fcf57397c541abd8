/*
 * Overloads four read queries of IRMStreamDevice with a leading trinityDeviceRendererParams
 * string. Capabilities, timeline data, snapshots and periodic snapshots keep their same ref
 * outputs.
 */
using Trinity.Runtime.Rendering;
using Trinity.Runtime.Rendering.Types;
using Trinity.Runtime.Types;

namespace Trinity.Services.RenderingManager
{
    public interface IRMStreamDevice2 : IRMStreamDevice
    {
        TRESULT GetCapabilities(string trinityDeviceRendererParams, ref string strCapabilities);
        TRESULT GetTimelineData(string trinityDeviceRendererParams, string timelineDataCriteria, ref string timelineResult);
        TRESULT GetSnapshots(string trinityDeviceRendererParams, string snapshotParameters, ref ITrinityImage[] imageArray);
        TRESULT GetPeriodicSnapshots(string trinityDeviceRendererParams, string snapshotParameters, ref ITrinityImage[] imageArray);

    }
}
