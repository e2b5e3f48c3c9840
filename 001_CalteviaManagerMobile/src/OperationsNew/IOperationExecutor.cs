/*
 * Runs a single operation against the cache and API, or processes pending operations and emits
 * each one as an OperationEntry. Connectivity is set from outside, and pending entries can be
 * listed, checked or counted.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.OperationsNew
{
	public interface IOperationExecutor
	{
		IObservable<Unit> ExecuteOperation<T>( IGMCache cache, IGMApi api, T operation ) where T : IOperation;

		IObservable<OperationEntry> ProcessOperations( IGMCache cache, IGMApi api );

		void SetConnectivity( ConnectionState connectivity );

		List<OperationEntry> GetOperations();

		bool HasOperations();

		int QueueSize();
	}
}
