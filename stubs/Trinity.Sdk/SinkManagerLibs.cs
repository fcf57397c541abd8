// Stand-in for the COM interop libraries TrinityGenericSinkManagerLib (a sink manager that hands
// raw video packets to the caller) and TrinityServicesAnalyticsSinkManagerLib. The creatable
// SinkManagerClass is in SinkManagerClass.cs.
namespace TrinityGenericSinkManagerLib
{
    public delegate void OnPacketReceivedEventHandler(long imageDataPtr, long timeStamp, int imageHeight, int imageWidth);

    public interface SinkManager
    {
        void GetRenderingObjects(ref object streamSink, ref object renderingInitializer);
        event OnPacketReceivedEventHandler OnPacketReceived;
    }
}

namespace TrinityServicesAnalyticsSinkManagerLib
{
    public interface TrinityAnalyticsSinkManager
    {
    }
}
