// Stand-in for ActivEyeAnalyticAdapter.ActivEyeImplementation, the COM adapter to an ActivEye
// analytics server. No server is contacted: it accepts the calls so the library's code can run.
using Trinity.Runtime.Analytics;
using Trinity.Runtime.Types;

namespace ActivEyeAnalyticAdapter
{
    public class ActivEyeImplementation : ITrinityAnalyticMain, ITrinityAnalyticBase, ITrinityAnalyticEventMgr, ITrinityAnalyticAnnotationMgr
    {
        public ANALYTIC_TYPE Type { get { return ANALYTIC_TYPE.ANALYTIC_MAIN; } }

        public TRESULT Initialize(ITrinityAnalyticInitData initData)
        {
            return TRESULT.S_OK;
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Cleanup()
        {
        }

        public TRESULT GetInterface(ANALYTIC_TYPE type, out ITrinityAnalyticBase analyticInterface)
        {
            analyticInterface = this;
            return TRESULT.S_OK;
        }

        public TRESULT Register(AnalyticDataHandler handler)
        {
            return TRESULT.S_OK;
        }

        public TRESULT Unregister(AnalyticDataHandler handler)
        {
            return TRESULT.S_OK;
        }

        public TRESULT Register(int cameraNumber, AnalyticDataHandler handler)
        {
            return TRESULT.S_OK;
        }

        public TRESULT Unregister(int cameraNumber, AnalyticDataHandler handler)
        {
            return TRESULT.S_OK;
        }
    }
}
