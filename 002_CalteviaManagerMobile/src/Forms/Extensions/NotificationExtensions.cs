/*
 * FromPushNotification is true only for an INotificationTarget whose FromNotification is set, and
 * false for null or any other type. RemoveLineBreaks returns an empty string for null or empty
 * input, and otherwise turns each CRLF, CR or LF into a single space.
 */
using Caltevia.Manager.Mobile.Forms.ViewModels;

namespace Caltevia.Manager.Mobile.Forms.Extensions
{
    public static class NotificationExtensions
    {
        public static bool FromPushNotification(this object notificationTarget)
        {
            return (notificationTarget as INotificationTarget)?.FromNotification ?? false;
        }

        public static string RemoveLineBreaks(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }
    }
}
