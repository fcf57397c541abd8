/*
 * Runs a background thread that samples total processor load from a Windows performance counter
 * and raises the static PerformanceMonitoringEvent with a suggested frame rate. The thread is
 * started by the constructor but sits blocked on a ManualResetEvent until startPollingCpuLoad sets
 * it; endPollingCpuLoad resets it to pause sampling. Each sample compares the load with
 * m_cpuThreshold and steps m_SuggestedFps down, up, or holds it. Step sizes come from a learned
 * estimate of how much load one frame per second costs. SetAutoThrottlingParams changes the fields
 * the thread reads on its next pass.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Trinity.Services.RenderingManager
{
    public class RenderingLoadManager
    {
        private float m_cpuThreshold;
        private int m_SeedFps;
        private int m_SuggestedFps;
        private int m_SamplingIntervelInMilliSec;
        /// <summary>
        /// Width of the hold band below the threshold: with 80 and 10, a load from 70 up to 80
        /// keeps the current rate.
        /// </summary>
        private int m_SilenceBandwidth;
        public static event HandlerForCPUMonitoring PerformanceMonitoringEvent;
        private Thread m_ThreadForMonitoring;
        ManualResetEvent objManualResetEvent;

        private int m_MaxFps;
        private int m_MinFps;
        /// <summary>
        /// Caps how many frames per second one sample may add or remove.
        /// </summary>
        private int m_MaxStep;
        private int m_LastSuggestedFps;
        private int m_LastFpsChange;
        private float m_LastCpuLoad;
        /// <summary>
        /// Estimated load change per frame per second, learned from the last adjustment; starts at
        /// 1.
        /// </summary>
        private float m_CpuChangePerFps;
        PerformanceCounter PC = null;

        public RenderingLoadManager()
        {
            m_cpuThreshold = 80;
            m_SeedFps = 5;
            m_SuggestedFps = m_SeedFps;
            m_SamplingIntervelInMilliSec = 5000;
            m_SilenceBandwidth = 10;

            m_MaxFps = 30;
            m_MinFps = 1;
            m_MaxStep = 4;
            m_LastSuggestedFps = m_SeedFps;
            m_LastFpsChange = 0;
            m_LastCpuLoad = (float)50;
            m_CpuChangePerFps = (float)1;
           
            PC = new PerformanceCounter();
            PC.CategoryName = "Processor";
            PC.CounterName = "% Processor Time";
            PC.MachineName = ".";
            PC.InstanceName = "_Total";

            m_ThreadForMonitoring = new Thread(new ThreadStart(continuesMonitoring));
            // Created signaled then reset at once, so the thread starts paused and waits for
            // startPollingCpuLoad.
            objManualResetEvent = new ManualResetEvent(true);
            objManualResetEvent.Reset();
            
            m_ThreadForMonitoring.Start();
        }

        private void continuesMonitoring()
        {
            try
            {
                while (true)
                {
                    // Passes while the event is set. After a reset, a pass that is already past
                    // this point still finishes its sleep and one sample.
                    objManualResetEvent.WaitOne();
                    
                    Thread.Sleep(m_SamplingIntervelInMilliSec);
                    try
                    {
                        #region logic of autoThrottling
                        float cpuLoad = PC.NextValue();
                        float cpuDiff = Math.Abs(m_LastCpuLoad - cpuLoad);
                        // With no rate change last time there is nothing to divide by, so the
                        // previous estimate is kept.
                        if (m_LastFpsChange != 0)
                        {
                            m_CpuChangePerFps = cpuDiff / m_LastFpsChange;
                        }

                        float cpuDelta = Math.Abs(cpuLoad - m_cpuThreshold);

                        
                        float optimalFps = 0;
                        // A slope of 0.2 or less would give an oversized step, so a fixed step of
                        // 2 is used instead.
                        if (m_CpuChangePerFps > .2)
                        {
                            optimalFps = cpuDelta / m_CpuChangePerFps;
                        }
                        else
                        {
                            optimalFps = 2;
                        }
                        

                        // Example: threshold 80, last load 50, slope 1, load 90 gives 10 / 1 = 10,
                        // capped to 4. The rate drops from 5 to 1.
                        if (optimalFps > m_MaxStep)
                        {
                            optimalFps = m_MaxStep;
                        }
                        else if (optimalFps < m_MinFps)
                        {
                            optimalFps = m_MinFps;
                        }

                        // Rounds to the nearest integer, with halves going to the even value.
                        // Example: the next load of 60 gives slope 30 / 4 = 7.5 and 20 / 7.5 =
                        // 2.67, so the step is 3 and the rate rises from 1 to 4.
                        int fpsDelta = Convert.ToInt32(optimalFps);

                        if (cpuLoad > m_cpuThreshold)
                        {
                            //yes reduce FPS
                            m_SuggestedFps = m_SuggestedFps - fpsDelta;
                            if (m_SuggestedFps < m_MinFps)
                            {
                                m_SuggestedFps = m_MinFps;
                            }
                            if (PerformanceMonitoringEvent != null)
                            {
                                PerformanceMonitoringEvent(cpuLoad,
                                    m_SuggestedFps);
                            }
                        }
                        else if (cpuLoad < m_cpuThreshold - m_SilenceBandwidth)
                        {
                            //We can  increase FPS
                            m_SuggestedFps = m_SuggestedFps + fpsDelta;

                            // Raising the rate stops at m_MaxFps; lowering it stops at m_MinFps,
                            // so the rate stays within 1 to 30.
                            if (m_SuggestedFps > m_MaxFps)
                            {
                                m_SuggestedFps = m_MaxFps;
                            }
                            
                            if (PerformanceMonitoringEvent != null)
                            {
                                PerformanceMonitoringEvent(cpuLoad,
                                    m_SuggestedFps);
                            }
                        }
                        else
                        {
                            //in 10 per cent of cpu threshold maintain current fps
                            m_SuggestedFps = m_LastSuggestedFps;
                        }
                        // Saved for the next sample's slope estimate. In the hold band this is 0,
                        // so the slope stays unchanged.
                        m_LastFpsChange = Math.Abs(m_LastSuggestedFps - m_SuggestedFps);
                        m_LastSuggestedFps = m_SuggestedFps;
                        m_LastCpuLoad = cpuLoad;
                        #endregion
                    }
                    catch (Exception)
                    {
                        Trace.Write("Trinity.Services.RenderingManager::RenderingLoadManager = exception in logCPULoad");
                    }
                }
            }
            catch (Exception)
            {
                Trace.Write("Trinity.Services.RenderingManager::RenderingLoadManager = exception in logCPULoad");
            }
        }

        public void startPollingCpuLoad()
        {
            try
            {
                // Restarts from the seed rate, so a seed set by SetAutoThrottlingParams takes
                // effect here.
                m_SuggestedFps = m_SeedFps;
                m_LastSuggestedFps = m_SeedFps;
                Trace.Write("Trinity.Services.RenderingManager::RenderingLoadManager ####Autothrottling Started");
                objManualResetEvent.Set();
                // The first read of a rate counter has no earlier sample to compare with, so this
                // read gives the thread's first sample a baseline.
                PC.NextValue();
            }
            catch (Exception e)
            {
                Trace.Write("Trinity.Services.RenderingManager::RenderingLoadManager = exception in startPollingCpuLoad" + e.Message);
            }
        }
        public void endPollingCpuLoad()
        {
            try
            {
                Trace.Write("Trinity.Services.RenderingManager::RenderingLoadManager ####Autothrottling Stopped");
                objManualResetEvent.Reset();
            }
            catch (Exception e)
            {
                Trace.Write("Trinity.Services.RenderingManager::RenderingLoadManager = exception in endPollingCpuLoad" + e.Message);
            }
        }

        public void SetAutoThrottlingParams(int CpuThreshold,
            int SeedFps, int SamplingDelay)
        {
            try
            {
                // The threshold and interval take effect on the thread's next pass; the seed waits
                // for the next start.
                m_cpuThreshold = CpuThreshold;
                m_SeedFps = SeedFps;
                m_SamplingIntervelInMilliSec = SamplingDelay;
            }
            catch (Exception e)
            {
                Trace.Write("Trinity.Services.RenderingManager::RenderingLoadManager = exception in endPollingCpuLoad" + e.Message);
            }
        }

        public void Cleanup()
        {
            try
            {
                if (m_ThreadForMonitoring != null)
                {
                    // Stops the sampling thread before the counter and event it uses are disposed
                    // and closed.
                    m_ThreadForMonitoring.Abort();
                    m_ThreadForMonitoring = null;
                }
                PC.Dispose();
                objManualResetEvent.Close();
            }
            catch (Exception e)
            {
                Trace.Write("Trinity.Services.RenderingManager::RenderingLoadManager = exception in endPollingCpuLoad" + e.Message);
            }
        }
    }
}
