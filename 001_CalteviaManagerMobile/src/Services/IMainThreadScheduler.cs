using System.Reactive.Concurrency;

namespace Caltevia.Manager.Mobile.Services
{
    /// <summary>
    /// The platform's scheduler that runs work on the UI thread, registered in the DependencyService.
    /// </summary>
    public interface IMainThreadScheduler : IScheduler
    {
    }
}
