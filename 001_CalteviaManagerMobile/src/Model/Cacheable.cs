/*
 * Base for cached models: holds cache time and staleness, and Update raises Updated with the
 * passed value.
 */
using System;

namespace Caltevia.Manager.Mobile.Model
{
    public abstract class Cacheable : ICacheable
    {
        public bool IsStale { get; set; }

        public event EventHandler<ICacheable> Updated;

        public void Update<T>(T mt) where T : ICacheable
            => this.Updated?.Invoke(this, mt);

        public DateTimeOffset? CacheTime { get; set; }
    }
}
