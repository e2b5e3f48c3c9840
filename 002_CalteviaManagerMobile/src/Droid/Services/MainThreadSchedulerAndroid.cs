using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Android.OS;
using Caltevia.Manager.Mobile.Services;
using Splat;
using Xamarin.Essentials;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    /// <summary>
    /// Rx scheduler that runs work on the Android main looper by posting to a Handler.
    /// </summary>
    public class MainThreadSchedulerAndroid : IMainThreadScheduler, IScheduler, IEnableLogger
    {
        readonly Handler _handler;

        /// <summary>
        /// Holds -1 when the main looper or its thread is unavailable.
        /// </summary>
        readonly long _looperId;

        public MainThreadSchedulerAndroid()
            : this(new Handler(Looper.MainLooper), Looper.MainLooper?.Thread?.Id)
        {
        }

        MainThreadSchedulerAndroid(Handler handler, long? threadIdAssociatedWithHandler)
        {
            _handler = handler;
            _looperId = threadIdAssociatedWithHandler ?? -1L;
        }

        public DateTimeOffset Now => DateTimeOffset.Now;

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            // Disposing before the post runs sets this flag, so the action is skipped. The post
            // stays queued and simply returns. Disposing afterwards disposes whatever the action
            // returned.
            var isCancelled = false;
            var innerDisp = new SerialDisposable { Disposable = Disposable.Empty };

            _handler.Post(() =>
            {
                if (isCancelled)
                {
                    return;
                }

                innerDisp.Disposable = action(this, state);
            });

            return new CompositeDisposable(
                Disposable.Create(() => isCancelled = true),
                innerDisp);
        }

        /// <summary>
        /// Schedules an action on Android's UI-bound main thread runloop.
        /// </summary>
        /// <typeparam name="TState">The state type of the scheduler action.</typeparam>
        /// <param name="state">State which is passed and available in the action.</param>
        /// <param name="dueTime">Time-delay before this action is supposed to start. Note that
        /// this time can further be delayed if calculations are still going on
        /// in the Looper.</param>
        /// <param name="action">Action you want to get called with the provided state.</param>
        /// <returns>A cancellation action.</returns>
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var isCancelled = false;
            var innerDisp = new SerialDisposable { Disposable = Disposable.Empty };

            // The delay is truncated to whole milliseconds: 15000 ticks (1.5 ms) becomes 1 ms.
            _handler.PostDelayed(() =>
            {
                if (isCancelled)
                {
                    return;
                }

                innerDisp.Disposable = action(this, state);
            }, dueTime.Ticks / TimeSpan.TicksPerMillisecond);

            return new CompositeDisposable(
                Disposable.Create(() => isCancelled = true),
                innerDisp);
        }

        /// <summary>
        /// Schedules an action on Android's UI-bound main thread runloop.
        /// </summary>
        /// <typeparam name="TState">The state type of the scheduler action.</typeparam>
        /// <param name="state">State which is passed and available in the action.</param>
        /// <param name="dueTime">Time when the provided action should start executing.</param>
        /// <param name="action">Action you want to get called with the provided state.</param>
        /// <returns>A cancellation action.</returns>
        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            // Due times that are now or already past are posted immediately. Later ones are
            // converted to a relative delay.
            if (dueTime <= Now)
            {
                return Schedule(state, action);
            }
            return Schedule(state, dueTime - Now, action);
        }

        /// <summary>
        /// Shared instance; it behaves the same as one built with the public constructor.
        /// </summary>
        public static IScheduler MainThreadScheduler { get; } =
          new MainThreadSchedulerAndroid(new Handler(Looper.MainLooper), Looper.MainLooper?.Thread?.Id);
    }
}
