// Replacement for FluentScheduler's Registry: the schedules (job type and interval) that a subclass declares in its constructor.
using System;
using System.Collections.Generic;

namespace FluentScheduler
{
    /// <summary>
    /// Holds schedules declared with Schedule&lt;T&gt;().ToRunEvery(n).Hours(); JobManager.Initialize starts them.
    /// </summary>
    public class Registry
    {
        internal List<Schedule> Schedules { get; } = new List<Schedule>();

        /// <summary>Schedules job T; its interval is set by ToRunEvery(n) and the unit that follows.</summary>
        public Schedule Schedule<T>() where T : IJob, new()
        {
            var schedule = new Schedule(() => new T());
            Schedules.Add(schedule);
            return schedule;
        }
    }

    /// <summary>One job type and the interval it runs on.</summary>
    public class Schedule
    {
        internal Schedule(Func<IJob> createJob)
        {
            CreateJob = createJob;
        }

        internal Func<IJob> CreateJob { get; }

        /// <summary>The interval; zero until a unit is chosen, and a schedule without one never runs.</summary>
        internal TimeSpan Interval { get; set; }

        public TimeUnit ToRunEvery(int interval)
        {
            if (interval <= 0)
                throw new ArgumentOutOfRangeException(nameof(interval), "The interval must be positive.");
            return new TimeUnit(this, interval);
        }
    }

    /// <summary>The unit of a schedule's interval.</summary>
    public class TimeUnit
    {
        private readonly Schedule schedule;
        private readonly int count;

        internal TimeUnit(Schedule schedule, int count)
        {
            this.schedule = schedule;
            this.count = count;
        }

        /// <summary>Runs the job every n hours, the first time n hours after JobManager.Initialize.</summary>
        public void Hours()
        {
            schedule.Interval = TimeSpan.FromHours(count);
        }
    }
}
