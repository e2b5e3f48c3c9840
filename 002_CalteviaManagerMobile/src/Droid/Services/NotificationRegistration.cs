/*
 * Registers and unregisters the app for push notifications through FcmNotificationRegistration,
 * but only when runtime information reports Google Play services as available. Registration needs
 * a running MainActivity and creates the notification channel before FCM registration. Exceptions
 * raised inside either method are caught and passed to the IErrorLogger resolved from FreshIOC at
 * construction, so the returned tasks complete without faulting.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using FreshMvvm;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using AndroidApp = Android.App;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    public class NotificationRegistration : INotificationRegistration
    {
        private readonly string TAG = "Caltevia.Manager.Mobile.NotificationRegistration";

        private AndroidRuntimeInformation runtimeInformation;
        private FcmNotificationRegistration fcmNotificationRegistration;
        private IErrorLogger errorLogger;

        public NotificationRegistration()
        {
            this.runtimeInformation = new AndroidRuntimeInformation();
            this.fcmNotificationRegistration = new FcmNotificationRegistration();
            // Resolved once here and reused for every later error.
            this.errorLogger = FreshIOC.Container.Resolve<IErrorLogger>();
        }

        public async Task RegisterForAppNotifications()
        {
            try
            {
                // Throwing routes the missing-UI case to the error logger, and FCM registration is
                // skipped.
                if (MainActivity.CurrentActivity == null)
                {
                    throw new InvalidOperationException("UI is not running!");
                }

                if (runtimeInformation.IsGooglePlaySercicesAvailable)
                {
                    Log.Debug(TAG, "Creating notification channel");
                    // The channel exists before FCM registration, so notifications arriving
                    // afterwards have a channel to post to.
                    CreateNotificationChannel(MainActivity.CurrentActivity);

                    await this.fcmNotificationRegistration.RegisterFirebaseCloudMessaging();
                }
            }
            catch (Exception ex)
            {
                this.errorLogger.Log(ex);
            }
        }

        public async Task UnRegisterForAppNotifications()
        {
            try
            {
                if (this.runtimeInformation.IsGooglePlaySercicesAvailable)
                {
                    Log.Debug(TAG, "Unregister notifications");
                    await this.fcmNotificationRegistration.UnregisterFirebaseCloudMessaging();
                }
            }
            catch (Exception ex)
            {
                this.errorLogger.Log(ex);
            }
        }

        private void CreateNotificationChannel(Context context)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                Log.Debug(TAG, "No need for channel.");
                return; // Notification channels are new in API 26 (and not a part of the support library). There is no need to create a notification channel on older versions of Android.
            }

            // Android keeps an existing channel with the same id, so creating it again on each
            // registration is harmless.
            var channel = new AndroidApp.NotificationChannel(NotificationTopics.GM_NOTIFICATION_MAIN_CHANNEL_ID, "System notifications", AndroidApp.NotificationImportance.Default);
            var mgr = (AndroidApp.NotificationManager)context.GetSystemService(Context.NotificationService);
            mgr.CreateNotificationChannel(channel);

            Log.Debug(TAG, "Channel created.");
        }
    }
}
