// Stand-in for Akavache's in-memory blob cache (package not served). Each call does its work at
// once, subscribed or not, and hands back the outcome as an observable.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;

namespace Akavache
{
    public class InMemoryBlobCache : ISecureBlobCache
    {
        readonly Dictionary<string, (byte[] Data, DateTimeOffset CreatedAt, DateTimeOffset? Expires)> entries =
            new Dictionary<string, (byte[], DateTimeOffset, DateTimeOffset?)>();

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            lock (entries)
                entries[key] = (data, DateTimeOffset.UtcNow, absoluteExpiration);
            return Observable.Return(Unit.Default);
        }

        public IObservable<byte[]> Get(string key)
        {
            lock (entries)
                return TryGet(key, out var entry)
                    ? Observable.Return(entry.Data)
                    : Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
        }

        public IObservable<DateTimeOffset?> GetCreatedAt(string key)
        {
            lock (entries)
                return Observable.Return(TryGet(key, out var entry) ? entry.CreatedAt : (DateTimeOffset?)null);
        }

        public IObservable<Unit> Invalidate(string key)
        {
            lock (entries)
                entries.Remove(key);
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InvalidateAll()
        {
            lock (entries)
                entries.Clear();
            return Observable.Return(Unit.Default);
        }

        bool TryGet(string key, out (byte[] Data, DateTimeOffset CreatedAt, DateTimeOffset? Expires) entry)
        {
            if (!entries.TryGetValue(key, out entry))
                return false;
            if (entry.Expires is { } expires && expires <= DateTimeOffset.UtcNow)
            {
                entries.Remove(key);
                return false;
            }
            return true;
        }
    }
}
