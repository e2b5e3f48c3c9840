/*
 * Stores every operation queue as one dictionary in the blob cache, keyed per user so different
 * users' queues do not collide. SetOperations replaces the whole dictionary, and the entry expires
 * seven days after it was last written.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive;
using Akavache;
using Caltevia.Manager.Mobile.OperationsNew;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Cache
{
    public class OperationCache : CacheBase, IOperationCache
    {
        private const string OPERATION_CACHE_KEY_SUFFIX = "OPERATIONS";
        private readonly TimeSpan _expiresIn = TimeSpan.FromDays(7);

        public OperationCache(ISchedulerProvider scheduler, IBlobCache cache, ICurrentUserProvider userProvider) 
            : base(scheduler.Scheduler, cache, userProvider)
        {

        }

        private string GetKey()
        {
            // Built on each call, so the key follows whoever is the current user; for a user name
            // u the key is 'u-OPERATIONS'.
            return $"{_userProvider.Username}-{OPERATION_CACHE_KEY_SUFFIX}";
        }

        public IObservable<Dictionary<string, List<OperationEntry>>> GetOperations()
        {
            var wt = new Stopwatch();
            wt.Start();

            var key = GetKey();
            return _cache.GetObject<Dictionary<string, List<OperationEntry>>>(key);
        }

        public IObservable<Unit> SetOperations(Dictionary<string, List<OperationEntry>> operationQueues)
        {
            var wt = new Stopwatch();
            wt.Start();

            string key = GetKey();
            return _cache.InsertObject(key, operationQueues, _expiresIn);
        }
    }
}
