/*
 * Supplies the Rx scheduler that reactive work is scheduled on.
 */
using System.Reactive.Concurrency;


namespace Caltevia.Manager.Mobile.Services
{
    public interface ISchedulerProvider
    {
        IScheduler Scheduler { get; }
    }
}
