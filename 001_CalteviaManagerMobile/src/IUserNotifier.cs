/*
 * Shows a message from a resource key, from raw text with an optional title, or from a
 * UserNotification. Any of them can also go out as a device notification.
 */
namespace Caltevia.Manager.Mobile
{
    public interface IUserNotifier
    {
        void ShowResourceMessage(string resourceKey, bool deviceNotification = false);
        void ShowMessage(string message, string title = null, bool deviceNotification = false);
        void ShowMessage(UserNotification notif, bool deviceNotification = false);
    }
}
