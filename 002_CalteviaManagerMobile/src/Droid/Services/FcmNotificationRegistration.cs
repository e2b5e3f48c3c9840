/*
 * Keeps this device's Firebase token registered with the server. A token refresh first stores the
 * new device token in ObjectCache and then registers, so registration reads the fresh value.
 * Registration falls back to the live Firebase token when none is cached, and only while logged in
 * stores the id the server returns under a second cache key. Unregistration deletes the Firebase
 * instance id, deregisters the stored server id while logged in, and then clears both keys. Every
 * service is resolved from FreshIOC on each call.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Util;
using Firebase.Iid;
using FreshMvvm;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Services.Login;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.ServerIntegration.Models.DeviceRegistration;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FcmNotificationRegistration : FirebaseInstanceIdService
    {
        private readonly string TAG = "Caltevia.Manager.Mobile.FcmNotificationService";
        public override void OnTokenRefresh()
        {
            // Runs on a background task so the refresh callback returns at once. The save is
            // awaited before registering because registration reads the cached token.
            Task.Run(async () =>
            {
               await SaveToken(FirebaseInstanceId.Instance.Token); 
               await RegisterFirebaseCloudMessaging();                          
            });
        }

        public async Task RegisterFirebaseCloudMessaging()
        {
            ObjectCache cache = FreshIOC.Container.Resolve<ObjectCache>();
            ILoginService loginService = FreshIOC.Container.Resolve<ILoginService>();
            GMApiClient api = FreshIOC.Container.Resolve<GMApiClient>();

            // The cached token wins over the Firebase instance token, which is only used when
            // nothing usable is stored.
            string token = await GetStoredToken(cache, cache.CreateKeyForDeviceNotificationToken());
            if (string.IsNullOrEmpty(token))
                token = FirebaseInstanceId.Instance.Token;

            if (string.IsNullOrEmpty(token))
            {
                Log.Debug(TAG, "No firebase token, can't register notifications");
                return;
            }
            if (loginService.IsLoggedIn())
            {
                // On failure this returns an empty string, which is stored anyway. GetStoredToken
                // later treats it as absent, so unregistration then returns early.
                string serverId = await SendRegistrationToServer(api, token);
                await cache.InsertObjectPermanently(cache.CreateKeyForServerNotificationId(), new DeviceNotificationToken { DeviceToken = serverId });

                Log.Debug(TAG, $"Token is registered to server.");
            }

        }

        public async Task UnregisterFirebaseCloudMessaging()
        {
            ObjectCache cache = FreshIOC.Container.Resolve<ObjectCache>();
            ILoginService loginService = FreshIOC.Container.Resolve<ILoginService>();
            GMApiClient api = FreshIOC.Container.Resolve<GMApiClient>();

            // DeleteInstanceId blocks while it talks to Firebase, so it runs on a worker thread.
            await Task.Run(() =>
            {
                FirebaseInstanceId.Instance.DeleteInstanceId();

            });

            string serverId = await GetStoredToken(cache, cache.CreateKeyForServerNotificationId());

            if (string.IsNullOrEmpty(serverId))
            {
                Log.Debug(TAG, "No firebase token, can't unregister notifications");
                return;
            }
            // When the user is logged out, the server id and device token stay cached, so a later
            // call made while logged in can still deregister.
            if (loginService.IsLoggedIn())
            {              
                await SendUnRegistrationToServer(api, serverId);

                Log.Debug(TAG, $"Token is unregistered from server.");

                await cache.DeleteObject(cache.CreateKeyForServerNotificationId());
                await cache.DeleteObject(cache.CreateKeyForDeviceNotificationToken());
            }

        }

        private async Task SaveToken(string newToken)
        {
            Log.Debug(TAG, "New refreshed token received.");
            ObjectCache cache = FreshIOC.Container.Resolve<ObjectCache>();
            string key = cache.CreateKeyForDeviceNotificationToken();
            await cache.InsertObjectPermanently(key, new DeviceNotificationToken { DeviceToken = newToken });
        }

        // Returns null both for a missing cache entry and for a stored empty token, so callers
        // need only one IsNullOrEmpty check.
        private async Task<string> GetStoredToken(ObjectCache cache,string key)
        {
            DeviceNotificationToken token = await cache.GetObjectOrDefault<DeviceNotificationToken>(key);
            if (string.IsNullOrEmpty(token?.DeviceToken))
                return null;

            return token.DeviceToken;
        }

        // Errors are logged to the shared error logger and to logcat, then turned into an empty
        // string instead of being thrown.
        private async Task<string> SendRegistrationToServer(GMApiClient api, string token)
        {
            try
            {
                return await api.CreateOrUpdateRegistrationAsync(token, NotificationPlatform.FCM);
            }
            catch (Exception exception)
            {
                FreshIOC.Container.Resolve<IErrorLogger>().Log(exception);
                Log.Error(this.TAG, exception.Message);
            }

            return string.Empty;
        }

        private async Task<string> SendUnRegistrationToServer(GMApiClient api, string serverId)
        {
            try
            {
                return await api.DeregistrationAsync(serverId,NotificationPlatform.FCM);
            }
            catch (Exception exception)
            {
                FreshIOC.Container.Resolve<IErrorLogger>().Log(exception);
                Log.Error(this.TAG, exception.Message);
            }

            return string.Empty;
        }
    }
}
