// Stand-in for FluentScheduler's Schedule (the FluentScheduler package, which no registry serves here):
// one job run on a timer, every interval, first at once or after one interval, optionally never twice at a time.
using System;
using System.Threading;

namespace FluentScheduler
{
    public class Schedule
    {
        private readonly Action _job;
        private Timer _timer;
        private int _running;

        internal Schedule(Action job)
        {
            _job = job;
        }

        public string Name { get; private set; }

        internal bool RunNow { get; private set; }

        internal bool Reentrant { get; private set; } = true;

        internal TimeSpan Interval { get; set; }

        public Schedule WithName(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>
        /// Skips a run while the previous one still goes on.
        /// </summary>
        public Schedule NonReentrant()
        {
            Reentrant = false;
            return this;
        }

        public Schedule ToRunNow()
        {
            RunNow = true;
            return this;
        }

        public TimeUnit ToRunEvery(int interval)
        {
            return new TimeUnit(this, interval);
        }

        public TimeUnit AndEvery(int interval)
        {
            return new TimeUnit(this, interval);
        }

        internal void Start()
        {
            var period = Interval > TimeSpan.Zero ? Interval : Timeout.InfiniteTimeSpan;
            _timer = new Timer(_ => Run(), null, RunNow ? TimeSpan.Zero : period, period);
        }

        internal void Stop()
        {
            _timer?.Dispose();
        }

        private void Run()
        {
            if (Interlocked.Exchange(ref _running, 1) == 1 && !Reentrant)
            {
                return;
            }

            try
            {
                _job();
            }
            catch (Exception exception)
            {
                JobManager.OnJobException(this, exception);
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }
        }
    }
}
