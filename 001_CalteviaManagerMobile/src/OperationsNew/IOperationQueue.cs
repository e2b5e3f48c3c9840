/*
 * Queue of operation entries. Enqueuing an operation returns its OperationEntry, dequeuing takes
 * the entry that matches a predicate, and an entry can be requeued.
 */
using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.OperationsNew
{
	public interface IOperationQueue
	{
		OperationEntry EnqueueOperation( IOperation operation );

		bool HasOperations();

		OperationEntry DequeueOperation(Func<OperationEntry, bool > predicate);

		void ReQueueOperation( OperationEntry entry );

		int Count();

		List<OperationEntry> GetOperations();
	}
}
