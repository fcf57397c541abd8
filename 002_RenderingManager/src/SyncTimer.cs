/*
 * Wraps a System.Timers.Timer. Initialize sets interval and auto-reset and adds the handler
 * without starting it. Start clears a lock-guarded cancel flag and starts the timer, and Stop
 * pauses it. CleanUp stops and disposes the inner timer and nulls it, so later calls on the same
 * instance throw NullReferenceException.
 */
using System.Timers;
using System.Threading;

namespace Trinity.Services.RenderingManager
{
    internal class SyncTimer 
    {
        bool CancelElaspedEvt = false;
        private System.Timers.Timer ExecuteTimer = new System.Timers.Timer();
        private object LockState = new object();

        /// <summary>
        /// The handler is added with +=, so calling Initialize twice makes each tick run the
        /// handler twice.
        /// </summary>
        public void Initialize(double interval, bool autoSet, ElapsedEventHandler tickHandler)
        {
            ExecuteTimer.Interval = interval;
            ExecuteTimer.AutoReset = autoSet;
            ExecuteTimer.Elapsed += tickHandler;
        }

        /// <summary>
        /// Reads and writes go through LockState. In this class only Start writes it, resetting it
        /// to false.
        /// </summary>
        public bool CancelElaspedState
        {
            get
            {
                lock (LockState)
                {
                    return CancelElaspedEvt;
                }
            }
            set
            {
                lock (LockState)
                {
                    CancelElaspedEvt = value;
                }
            }
        }

        public void Stop()
        {
            ExecuteTimer.Stop();
        }

        public void Start()
        {
            CancelElaspedState = false;
            ExecuteTimer.Start();
        }

        public void CleanUp()
        {
            ExecuteTimer.Stop();
            ExecuteTimer.Dispose();
            ExecuteTimer = null;
        }
    }
}
