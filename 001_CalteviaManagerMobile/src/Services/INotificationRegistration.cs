/*
 * Registers and unregisters the app for notifications asynchronously.
 */
using System.Threading.Tasks;


namespace Caltevia.Manager.Mobile.Services
{
	public interface INotificationRegistration
	{
		Task RegisterForAppNotifications();
		Task UnRegisterForAppNotifications();
	}
}
