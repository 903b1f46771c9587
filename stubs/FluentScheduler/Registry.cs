// Stand-in for FluentScheduler's Registry (the FluentScheduler package, which no registry serves here):
// a set of job schedules that JobManager.Initialize starts.
using System;
using System.Collections.Generic;

namespace FluentScheduler
{
    public class Registry
    {
        internal List<Schedule> Schedules { get; } = new List<Schedule>();

        /// <summary>
        /// Schedules a job; the calls that follow say when it runs.
        /// </summary>
        public Schedule Schedule(Action job)
        {
            ArgumentNullException.ThrowIfNull(job);

            var schedule = new Schedule(job);
            Schedules.Add(schedule);
            return schedule;
        }
    }
}
