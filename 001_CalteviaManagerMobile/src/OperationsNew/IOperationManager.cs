/*
 * Single entry point that takes an operation and returns a Unit observable.
 */
using System;
using System.Reactive;

namespace Caltevia.Manager.Mobile.OperationsNew
{
	public interface IOperationManager
	{
		IObservable<Unit> Execute( IOperation operation );
	}
}
