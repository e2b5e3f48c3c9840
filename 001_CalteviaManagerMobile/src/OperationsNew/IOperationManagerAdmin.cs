/*
 * Extends the manager with a connectivity setter, Persist and Restore, running pending operations
 * with or without a prior restore, and inspecting the count, the entries and whether executors
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using Caltevia.Manager.Mobile.Model;


namespace Caltevia.Manager.Mobile.OperationsNew
{
	public interface IOperationManagerAdmin : IOperationManager
	{
		void SetConnectivity( ConnectionState connectivity );

		IObservable<Unit> Persist();
		IObservable<Unit> Restore();
		IObservable<OperationEntry> ExecutePendingOperations();
		IObservable<OperationEntry> RestoreAndExecutePendingOperations();
		int OperationCount();
		List<OperationEntry> GetOperations();
        bool HasExecutors();
	}
}
