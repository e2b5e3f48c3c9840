/*
 * Builds an observable user notification for a given operation.
 */
using System;
using Caltevia.Manager.Mobile.OperationsNew;

namespace Caltevia.Manager.Mobile.Services
{
	public interface IUserNotificationProvider
	{
		IObservable<UserNotification> CreateUserNotification( IOperation operation );
	}
}
