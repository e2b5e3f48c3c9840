/*
 * Holds the Android notification channel id shared by registration and sending.
 */
namespace Caltevia.Manager.Mobile.Droid.Services
{
    public static class NotificationTopics
    {
        public static readonly string GM_NOTIFICATION_MAIN_CHANNEL_ID = "GM_NOTIFICATION_MAIN_CHANNEL_ID";
    }
}
