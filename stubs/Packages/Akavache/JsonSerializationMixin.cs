// Stand-in for Akavache's object extensions (package not served): objects are stored as JSON
// (Newtonsoft, with the JsonSerializerSettings registered in Splat's locator if any) under their key.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Splat;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        static JsonSerializerSettings Settings => Locator.Current.GetService<JsonSerializerSettings>();

        public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, DateTimeOffset? absoluteExpiration = null) =>
            cache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, typeof(T), Settings)), absoluteExpiration);

        public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, TimeSpan expiration) =>
            cache.InsertObject(key, value, DateTimeOffset.UtcNow + expiration);

        /// <summary>Fails with KeyNotFoundException when nothing is stored under the key.</summary>
        public static IObservable<T> GetObject<T>(this IBlobCache cache, string key) =>
            cache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data), Settings));

        public static IObservable<DateTimeOffset?> GetObjectCreatedAt<T>(this IBlobCache cache, string key) => cache.GetCreatedAt(key);

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache cache, string key) => cache.Invalidate(key);

        /// <summary>The stored object, else the created one, which is then stored.</summary>
        public static IObservable<T> GetOrCreateObject<T>(this IBlobCache cache, string key, Func<T> create) =>
            cache.GetOrFetchObject(key, () => Task.FromResult(create()));

        /// <summary>The stored object, else the fetched one, which is then stored.</summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache cache, string key, Func<Task<T>> fetch) =>
            cache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ =>
                Observable.FromAsync(fetch).SelectMany(value => cache.InsertObject(key, value).Select(__ => value)));

        /// <summary>
        /// The stored object first, if any; then, when nothing is stored or fetchPredicate says so
        /// for the stored object's creation time, the fetched one, which is stored too.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache cache, string key, Func<Task<T>> fetchFunc,
            Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null)
        {
            var stored = cache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ => Observable.Empty<T>());
            var fetched = Observable.Defer(() => cache.GetCreatedAt(key))
                .Where(createdAt => createdAt == null || fetchPredicate == null || fetchPredicate(createdAt.Value))
                .SelectMany(_ => Observable.FromAsync(fetchFunc))
                .SelectMany(value => cache.InsertObject(key, value, absoluteExpiration).Select(__ => value));
            return stored.Concat(fetched).Replay().RefCount();
        }
    }
}
