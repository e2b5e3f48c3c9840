/*
 * Turns a UserNotification into a GMNotification, hands it to the local notification service, then
 * posts an Android system notification for it. Send runs CreateNotification before
 * ShowDeviceNotification, so the service holds the notification before the user sees it. Tapping
 * the posted notification reopens MainActivity, carrying the notification's id and its JSON form
 * as intent extras.
 */
using Android.App;
using Android.Content;
using Android.Media;
using AndroidX.Core.App;
using FreshMvvm;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Model.Services;
using Caltevia.Manager.Mobile.Services;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using static AndroidX.Core.App.NotificationCompat;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    public class LocalDeviceNotificationSender : IDeviceNotificationSender
    {
        public void Send(UserNotification source)
        {
            GMNotification notification = CreateNotification(source);
            ShowDeviceNotification(notification);
        }

        private GMNotification CreateNotification(UserNotification source)
        {
            // ReceivedAt is stamped with the current UTC time and a new Guid is assigned, so every
            // call yields a distinct notification even for the same source.
            var notification = new GMNotification
            {
                CodedObjectId = source.CodedObjectId,
                CustomerId = source.CustomerId,
                UserId = source.UserId,
                SourceObjectId = source.SourceObjectId,
                SourceObjectOwnerId = source.SourceObjectOwnerId,
                SourceObjectType = SourceObjectTypeHelper.MakeString(source.SourceObjectType),
                Message = source.Message,
                CodedObjectName = source.Title,
                ReceivedAt = DateTime.UtcNow,
                IconType = source.IconType,
                Id = Guid.NewGuid()
            };

            // When the FreshIOC container returns null, a service is built from DependencyService
            // registrations instead.
            var notificationService = FreshIOC.Container.Resolve<LocalNotificationService>() ?? BootNotificationService();

            notificationService.ReceiveNotification(notification);

            return notification;
        }

        private LocalNotificationService BootNotificationService()
        {
            return new LocalNotificationService(
                DependencyService.Get<LocalRepository>(),
                DependencyService.Get<IDebugLogger>()
                );
        }

        private void ShowDeviceNotification(GMNotification notification)
        {
            var mainActivity = MainActivity.CurrentActivity;
            var intent = new Intent(mainActivity, typeof(MainActivity));
            // ClearTop makes an existing MainActivity in the task come forward with the activities
            // above it closed, rather than stacking a new copy.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("NEW-NOTIFICATION", notification.Id.ToString());
            intent.PutExtra("NEW-NOTIFICATION-DATA", JsonConvert.SerializeObject(notification));
            // The request code is the id's hash, so each notification gets its own pending intent.
            // OneShot lets that intent fire only once.
            var pendingIntent = PendingIntent.GetActivity(mainActivity, notification.Id.GetHashCode(), intent, PendingIntentFlags.OneShot);

            var androringTitle = notification.CodedObjectName;
            var androidMessage = notification.Message;
            InboxStyle androidStyle = new InboxStyle();
            androidStyle.AddLine(androidMessage);
            // When expanded, InboxStyle shows the message, the receive time and EventDetails as
            // separate lines; CreateNotification does not set EventDetails.
            androidStyle.AddLine(notification.ReceivedAt.ToString());
            androidStyle.AddLine(notification.EventDetails);
            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            // The channel id is the one NotificationRegistration creates as a channel on Android 8
            // and later.
            var notificationBuilder = new NotificationCompat.Builder(mainActivity, NotificationTopics.GM_NOTIFICATION_MAIN_CHANNEL_ID)
                            .SetSmallIcon(Droid.Resource.Drawable.notification_icon)
                            .SetContentTitle(androringTitle)
                            .SetContentText(androidMessage)
                            .SetSound(defaultSoundUri)
                            .SetPriority((int)NotificationPriority.High)
                            .SetContentIntent(pendingIntent);

            notificationBuilder.SetStyle(androidStyle);

            var notificationManager = NotificationManager.FromContext(mainActivity);
            // Uses the same hash as the request code; a later Notify with an equal id would
            // replace this notification.
            notificationManager.Notify(notification.Id.GetHashCode(), notificationBuilder.Build());
        }
    }
}
