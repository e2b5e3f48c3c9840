/*
 * Runs queued offline operations in two passes, first through the local repository and then
 * through the operation manager. It merges the success and failure counts of both passes into one
 * ExecutionResults and shows a user notification for each entry the second pass reports as failed.
 * The pending check asks the same two sources in the same order.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.OperationsNew;

namespace Caltevia.Manager.Mobile.Services
{
    public class OperationService : IOperationService
    {
        readonly ILocalRepositoryOperationsAdmin _localRepository;
        readonly IOperationManagerAdmin _operationManagerAdmin;
        readonly IUserNotificationProvider _userNotificationProvider;
        readonly IUserNotifier _userNotifier;

        public OperationService(
            ILocalRepositoryOperationsAdmin localRepository,
            IOperationManagerAdmin operationManagerAdmin,
            IUserNotificationProvider userNotificationProvider,
            IUserNotifier userNotifier)
        {
            _localRepository = localRepository;
            _operationManagerAdmin = operationManagerAdmin;
            _userNotificationProvider = userNotificationProvider;
            _userNotifier = userNotifier;
        }

        public IObservable<ExecutionResults> ExecutePendingOperations()
        {

            return Observable.Create<ExecutionResults>(observer =>
            {
                // Shared by both passes: seeded from the local results, then incremented for each
                // operation-manager entry; e.g. local 2 succeeded and 1 failed, plus one Executed
                // and one Failed entry, gives (3, 2).
                int succeededCount = 0;
                int failedCount = 0;

                _localRepository.ExecutePendingOperations()
                    .Select(ExecutionResults => {

                        // Overwritten, not added, so each value from the local repository reseeds
                        // the counters before its second pass starts.
                        succeededCount = ExecutionResults.SucceededCount;
                        failedCount = ExecutionResults.FailedCount;

                        _operationManagerAdmin.RestoreAndExecutePendingOperations()
                                              .Do(operationEntry => {
                                                  // Entries in any state other than Executed or Failed
                                                  // leave both counts unchanged.
                                                  if (operationEntry.State == OperationEntry.StateEnum.Executed) { succeededCount++; }
                                                  else if (operationEntry.State == OperationEntry.StateEnum.Failed) { failedCount++; }
                                              })
                                              .SelectMany(operationEntry => operationEntry.State == OperationEntry.StateEnum.Failed ?
                                                                            _userNotificationProvider.CreateUserNotification(operationEntry.Operation) : Observable.Return<UserNotification>(null))
                                              .Subscribe(notification =>
                                              {
                                                  // Non-failed entries become a null placeholder so
                                                  // there is one item per entry; those nulls are
                                                  // skipped here.
                                                  if (notification != null)
                                                  {
                                                      _userNotifier.ShowMessage(notification, true);
                                                  }
                                              }, observer.OnError, () =>
                                              {
                                                  // The only place a result is emitted: if the local
                                                  // repository completes without a value, subscribers
                                                  // get neither a result nor completion.
                                                  observer.OnNext(new ExecutionResults(succeededCount, failedCount));
                                                  observer.OnCompleted();
                                              });

                        // Unit only drives the Select; the inner subscription runs on its own.
                        return Unit.Default;
                    })
                    .Subscribe(_ => { }, observer.OnError);

                // Disposing the returned subscription does not cancel either pass.
                return System.Reactive.Disposables.Disposable.Empty;
            });
        }

        public IObservable<bool> HasPendingOperations()
        {
            return _localRepository.HasPendingOperations()
                        .Select(hasPendingOperations =>
                        {
                            // A true local answer returns at once without scanning the operation
                            // manager.
                            if (hasPendingOperations) { return hasPendingOperations; }

                            // Only Pending and PartiallyExecuted count; Executed and Failed
                            // entries are finished.
                            return _operationManagerAdmin.GetOperations().Any(x => x.State == OperationEntry.StateEnum.Pending
                                                                                          || x.State == OperationEntry.StateEnum.PartiallyExecuted);

                        });
        }
    }
}
