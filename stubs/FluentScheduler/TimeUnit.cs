// Stand-in for FluentScheduler's TimeUnit (the FluentScheduler package, which no registry serves here):
// the unit of a schedule's interval.
using System;

namespace FluentScheduler
{
    public class TimeUnit
    {
        private readonly Schedule _schedule;
        private readonly int _interval;

        internal TimeUnit(Schedule schedule, int interval)
        {
            _schedule = schedule;
            _interval = interval;
        }

        public void Seconds()
        {
            _schedule.Interval = TimeSpan.FromSeconds(_interval);
        }

        public void Minutes()
        {
            _schedule.Interval = TimeSpan.FromMinutes(_interval);
        }

        public void Hours()
        {
            _schedule.Interval = TimeSpan.FromHours(_interval);
        }
    }
}
