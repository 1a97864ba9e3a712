/*
 * Static copies of both schedulers from an ISchedulerService. Main and TaskPool stay null until
 * Initialize runs, and a second call replaces them.
 */
using System.Reactive.Concurrency;

namespace Belnono.UI.Common.Services.Scheduler
{
    public static class Schedulers
    {
        public static IScheduler Main { get; private set; }
        public static IScheduler TaskPool { get; private set; }

        public static void Initialize(ISchedulerService schedulerService)
        {
            Main = schedulerService.Main;
            TaskPool = schedulerService.TaskPool;
        }
    }
}
