namespace Dratavo.DorriRo.Framework.RestApi.Timer
{
    using System;
    using System.Threading;

    /// <summary>
    /// Timer wrapper for unit testing
    /// </summary>
    public class TimerWrapper : ITimer
    {
        private Timer systemTimer;

        /// <summary>
        /// finalizer, releases unmanaged resources (unmanaged objects).
        /// </summary>
        ~TimerWrapper()
        {
            // It calls the Dispose(bool disposing) method below.
            Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether the timer is registered
        /// </summary>
        public bool IsRegistered { get; private set; }

        /// <summary>
        /// Creates the system timer, replacing any timer that was registered before.
        /// </summary>
        /// <param name="callback">callback delegate of timer</param>
        /// <param name="state">system timer state</param>
        /// <param name="dueTime">The amount of time to delay before callback is invoked, in milliseconds. Specify System.Threading.Timeout.Infinite
        /// to prevent the timer from  starting. Specify zero (0) to start the timer immediately.</param>
        /// <param name="period">The time interval between invocations of callback, in milliseconds. Specify System.Threading.Timeout.Infinite
        /// to disable periodic signaling</param>
        public void RegisterTimer(TimerCallback callback, object state, long dueTime, long period)
        {
            this.IsRegistered = true;
            if (this.systemTimer != null)
            {
                this.systemTimer.Dispose();
                this.systemTimer = null;
            }
            this.systemTimer = new Timer(callback, state, dueTime, period);
        }

        /// <summary>
        /// Changes the start time and the interval between method invocations for a timer, using
        ///     64-bit signed integers to measure time intervals.
        /// </summary>
        /// <param name="dueTime">The amount of time to delay before the invoking the callback method specified when the Timer
        /// was constructed, in milliseconds. Specify System.Threading.Timeout.Infinite
        /// to prevent the timer from  restarting. Specify zero (0) to restart the timer
        /// immediately.</param>
        /// <param name="period">The time interval between invocations of the callback method specified when the Timer
        /// was constructed, in milliseconds. Specify System.Threading.Timeout.Infinite
        /// to disable periodic signaling</param>
        public bool Change(long dueTime, long period)
        {
            if (this.systemTimer == null)
            {
                throw new InvalidOperationException();
            }
            return this.systemTimer.Change(dueTime, period);
        }

        /// <summary>
        /// Releases all resources used by the System.Threading.Timer.
        /// </summary> 
        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources used.
            Dispose(true);

            // Tell the garbage collector not to call the finalizer.
            // All resources are now properly disposed.
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Release system timer
        /// </summary>
        /// <param name="disposing">If true, managed resources should be disposed; 
        /// otherwise, only unmanaged resources should be released.</param>        
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if(this.systemTimer != null)
                {
                    this.systemTimer.Dispose(); 
                }
            }
            this.IsRegistered = false;
            this.systemTimer = null;
        }
    }   
}
