// Replacement for FluentScheduler's JobManager: starts the schedules of a registry on timers.
using System;
using System.Collections.Generic;
using System.Threading;

namespace FluentScheduler
{
    /// <summary>Runs the jobs of registries on their intervals, each run on a thread-pool thread with a new job instance.</summary>
    public static class JobManager
    {
        private static readonly List<Timer> Timers = new List<Timer>();

        /// <summary>
        /// Starts every schedule of <paramref name="registry"/>: its job runs each interval, the first time
        /// one interval from now. A run does not start while the previous run of the same schedule is going
        /// on; an exception from a job ends that run only.
        /// </summary>
        public static void Initialize(Registry registry)
        {
            if (registry == null)
                throw new ArgumentNullException(nameof(registry));
            lock (Timers)
            {
                foreach (var schedule in registry.Schedules)
                {
                    if (schedule.Interval <= TimeSpan.Zero)
                        continue;
                    int running = 0;
                    var s = schedule;
                    Timers.Add(new Timer(_ =>
                    {
                        if (Interlocked.Exchange(ref running, 1) == 1)
                            return;
                        try
                        {
                            s.CreateJob().Execute();
                        }
                        catch (Exception)
                        {
                            // A failed run leaves the schedule running.
                        }
                        finally
                        {
                            Volatile.Write(ref running, 0);
                        }
                    }, null, s.Interval, s.Interval));
                }
            }
        }
    }
}
