/*
 * Runs IOperation instances from an OperationQueue in two phases: local cache changes first, then
 * the server call. A single-slot semaphore lets only one entry run at a time. ExecuteOperation
 * queues and runs one operation, and ProcessOperations replays queued entries that still have work
 * to do. When offline, or when the server call throws GMOfflineException, the entry is queued
 * again and its local changes stay. Other server failures while online mark the entry Failed, roll
 * back its local changes and rethrow. Both public runners return hot observables that start before
 * anyone subscribes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using Xamarin.Essentials;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using System.Net.Http;
using Polly;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.OperationsNew
{
    static class ConnectableObservableExtensions
    {
        /// <summary>
        /// Connects at once and never disposes the connection, so the source runs once whether or
        /// not anyone subscribes.
        /// </summary>
        internal static IObservable<T> PermaRef<T>(this IConnectableObservable<T> observable)
        {
            observable.Connect();
            return observable;
        }
    }
    public class OperationExecutor : IOperationExecutor
    {

       
        private readonly IScheduler _scheduler;
        /// <summary>
        /// One permit, shared by ExecuteOperation and ProcessOperations, so entries from both never
        /// run at the same time.
        /// </summary>
        private SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        public ConnectionState Connectivity { get; set; } = ConnectionState.Online;
        private OperationQueue _queue = new OperationQueue();
        
        public OperationExecutor(IScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        public OperationExecutor()
        {
            _scheduler = ImmediateScheduler.Instance;
        }

        /// <summary>
        /// Rebuilds the queue from saved entries and keeps their states, so ProcessOperations can
        /// resume them.
        /// </summary>
        public OperationExecutor(ConnectionState connectivity, List<OperationEntry> operations)
        {
            this.Connectivity = connectivity;
            this._queue = new OperationQueue(operations);
            _scheduler = ImmediateScheduler.Instance;
        }

        /// <summary>
        /// Online states that allow another server attempt.
        /// </summary>
        readonly OperationEntry.StateEnum[] ExecutableOnlineStates = new OperationEntry.StateEnum[]
        {
            OperationEntry.StateEnum.Pending,
            OperationEntry.StateEnum.FailedRetryable
        };

        public IObservable<Unit> ExecuteOperation<T>(IGMCache cache, IGMApi api, T operation) where T : IOperation
        {
            // The operation is queued before the semaphore wait, so QueueSize and GetOperations
            // include it while it waits.
            _queue.EnqueueOperation(operation);
           
            // Do releases the semaphore on each value and on error. When the entry was already
            // taken, the release happens inside ExecuteOperationInternal instead. PublishLast
            // keeps the final value for late subscribers.
            return _semaphore.WaitAsync().ToObservable()
                .Select(r => ExecuteOperationInternal(cache, api, operation))
                .Switch()
             .Do(_ => { _semaphore.Release(); }, ex => { _semaphore.Release(); })
                .PublishLast()
                .PermaRef();
        }

        private IObservable<Unit> ExecuteOperationInternal(IGMCache cache, IGMApi api, IOperation operation)
        {
            return
                  Observable.Return(operation).Select((op) =>
                  {
                      // The match uses reference equality on the operation, and removing the entry
                      // keeps it from being run twice.
                      OperationEntry remaining = _queue.DequeueOperation((queueEntry) => queueEntry.Operation == op);

                      // The entry is no longer queued, so the permit is returned here and the
                      // result completes empty.
                      if (remaining == null)
                      {
                          _semaphore.Release();
                          return Observable.Empty<OperationEntry>(remaining);
                      }
                      else
                      {
                          return Observable.Return(remaining);
                      }

                  })
                  .Switch()
                  .Select((entry) =>
                  {
                      return ExecuteEntry(entry, cache, api)
                          .Do(_ => { }, ex => { });
                  }).Switch();
        }

        private IObservable<Unit> ExecuteEntry(OperationEntry e, IGMCache cache, IGMApi api)
        {
            return Observable.Return(e, _scheduler)
            .Select((entry) =>
            {
                // The local step runs only while OfflineState is Pending. A replayed entry whose
                // cache changes already ran goes straight to the online step.
                if (e.OfflineState != OperationEntry.StateEnum.Pending)
                    return Observable.Return(entry);

                // Local success sets OfflineState to Executed and failure sets it to Failed; the
                // error still goes on to the caller.
                return entry.Operation.ExecuteLocalChanges(cache)
                .Do(_ => { entry.OfflineState = OperationEntry.StateEnum.Executed; }, ex => { entry.OfflineState = OperationEntry.StateEnum.Failed; })
                .Select(_ => entry);
            })
            .Switch()
            .Select((entry) =>
            {
                // Offline, the entry goes back in the queue with OnlineState still Pending and the
                // call completes normally, so State reads PartiallyExecuted.
                if (this.Connectivity != ConnectionState.Online)
                {
                    _queue.ReQueueOperation(entry);
                    // Complete without executing online
                    return Observable.Return(Unit.Default, _scheduler);
                }

                return Observable.Return(entry.Operation, _scheduler).Select((op) =>
                {
                    return op.Execute(api, cache);
                })
                .Switch()
                .Do(_ => { entry.OnlineState = OperationEntry.StateEnum.Executed; })
                .Catch((GMOfflineException apiExp) =>
                {
                    entry.OnlineState = OperationEntry.StateEnum.FailedRetryable;
                    this._queue.ReQueueOperation(entry);
                    return Observable.Return(Unit.Default, _scheduler);
                })
                .Catch((Exception ex) =>
                {
                    // Any other exception raised after connectivity has dropped is handled like
                    // GMOfflineException.
                    if (this.Connectivity != ConnectionState.Online)
                    {
                        entry.OnlineState = OperationEntry.StateEnum.FailedRetryable;
                        this._queue.ReQueueOperation(entry);
                        return Observable.Return(Unit.Default, _scheduler);
                    }

                    // An online failure marks the entry Failed. The local changes are rolled back
                    // first, and only after the rollback emits is the original exception rethrown.
                    entry.OnlineState = OperationEntry.StateEnum.Failed;
                    return entry.Operation.RollbackLocalChanges(cache).Select((Unit __) =>
                    {
                        return Observable.Throw<Unit>(ex, _scheduler);
                        
                    }).Switch();
                });
        }).Switch();
    }

        public List<OperationEntry> GetOperations()
        {
            return _queue.GetOperations();
        }

        public int QueueSize()
        {
            return _queue.Count();
        }

        public void SetConnectivity(ConnectionState connectivity)
        {
            this.Connectivity = connectivity;
        }

        /// <summary>
        /// Works on a snapshot of the queue. Each entry that passes ShouldProcessEntry waits for
        /// the semaphore, runs, and is emitted even if it failed. Publish does not replay, so a
        /// subscriber sees only entries emitted after it subscribes.
        /// </summary>
        public IObservable<OperationEntry> ProcessOperations(IGMCache cache, IGMApi api)
        {
          return
                this._queue.GetOperations().ToObservable().Where((entry)=> this.ShouldProcessEntry(entry))
                .SelectMany((entry) =>
                {
                    return _semaphore.WaitAsync().ToObservable().Select(_ => entry);
                })
            .Select((entry) => { 
                var op = entry.Operation;
                return this.ExecuteOperationInternal(cache, api, op)
                .Catch((Exception ex) =>
                {
                    // Errors are swallowed, so one failing entry still releases the semaphore and
                    // does not stop the entries after it.
                    return Observable.Return(Unit.Default);
                }).Select((_) => entry)
                .Do((__) => { _semaphore.Release(); },(ex)=> { _semaphore.Release(); });

            })
            .Switch()
            .Publish()
            .PermaRef();
        }

        bool ShouldProcessEntry(OperationEntry entry)
        {
            // && binds tighter than ||. The entry runs if its local part is Pending, or if its
            // local part is Executed and its online part is Pending or FailedRetryable.
            // Executed/Executed and any Failed entry are skipped.
            return entry.OfflineState == OperationEntry.StateEnum.Pending
             || Enumerable.Contains(ExecutableOnlineStates, entry.OnlineState) && entry.OfflineState == OperationEntry.StateEnum.Executed;
        }

        public bool HasOperations()
        {
            return _queue.Count() > 0;
        }
    }
}
