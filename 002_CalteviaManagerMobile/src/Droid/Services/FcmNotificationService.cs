/*
 * Turns incoming Firebase data messages into system notifications. The payload entry of the
 * message data becomes a GMNotification. If the container can resolve the app's
 * INotificationService, that service builds it; otherwise plain JSON deserialization builds it and
 * gives it a new Guid id. ShowNotification then posts it on the main channel, and tapping it opens
 * MainActivity with the id and the serialized notification as extras.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Util;
using AndroidX.Core.App;
using Firebase.Messaging;
using FreshMvvm;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Model;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FcmNotificationService : FirebaseMessagingService
    {
        readonly string TAG = "Caltevia.Manager.Mobile.FcmNotificationService";

        public override async void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);

            GMNotification gmMessage = await GetGMMessage(message.Data);              
            if (gmMessage is null)
                return;


            ShowNotification(gmMessage);
        }

        void ShowNotification(GMNotification notification)
        {
            // ClearTop brings an existing MainActivity to the front and closes the activities
            // above it, instead of stacking another copy.
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("NEW-NOTIFICATION", notification.Id.ToString());          
            intent.PutExtra("NEW-NOTIFICATION-DATA", JsonConvert.SerializeObject(notification));

            // The request code here and the notification id below both come from the Guid's hash.
            // So each notification gets its own PendingIntent, and posting the same Id again
            // replaces the one shown. UpdateCurrent refreshes the extras of a matching intent.
            var pendingIntent = PendingIntent.GetActivity(this, notification.Id.GetHashCode(), intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);

            var notificationTitle = notification.CodedObjectName;
            var notificationMessage = notification.Message;

            var soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
          
            var notificationBuilder = new NotificationCompat.Builder(this, NotificationTopics.GM_NOTIFICATION_MAIN_CHANNEL_ID)
                .SetSmallIcon(Droid.Resource.Drawable.notification_icon)                
                .SetContentTitle(notificationTitle)
                .SetContentText(notificationMessage)
                .SetSound(soundUri)
                .SetAutoCancel(true)
                .SetPriority((int)NotificationPriority.High)
                .SetContentIntent(pendingIntent);

            var notificationManager = NotificationManagerCompat.From(this);
            notificationManager.Notify(notification.Id.GetHashCode(), notificationBuilder.Build());
        }

        private async Task<GMNotification> GetGMMessage(IDictionary<string, string> data)
        {
            // Null data or a missing payload key gives an empty message, and the method then
            // returns null, so nothing is shown.
            string message = data?.ContainsKey("payload") ?? false ? data["payload"] : string.Empty;
            if (!string.IsNullOrEmpty(message))
            {
                Log.Info(TAG, message);
                try
                {
                    GMNotification notification;
                    INotificationService localService = null;
                    try
                    {
                        //Local service instance when opened
                        localService = FreshIOC.Container.Resolve<INotificationService>();
                    }
                    catch (Exception)
                    {
                        Log.Debug(TAG, "cannot have local notification service");
                    }


                    if (localService != null)
                    {
                        Log.Info(TAG, "has a local service");
                        // The raw payload string is handed over unparsed, and the service builds
                        // the notification from it.
                        notification = await localService.ProcessNotification(message);
                    }
                    else
                    {
                        // If the payload deserializes to null, setting Id throws. That error and
                        // any parse error are logged by the outer catch, and the method returns
                        // null.
                        notification = JsonConvert.DeserializeObject<GMNotification>(message);
                        notification.Id = Guid.NewGuid();
                    }
                    Log.Info(TAG, "notification processed");
                    return notification;

                }
                catch (Exception e)
                {
                    Log.Error(TAG, e.Message + e.StackTrace);
                }
                
            }

            return null;
        }

    }
}
