// Stand-in for the Trinity SDK's analytics contracts (Trinity.Runtime.Analytics), by which the
// library talks to an analytics server adapter (ActivEye).
using Trinity.Runtime.Types;

namespace Trinity.Runtime.Analytics
{
    public delegate void AnalyticDataHandler(string data);

    public enum ANALYTIC_TYPE { ANALYTIC_MAIN, ANALYTIC_EVENTMANAGER, ANALYTIC_ANNOTATIONMANAGER }

    public interface ITrinityAnalyticInitData
    {
        string Password { get; set; }
        string ServerHostName { get; set; }
        string UserID { get; set; }
        int ServerPort { get; set; }
        int CameraNumber { get; set; }
        bool ReceiveAlarmOnly { get; set; }
        bool ReceiveLiveVideo { get; set; }
        bool ReceiveLiveVideoWithTrackedObject { get; set; }
    }

    public class TrinityAnalyticInitData : ITrinityAnalyticInitData
    {
        public string Password { get; set; }
        public string ServerHostName { get; set; }
        public string UserID { get; set; }
        public int ServerPort { get; set; }
        public int CameraNumber { get; set; }
        public bool ReceiveAlarmOnly { get; set; }
        public bool ReceiveLiveVideo { get; set; }
        public bool ReceiveLiveVideoWithTrackedObject { get; set; }
    }

    public interface ITrinityAnalyticBase
    {
        TRESULT Initialize(ITrinityAnalyticInitData initData);
        ANALYTIC_TYPE Type { get; }
    }

    public interface ITrinityAnalyticMain
    {
        void Start();
        void Stop();
        void Cleanup();
        TRESULT GetInterface(ANALYTIC_TYPE type, out ITrinityAnalyticBase analyticInterface);
    }

    public interface ITrinityAnalyticEventMgr
    {
        TRESULT Register(AnalyticDataHandler handler);
        TRESULT Unregister(AnalyticDataHandler handler);
    }

    public interface ITrinityAnalyticAnnotationMgr
    {
        TRESULT Register(int cameraNumber, AnalyticDataHandler handler);
        TRESULT Unregister(int cameraNumber, AnalyticDataHandler handler);
    }
}
