// Stand-in for Akavache's blob cache (package not served): in memory, or kept in one JSON file when
// given a path. Each call does its work at once, subscribed or not, and hands back the outcome as an
// observable; a read answers after the call returns, as a device's store does: through the caller's
// main loop where it has one, else on the thread pool.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Akavache
{
    public class InMemoryBlobCache : ISecureBlobCache
    {
        Dictionary<string, (byte[] Data, DateTimeOffset CreatedAt, DateTimeOffset? Expires)> entries =
            new Dictionary<string, (byte[], DateTimeOffset, DateTimeOffset?)>();
        readonly string file;

        public InMemoryBlobCache(string file = null)
        {
            this.file = file;
            if (file != null && File.Exists(file))
                entries = JsonConvert.DeserializeObject<Dictionary<string, (byte[], DateTimeOffset, DateTimeOffset?)>>(File.ReadAllText(file));
        }

        static IScheduler Later => SynchronizationContext.Current is { } loop ? new SynchronizationContextScheduler(loop) : Scheduler.Default;

        void Save()
        {
            if (file != null)
                File.WriteAllText(file, JsonConvert.SerializeObject(entries));
        }

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            lock (entries)
            {
                entries[key] = (data, DateTimeOffset.UtcNow, absoluteExpiration);
                Save();
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<byte[]> Get(string key)
        {
            lock (entries)
                return TryGet(key, out var entry)
                    ? Observable.Return(entry.Data, Later)
                    : Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."), Later);
        }

        public IObservable<DateTimeOffset?> GetCreatedAt(string key)
        {
            lock (entries)
                return Observable.Return(TryGet(key, out var entry) ? entry.CreatedAt : (DateTimeOffset?)null);
        }

        public IObservable<Unit> Invalidate(string key)
        {
            lock (entries)
            {
                entries.Remove(key);
                Save();
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InvalidateAll()
        {
            lock (entries)
            {
                entries.Clear();
                Save();
            }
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
