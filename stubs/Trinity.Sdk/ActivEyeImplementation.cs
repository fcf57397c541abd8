// Stand-in for ActivEyeAnalyticAdapter.ActivEyeImplementation, the COM adapter to an ActivEye analytics
// server. An analytics server is not rebuilt and none is contacted: Initialize takes the server host,
// port, user, (decrypted) password and camera number it is given (kept in InitData); while started it
// tracks one object for that camera, a box moving across the picture, and hands one annotation a frame
// (10 a second) to the handlers registered for the camera on its annotation manager. Stop ends them.
// Its event manager raises no alarms. Initialized adapters are listed in Instances until Cleanup.
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Trinity.Runtime.Analytics;
using Trinity.Runtime.Types;

namespace ActivEyeAnalyticAdapter
{
    public class ActivEyeImplementation : ITrinityAnalyticMain, ITrinityAnalyticBase, ITrinityAnalyticEventMgr, ITrinityAnalyticAnnotationMgr
    {
        private const int FramePeriodMs = 100;
        private static readonly List<ActivEyeImplementation> s_Instances = new List<ActivEyeImplementation>();
        private readonly object m_Lock = new object();
        private readonly Dictionary<int, AnalyticDataHandler> m_AnnotationHandlers = new Dictionary<int, AnalyticDataHandler>();
        private Timer m_Timer;
        private long m_Frame;

        public ITrinityAnalyticInitData InitData { get; private set; }
        public bool Running { get; private set; }

        public static ActivEyeImplementation[] Instances
        {
            get { lock (s_Instances) return s_Instances.ToArray(); }
        }

        public ANALYTIC_TYPE Type { get { return ANALYTIC_TYPE.ANALYTIC_MAIN; } }

        public TRESULT Initialize(ITrinityAnalyticInitData initData)
        {
            if (initData == null || string.IsNullOrEmpty(initData.ServerHostName))
                return TRESULT.E_INVALIDARG;
            InitData = initData;
            lock (s_Instances)
                s_Instances.Add(this);
            return TRESULT.S_OK;
        }

        public void Start()
        {
            lock (m_Lock)
            {
                if (InitData == null || Running)
                    return;
                Running = true;
                m_Timer = new Timer(Track, null, FramePeriodMs, FramePeriodMs);
            }
        }

        public void Stop()
        {
            lock (m_Lock)
            {
                Running = false;
                if (m_Timer != null)
                    m_Timer.Dispose();
                m_Timer = null;
            }
        }

        // One frame: the box moves a tenth of the picture's width to the right, wrapping around.
        private void Track(object state)
        {
            lock (m_Lock)
            {
                AnalyticDataHandler handler;
                if (!Running || !m_AnnotationHandlers.TryGetValue(InitData.CameraNumber, out handler) || handler == null)
                    return;
                m_Frame++;
                double left = (m_Frame % 9) / 10.0;
                handler(string.Format(CultureInfo.InvariantCulture,
                    "<Annotation CameraNumber=\"{0}\" Frame=\"{1}\"><Box Left=\"{2}\" Top=\"0.4\" Right=\"{3}\" Bottom=\"0.6\" /></Annotation>",
                    InitData.CameraNumber, m_Frame, left, left + 0.2));
            }
        }

        public void Cleanup()
        {
            Stop();
            lock (m_Lock)
                m_AnnotationHandlers.Clear();
            lock (s_Instances)
                s_Instances.Remove(this);
        }

        public TRESULT GetInterface(ANALYTIC_TYPE type, out ITrinityAnalyticBase analyticInterface)
        {
            analyticInterface = this;
            return TRESULT.S_OK;
        }

        // Alarms come from a server's rules; none is run here.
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
            lock (m_Lock)
            {
                AnalyticDataHandler handlers;
                m_AnnotationHandlers.TryGetValue(cameraNumber, out handlers);
                m_AnnotationHandlers[cameraNumber] = handlers + handler;
            }
            return TRESULT.S_OK;
        }

        public TRESULT Unregister(int cameraNumber, AnalyticDataHandler handler)
        {
            lock (m_Lock)
            {
                AnalyticDataHandler handlers;
                if (m_AnnotationHandlers.TryGetValue(cameraNumber, out handlers))
                    m_AnnotationHandlers[cameraNumber] = handlers - handler;
            }
            return TRESULT.S_OK;
        }
    }
}
