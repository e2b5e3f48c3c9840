/*
 * Moves observation of an Rx sequence onto App.MainThreadScheduler, so subscriber callbacks run on
 * that scheduler.
 */
using System;
using System.Reactive.Linq;

namespace Caltevia.Manager.Mobile.Forms.Extensions
{
    public static class ObservableExtensions
    {
        public static IObservable<TSource> ObserveOnMainThread<TSource>(this IObservable<TSource> self)
        {
            return self.ObserveOn(App.MainThreadScheduler);
        }
    }
}
