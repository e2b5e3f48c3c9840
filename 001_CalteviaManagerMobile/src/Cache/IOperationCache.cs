/*
 * Saves and loads pending operation entries as string-keyed lists of OperationEntry, each call
 * returning an observable.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using Caltevia.Manager.Mobile.OperationsNew;


namespace Caltevia.Manager.Mobile.Cache
{
	public interface IOperationCache
	{
		IObservable<Unit> SetOperations( Dictionary<string, List<OperationEntry>> operationQueues );
		IObservable<Dictionary<string, List<OperationEntry>>> GetOperations();
	}
}
