/*
 * Internal hook that receives a new connection state.
 */
using Caltevia.Manager.Mobile.Model;


namespace Caltevia.Manager.Mobile.Services
{
	interface INotifyConnectionStatusChange
	{
		void NotifyConnectionChange( ConnectionState newState );
	}
}
