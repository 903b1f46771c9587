// Stand-in for FluentScheduler's JobManager (the FluentScheduler package, which no registry serves here):
// starts the jobs of registries and added jobs on timers, removes jobs by name, and reports a job's exception through JobException.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FluentScheduler
{
    public static class JobManager
    {
        private static readonly object s_lock = new object();
        private static readonly List<Schedule> s_pending = new List<Schedule>();
        private static readonly List<Schedule> s_running = new List<Schedule>();
        private static bool s_initialized;

        /// <summary>
        /// Raised when a scheduled job throws.
        /// </summary>
        public static event Action<JobExceptionInfo> JobException;

        /// <summary>
        /// Starts the jobs of the given registries, the jobs added so far and any job added from now on.
        /// </summary>
        public static void Initialize(params Registry[] registries)
        {
            lock (s_lock)
            {
                s_initialized = true;
                s_pending.AddRange(registries.SelectMany(registry => registry.Schedules));
                s_pending.ForEach(Start);
                s_pending.Clear();
            }
        }

        /// <summary>
        /// Adds a job; it starts at once when the manager is initialized, else with Initialize.
        /// </summary>
        public static void AddJob(Action job, Action<Schedule> schedule)
        {
            ArgumentNullException.ThrowIfNull(job);
            ArgumentNullException.ThrowIfNull(schedule);

            var jobSchedule = new Schedule(job);
            schedule(jobSchedule);

            lock (s_lock)
            {
                if (s_initialized)
                {
                    Start(jobSchedule);
                }
                else
                {
                    s_pending.Add(jobSchedule);
                }
            }
        }

        /// <summary>
        /// Removes the jobs of the given name: they run no more, though a run already going on ends as usual.
        /// </summary>
        public static void RemoveJob(string name)
        {
            lock (s_lock)
            {
                s_running.FindAll(schedule => schedule.Name == name).ForEach(schedule => schedule.Stop());
                s_running.RemoveAll(schedule => schedule.Name == name);
                s_pending.RemoveAll(schedule => schedule.Name == name);
            }
        }

        /// <summary>
        /// Stops every running job.
        /// </summary>
        public static void Stop()
        {
            lock (s_lock)
            {
                s_running.ForEach(schedule => schedule.Stop());
                s_running.Clear();
                s_initialized = false;
            }
        }

        private static void Start(Schedule schedule)
        {
            s_running.Add(schedule);
            schedule.Start();
        }

        internal static void OnJobException(Schedule schedule, Exception exception)
        {
            JobException?.Invoke(new JobExceptionInfo { Name = schedule.Name, Exception = exception });
        }
    }
}
