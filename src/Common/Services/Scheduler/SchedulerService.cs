/*
 * Wraps ReactiveUI's main-thread and task-pool schedulers with LogExceptions once, at
 * construction, and exposes the wrapped instances.
 */
using ReactiveUI;
using System.Reactive.Concurrency;

namespace Belnono.UI.Common.Services.Scheduler
{
    public sealed class SchedulerService : ISchedulerService
    {
        public SchedulerService()
        {
            Main = RxApp.MainThreadScheduler.LogExceptions();
            TaskPool = RxApp.TaskpoolScheduler.LogExceptions();
        }

        public IScheduler Main { get; }

        public IScheduler TaskPool { get; }
    }
}
