/*
 * Cached map from coded object id to its latest meter reading date; unlike Cacheable, its Update
 * does nothing and raises no event.
 */
using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{ 
    public class MeterReadingDatesByCodedObjectId : Dictionary<long /* codedObjectId */, DateTime /* latestReadingDate */>, ICacheable
    {
        public DateTimeOffset? CacheTime { get; set; }
        public bool IsStale { get; set; }
        public void Update<T>(T mt) where T : ICacheable
        {
        }
    }
}
