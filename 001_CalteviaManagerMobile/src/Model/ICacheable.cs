/*
 * A cached object with an optional cache time, a stale flag and a generic update method.
 */
using System;


namespace Caltevia.Manager.Mobile.Model
{
    public interface ICacheable
    {
        DateTimeOffset? CacheTime { get; set; }

        bool IsStale { get; set; }

        void Update<T>(T mt) where T : ICacheable;
    }
}
