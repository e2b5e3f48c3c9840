/*
 * Wraps another operation manager so that when an operation fails, a user message made for that
 * operation is shown on the main thread. Execute returns the inner observable with a side effect
 * on error only, so values, completion and the error itself still reach the caller unchanged.
 */
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.OperationsNew;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace Caltevia.Manager.Mobile.Forms.OperationsNew
{
    public class NotifyingOperationManager : IOperationManager
    {
        public NotifyingOperationManager(
            IOperationManager operationManager,
            IUserNotifier userNotifier, 
            IUserNotificationProvider userNotificationProvider)
        {
            _operationManager = operationManager;
            _userNotifier = userNotifier;
            _userNotificationProvider = userNotificationProvider;
        }

        public IObservable<Unit> Execute(IOperation operation)
        {
            // The empty OnNext handler is needed only because this Do overload takes OnNext and
            // OnError together; successful values are ignored.
            return _operationManager.Execute(operation)
                .Do(
                    _ => 
                    {
                    },
                    ex =>
                    { 
                        // Without either service the error passes through silently; the
                        // notification subscription is fire-and-forget, and a null notification
                        // shows nothing.
                        if(_userNotifier != null && _userNotificationProvider != null)
                            _userNotificationProvider.CreateUserNotification(operation)
                                .ObserveOnMainThread()
                                .Subscribe(userNotification => 
                                { 
                                    if(userNotification != null)
                                        _userNotifier.ShowMessage(userNotification, true);
                                });
                    });
        }

        private IOperationManager _operationManager;
        private readonly IUserNotifier _userNotifier;
        private readonly IUserNotificationProvider _userNotificationProvider;
    }
}
