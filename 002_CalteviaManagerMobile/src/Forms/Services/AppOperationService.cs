/*
 * Runs any queued offline operations against the server and reports the outcome to the user with
 * toasts. A call first takes a one-slot semaphore, then checks the login state. If logged in, it
 * asks whether operations are pending, executes them if so, and asks again to flag leftovers. On
 * the main thread it picks one localized toast from the result flags. The semaphore is released
 * when the subscription errors or completes, which lets the next waiting call proceed.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.OperationsNew;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Services.Login;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    public class AppOperationService
    {
        private readonly LocalRepository _localRepository;
        private readonly ILoginService _loginService;
        private readonly IGMCache _cache;
        private readonly IOperationManagerAdmin _operationManagerAdmin;
        private readonly IUserNotifier _userNotifier;
        private readonly IToast _toaster;
        /// <summary>
        /// With one slot, a second call's WaitAsync completes only after the earlier run's
        /// subscription ends, so sync runs never overlap.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public AppOperationService(
            LocalRepository localRepository, 
            ILoginService loginService,
            IGMCache cache,
            IOperationManagerAdmin operationManagerAdmin,
            IUserNotifier userNotifier,
            IToast toaster)
        {
            _localRepository = localRepository;
            _loginService = loginService;
            _cache = cache;
            _operationManagerAdmin = operationManagerAdmin;
            _userNotifier = userNotifier;
            _toaster = toaster;
        }

        public void ExecutePendingOperations(Localization.Resources resources)
        {
            // The notification provider and operation service are built on each call from the
            // passed resources, so their texts follow the caller's localization.
            var userNotificationProvider = new UserNotificationProvider(_localRepository, _cache, resources);
            IOperationService operationService = new OperationService(_localRepository, _operationManagerAdmin, userNotificationProvider, _userNotifier);

            _semaphore.WaitAsync().ToObservable()
                .Select(_ => _loginService.IsLoggedIn())
                .Select(isLoggedIn =>
                {
                    // A null result marks "not logged in", and the subscriber below ignores it
                    // without showing a toast.
                    if (!isLoggedIn) return Observable.Return((ExecutionResults)null);
                    
                    // Each step maps to an inner observable and Switch flattens it, forwarding
                    // only the latest inner sequence. The pending check is moved to the main
                    // thread because its handler may show a toast.
                    return Observable.Select(operationService.HasPendingOperations()
                        .ObserveOnMainThread(), hasPending => {
                            if (hasPending)
                            {
                                _toaster.ShowToast(resources.GetText("Syncing_Pending_Operations_To_Server"));
                                return Observable.Select(operationService.ExecutePendingOperations(), x => x);
                            }
                            // With nothing pending, a fresh ExecutionResults still flows on, so
                            // the re-check and subscriber always receive a value.
                            return Observable.Return(new ExecutionResults());

                        }).Switch().Select(results => 
                            Observable.Select(operationService.HasPendingOperations(), hasPending =>
                            {
                                // Pending state is queried again after execution, so a successful
                                // run that left operations queued gets the partial-sync toast
                                // instead of the full one.
                                results.HasRemainingPendingOperations = hasPending;
                                return results;
                            })).Switch();
                    }).Switch()
                .ObserveOnMainThread()
                .Subscribe(
                    results =>
                    {
                        if (results == null)  return;
                        if (results.NothingExecuted)  return; // Pending operations did not need execution
                        
                        // The checks run in order: Successful, then PartiallyFailed, then Failed.
                        // A result matching none of them falls through to the generic error toast.
                        if (results.Successful)
                        {
                            if (results.HasRemainingPendingOperations)
                                _toaster.ShowToast(resources.GetText("OfflineOperationsSyncedToServerPartially"));
                            else
                                _toaster.ShowToast(resources.GetText("OfflineOperationsSyncedToServer"));
                        }
                        else if (results.PartiallyFailed)
                        {
                            _toaster.ShowToast(resources.GetText("Syncing_Pending_Operations_Failed_Partially"));
                        }
                        else if (results.Failed)
                        {
                            _toaster.ShowToast(resources.GetText("Syncing_Pending_Operations_Failed"));
                        }
                        else
                        {
                            _toaster.ShowToast(resources.GetText("Common_UnexpectedError"));
                        }
                    },
                    ex => _semaphore.Release(),
                    () => _semaphore.Release());
        }

    }
}
