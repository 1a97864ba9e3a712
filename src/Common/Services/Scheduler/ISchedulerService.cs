/*
 * Supplies Rx schedulers for the main thread and the task pool.
 */
namespace Belnono.UI.Common.Services.Scheduler {
    using System.Reactive.Concurrency;

    public interface ISchedulerService {
        IScheduler Main { get; }
        IScheduler TaskPool { get; }
    }
}
