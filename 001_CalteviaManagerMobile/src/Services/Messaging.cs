/*
 * Holds string keys as public members; the first four are static fields that code can reassign,
 * and the last two are constants compiled into their callers.
 */
namespace Caltevia.Manager.Mobile.Services
{
    public sealed class Messaging
    {
        public static string LoginSucceeded = "LOGIN-SUCCEEDED";
        public static string LogUsageData = "LOG-USAGE-DATA";
        public static string OfflineOperationsExecuted = "OFFLINE-OPERATIONS-EXECUTED";
        public static string ConnectivityChange = "CONNECTION-STATUS-CHANGE";

        public const string NewNotification = "NEW-NOTIFICATION";
        public const string NewNotificationData = "NEW-NOTIFICATION-DATA";
    }
}
