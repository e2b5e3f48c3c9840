// Stand-in for Akavache's IBlobCache and ISecureBlobCache (package not served): a store of bytes by
// key with an optional absolute expiration; every call answers through an observable.
using System;
using System.Reactive;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);

        /// <summary>Fails with KeyNotFoundException when the key is missing or expired.</summary>
        IObservable<byte[]> Get(string key);

        /// <summary>When the key was stored, or null when it is missing or expired.</summary>
        IObservable<DateTimeOffset?> GetCreatedAt(string key);

        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> InvalidateAll();
    }

    public interface ISecureBlobCache : IBlobCache
    {
    }
}
