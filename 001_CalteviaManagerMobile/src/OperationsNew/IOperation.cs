/*
 * A single change with an id. It can apply local cache changes, execute against the API and cache,
 * and roll its local changes back.
 */
using System;
using System.Reactive;

using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;

namespace Caltevia.Manager.Mobile.OperationsNew
{
	public interface IOperation
	{
		OperationId GetId();
		IObservable<Unit> ExecuteLocalChanges( IGMCache cache );
		IObservable<Unit> Execute( IGMApi api, IGMCache cache );
		IObservable<Unit> RollbackLocalChanges( IGMCache cache );
	}
}
