/*
 * Routes user-facing messages either to a device notification or to a toast. ShowResourceMessage
 * and the text overload of ShowMessage both end in the UserNotification overload, which picks the
 * channel from the deviceNotification flag.
 */
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    /// <summary>
    /// Shows a message as a toast, or as a device notification when asked.
    /// </summary>
    public class FormsAppUserNotifier : IUserNotifier
    {
        private readonly IToast toaster;
        private readonly IDeviceNotificationSender deviceNotificationSender;

        public FormsAppUserNotifier(IToast toaster, IDeviceNotificationSender deviceNotificationSender)
        {
            this.toaster = toaster;
            this.deviceNotificationSender = deviceNotificationSender;
        }

        public void ShowResourceMessage(string resourceKey, bool deviceNotification = false)
        {
            // The key is looked up in the app's current translations at call time, and no title is
            // set.
            ShowMessage(App.CurrentApp.Translations.GetText(resourceKey), null, deviceNotification);
        }

        public void ShowMessage(string message, string title = null, bool deviceNotification = false)
        {
            // The notification is marked with UserNotification.NoCodedObject, and a null title is
            // passed through unchanged.
            ShowMessage(new UserNotification(message) { Title = title, CodedObjectId = UserNotification.NoCodedObject }, deviceNotification);
        }

        public void ShowMessage(UserNotification notif, bool deviceNotification = false)
        {
            if (deviceNotification)
            {
                deviceNotificationSender.Send(notif);
            }
            else
            {
                // Callers may be on a worker thread, e.g. when queued operations are replayed.
                Device.BeginInvokeOnMainThread(() => toaster.ShowToast(notif.Message));
            }
        }
    }
}
