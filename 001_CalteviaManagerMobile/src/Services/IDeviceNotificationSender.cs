/*
 * Sends a user notification to the device.
 */
namespace Caltevia.Manager.Mobile.Services
{
	public interface IDeviceNotificationSender
	{
		void Send( UserNotification notif );
	}
}
