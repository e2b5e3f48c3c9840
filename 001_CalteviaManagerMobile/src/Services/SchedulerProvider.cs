/*
 * Supplies the default Rx scheduler, which runs work on background threads.
 */
using System.Reactive.Concurrency;

namespace Caltevia.Manager.Mobile.Services
{
    public class SchedulerProvider : ISchedulerProvider
    {
        public IScheduler Scheduler => System.Reactive.Concurrency.Scheduler.Default;
    }
}
