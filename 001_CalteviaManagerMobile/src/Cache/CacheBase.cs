/*
 * Holds what the typed caches share: the blob cache, the current-user provider, a scheduler, and
 * one update stream. Derived caches publish each stored object on the stream, and code outside can
 * publish through NotifyObjectUpdate.
 */
using Akavache;
using Nito.AsyncEx;
using Polly;
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Caltevia.Manager.Mobile.Cache
{
    public class CacheBase
    {
        protected readonly IBlobCache _cache;
        protected readonly ICurrentUserProvider _userProvider;
        protected readonly IScheduler _scheduler;

        public CacheBase(IScheduler scheduler, IBlobCache cache, ICurrentUserProvider userProvider)
        {
            _scheduler = scheduler;
            _cache = cache;
            _userProvider = userProvider;
        }

        /// <summary>
        /// A plain Subject keeps no history, so subscribers receive only the objects published
        /// after they subscribe.
        /// </summary>
        protected readonly Subject<object> _updateSubject = new Subject<object>();

        public void NotifyObjectUpdate(object obj)
        {
            _updateSubject.OnNext(obj);
        }

        /// <summary>
        /// Returns the subject itself. Callers get every kind of object on one stream and must
        /// filter by type.
        /// </summary>
        public IObservable<object> GetUpdates()
        {
            return _updateSubject;
        }
    }
}
