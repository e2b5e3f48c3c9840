/*
 * Routes operations to executors keyed by the string form of each operation's ID, so operations
 * with equal IDs share one executor. An executor is dropped once it reports no operations.
 * Connectivity is pushed to all executors, and while offline each execution is followed by
 * persisting every executor's operations to the operation cache. Restore replaces the executor set
 * with one rebuilt from that cache, and RestoreAndExecutePendingOperations then processes the
 * rebuilt queues only when online.
 */
using System;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using System.Reactive;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Model;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.OperationsNew
{
    public class OperationManager : IOperationManagerAdmin
    {
        private readonly IGMCache _cache;
        private readonly IGMApi _api;
        public ConnectionState Connectivity { get; private set; }

        /// <summary>
        /// Keyed by OperationId.ToString(); RestoreOperations replaces it as a whole.
        /// </summary>
        private ConcurrentDictionary<string, IOperationExecutor> _executors = new ConcurrentDictionary<string, IOperationExecutor>();

        public OperationManager(IGMCache cache, IGMApi api)
        {
            _cache = cache;
            _api = api;
        }

        public OperationManager(IGMCache cache, IGMApi api, ConnectionState initialConnectivity)
        {
            _cache = cache;
            _api = api;
            Connectivity = initialConnectivity;
        }

        private IOperationExecutor GetExecutorForOperation(IOperation operation)
        {
            var id = operation.GetId().ToString();

            if (_executors.ContainsKey(id)) return _executors[id];

            var executor = new OperationExecutor();

            _executors[id] = executor;

            return executor;
        }

        private void RemoveExecutorForOperation(IOperation operation)
        {
            var id = operation.GetId().ToString();
            IOperationExecutor removedExecutor = null;

            _executors.TryRemove(id, out removedExecutor);
        }

        /// <summary>
        /// After each result, the executor is removed if its queue is empty. When offline, all
        /// queues are then persisted. PublishLast shares one run among subscribers and yields only
        /// its last value.
        /// </summary>
        public IObservable<Unit> Execute(IOperation operation)
        {
            var executor = GetExecutorForOperation(operation);
            // A newly created executor has no connectivity from the manager yet, so it is set here
            // on every call.
            executor.SetConnectivity(Connectivity);

            return executor.ExecuteOperation<IOperation>(_cache, _api, operation)
                           .Do(_ => { if (!executor.HasOperations()) RemoveExecutorForOperation(operation); })
                           .SelectMany(_ => this.Connectivity == ConnectionState.Online ? Observable.Return(Unit.Default) : this.Persist())
                           .PublishLast().PermaRef();
        }

        /// <summary>
        /// An unchanged value is ignored. Otherwise every existing executor is updated, and
        /// executors created later receive the value in Execute.
        /// </summary>
        public void SetConnectivity(ConnectionState connectivity)
        {
            if (connectivity == Connectivity)
            {
                return;
            }

            Connectivity = connectivity;

            foreach (var executor in _executors.Values)
            {
                executor.SetConnectivity(connectivity);
            }
        }

        public IObservable<Unit> Persist()
        {
            // Takes a snapshot of each executor's operations under its key and writes them as one
            // dictionary.
            var dictionary = _executors.ToDictionary(x => x.Key, x => x.Value.GetOperations());

            return this._cache.OperationCache.SetOperations(dictionary);
        }

        public IObservable<Unit> Restore()
        {
            // A KeyNotFoundException is treated as having no saved operations.
            return _cache.OperationCache.GetOperations()
                         .Catch((KeyNotFoundException ex) =>
                         {
                             return Observable.Return(new Dictionary<string, List<OperationEntry>>());
                         })
                         .Do(operationDictionary =>
                         {
                             RestoreOperations(operationDictionary);
                         })
                         .Select(x => Unit.Default);
        }

        public IObservable<OperationEntry> RestoreAndExecutePendingOperations()
        {
            return Restore()
                .SelectMany<Unit, OperationEntry>(_ => this.Connectivity == ConnectionState.Online ? ExecutePendingOperations() : Observable.Empty<OperationEntry>())
                .Do(x => { }, () => Persist());
        }

        private void RestoreOperations(Dictionary<string, List<OperationEntry>> operations)
        {
            var executors = operations.ToDictionary(x => x.Key,
                                                    x => {
                                                        var ops = x.Value;
                                                        return (IOperationExecutor)new OperationExecutor(Connectivity, ops);
                                                    });

            // Executors that existed before the restore are discarded, not merged; each new one
            // starts with the current Connectivity and its saved entries.
            this._executors = new ConcurrentDictionary<string, IOperationExecutor>(executors);
        }

        public int OperationCount()
        {
            return _executors.Values.Sum(x => x.QueueSize());
        }

        public List<OperationEntry> GetOperations()
        {
            return _executors.Values.SelectMany(x => x.GetOperations()).ToList();
        }

        public IObservable<OperationEntry> ExecutePendingOperations()
        {
            // SelectMany subscribes to every executor's sequence together, so their entries
            // interleave rather than running one queue after another.
            return _executors.Values.ToObservable().SelectMany(executor =>
            {
                return executor.ProcessOperations(_cache, _api)
                               .Do(entry =>
                                   {
                                       // The key is rebuilt from the entry's operation, so the
                                       // executor holding it is dropped once its queue empties.
                                       if (!executor.HasOperations()) RemoveExecutorForOperation(entry.Operation);
                                   });
            });
        }

        public bool HasExecutors()
        {
            return _executors.Any();
        }
    }
}
