/*
 * Runs pending operations and reports execution results, and reports whether any operations are
 * pending.
 */
using System;
using System.Reactive;


namespace Caltevia.Manager.Mobile.Services
{
    public interface ILocalRepositoryOperationsAdmin
    {
        IObservable<ExecutionResults> ExecutePendingOperations();
		IObservable<bool> HasPendingOperations();
	}
}
