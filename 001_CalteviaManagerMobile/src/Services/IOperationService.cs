/*
 * Same members as ILocalRepositoryOperationsAdmin: runs pending operations and reports whether any
 * are pending.
 */
using System;
using System.Reactive;


namespace Caltevia.Manager.Mobile.Services
{
    public interface IOperationService
    {
        IObservable<ExecutionResults> ExecutePendingOperations();
		IObservable<bool> HasPendingOperations();
	}
}
