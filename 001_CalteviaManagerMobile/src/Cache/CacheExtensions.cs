using System;
using Akavache;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Caltevia.Manager.Mobile.Cache
{
    /// <summary>
    /// Extension helpers for Akavache caches that emit cached data first and fresh data after it.
    /// </summary>
    public static class CacheExtensions
    {
        /// <summary>
        /// Returns cached data and fetches new data. Notifies of new value if new value is inserted into cache.
        /// </summary>
        /// <typeparam name="T">Type of data</typeparam>
        /// <param name="blobCache"></param>
        /// <param name="key">Key in cache</param>
        /// <param name="fetchFunc">An observable that fetches new data</param>
        /// <param name="fetchPredicate">If returns true, <see cref="fetchFunc"/> is called, otherwise new data will not be fetched.
        /// If previously cached data doesn't exist, <see cref="fetchFunc"/> is called regardless of fetch predicate.</param>
        /// <param name="absoluteExpiration">Expiration date of fetched data</param>
        /// <param name="notifyInsert">Action to call after new data is inserted. Note! This method can be called from any thread.</param>
        /// <param name="shouldInvalidateOnError">Should cached objects be invalidated if <see cref="fetchFunc"/> fails</param>
        /// <param name="cacheValidationPredicate">Before data is cached, this predicate is evaluated. If it fails, cached data is not updated.</param>
        /// <returns></returns>
        public static IObservable<T> NotifyingGetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<IObservable<T>> fetchFunc,
            Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null, Action<T> notifyInsert = null,
            bool shouldInvalidateOnError = false, Func<T, bool> cacheValidationPredicate = null)
        {
            // Fails at once with ArgumentNullException, rather than with a NullReferenceException
            // when the cached read is set up below.
            if (blobCache == null)
            {
                throw new ArgumentNullException("blobCache");
            }
            // Defer reads the cached creation time at subscription, not at call time. A missing
            // entry gives a null createdAt, which always forces a fetch.
            IObservable<T> realData = Observable.Defer(() => blobCache.GetObjectCreatedAt<T>(key))
                .Select(createdAt => fetchPredicate == null || !createdAt.HasValue || fetchPredicate(createdAt.Value))
                .Where(shouldFetch => shouldFetch)
                .SelectMany(_ => fetchFunc()
                    .Catch((Exception ex) => (shouldInvalidateOnError ? blobCache.InvalidateObject<T>(key) : Observable.Return(Unit.Default))
                        .SelectMany(__ => Observable.Throw<T>(ex)))
                    .SelectMany(freshItem => cacheValidationPredicate == null || cacheValidationPredicate(freshItem)
                        ? blobCache.InvalidateObject<T>(key).Select(__ => freshItem)
                        : Observable.Return(default(T)))
                    .SelectMany(item => cacheValidationPredicate == null || cacheValidationPredicate(item)
                        ? blobCache.InsertObject(key, item, absoluteExpiration).Select(__ =>
                        {
                            // Runs on whatever thread the insert completes on, and only after the
                            // insert has succeeded.
                            notifyInsert?.Invoke(item);
                            return item;
                        })
                        : Observable.Return(default(T))));

            // A missing or unreadable cache entry becomes an empty sequence rather than an error,
            // so the fetch still runs.
            var obs = blobCache.GetObject<T>(key).Select((T x) => Tuple.Create(x, true))
                .Catch(Observable.Return(Tuple.Create(default(T), false)))
                .SelectMany((Tuple<T, bool> x) => (!x.Item2) ? Observable.Empty<T>() : Observable.Return(x.Item1));

            // The cached value comes first, then the fetched one. The replay subject gives late
            // subscribers every earlier value, and RefCount shares one underlying subscription
            // among concurrent subscribers.
            return Observable.Concat(obs, realData).Multicast(new ReplaySubject<T>()).RefCount();

        }
    }
}
