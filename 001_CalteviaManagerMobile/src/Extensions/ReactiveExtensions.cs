/*
 * Adds sliding-window operators to Rx observables, each emitting array snapshots of recent items.
 * Each subscription gets its own linked list, so subscribers do not share windows, and errors and
 * completion are passed straight through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace Caltevia.Manager.Mobile.Extensions
{
    public static class ReactiveExtensions
    {
        public static IObservable<T[]> RollingBuffer<T>(this IObservable<T> self, TimeSpan buffering)
        {
            return Observable.Create<T[]>(o => {
                // Per-subscriber window holding items with their arrival timestamps, oldest first.
                LinkedList<Timestamped<T>> list = new LinkedList<Timestamped<T>>();
                return self.Timestamp().Subscribe(tx => {
                    list.AddLast(tx);
                    // The item just added is timestamped at about now, so the loop drops only
                    // older entries from the front and the list does not run empty here.
                    while (list.First.Value.Timestamp < DateTime.Now.Subtract(buffering))
                    {
                        list.RemoveFirst();
                    }
                    // A snapshot of the whole window is emitted on every incoming item, even when
                    // nothing was dropped.
                    o.OnNext(list.Select(tx2 => tx2.Value).ToArray());
                }, ex => {
                    o.OnError(ex);
                }, () => {
                    o.OnCompleted();
                });
            });
        }

        public static IObservable<T[]> RollingBuffer<T>(this IObservable<T> self, int buffering)
        {
            return Observable.Create<T[]>(o => {
                LinkedList<T> list = new LinkedList<T>();
                return self.Subscribe(tx => {
                    list.AddLast(tx);
                    // Trims to the last `buffering` items. With 3, the inputs 1, 2, 3, 4 emit
                    // [1,2,3] and then [2,3,4].
                    while (list.Count > buffering)
                    {
                        list.RemoveFirst();
                    }
                    // Nothing is emitted until the window first fills, so fewer than `buffering`
                    // items never produce output.
                    if (list.Count >= buffering)
                    {
                        o.OnNext(list.ToArray());
                    }
                }, ex => {
                    o.OnError(ex);
                }, () => {
                    o.OnCompleted();
                });
            });
        }

    }
}
