/*
 * Hosts the Xamarin.Forms app on Android. OnCreate registers itself as the current activity and
 * initializes Forms and plugins. It builds startup settings from any notification that launched
 * it, then loads App and attaches Raygun error reporting. A launching notification's Guid and data
 * reach App through StartupSettings, and the matching system notification is cancelled. Flushing
 * the cache on destroy and forwarding permission results to Essentials complete the lifecycle.
 */
using Android.App;
using Android.Content.PM;
using System;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Akavache;
using Caltevia.Manager.Mobile.Services;
using Android.Content;
using Caltevia.Manager.Mobile.Model;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup;
using Xamarin.Essentials;
using Mindscape.Raygun4Net;

namespace Caltevia.Manager.Mobile.Droid
{
    /// <summary>
    /// The activity handles size and orientation changes itself instead of being recreated.
    /// SplashActivity is the launcher, so this one is not.
    /// </summary>
    [Activity(Label = "Caltevia Manager"
              , Icon = "@drawable/icon"
              , MainLauncher = false
              , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation
              , ScreenOrientation = ScreenOrientation.Portrait
              , Theme = "@style/MainTheme"
              , WindowSoftInputMode = SoftInput.AdjustPan
    )]
    public class MainActivity : FormsAppCompatActivity
    {
        public static string TAG = "Caltevia.Manager.Mobile";

        public static MainActivity CurrentActivity { get; private set; }

        protected override void OnCreate(Bundle bundle) 
        {
            // Set first so static accessors and the current-activity plugin see this instance
            // before any initialization needs it.
            CurrentActivity = this;
            CrossCurrentActivity.Current.Activity = this;
            // Layout resources must be assigned before base.OnCreate reads them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            Log.Debug(TAG, "Initializing Xamarin Forms...");
            // Flags must be set before Forms.Init, here to enable the experimental Expander
            // control.
            Xamarin.Forms.Forms.SetFlags(new [] {
                "Expander_Experimental"
            });
            Xamarin.Forms.Forms.Init(this, bundle);
            Log.Debug(TAG, "...done");

            base.OnCreate(bundle);

            // Read before App is built, since App receives these settings in its constructor.
            var startup = GetStartupSettings();

            //Plugins
            Log.Debug(TAG, "Initialize plugins...");
            InitializePlugins( bundle );

            //Loading startup app
            var app = new App(startup);
            Log.Debug(TAG, "Loading application...");
            LoadApplication(app);

            Log.Debug(TAG, "Registering raygun...");
            RegisterRaygun(app);

            Log.Debug(TAG, "Loaded!");
        }

        private StartupSettings GetStartupSettings()
        {
            StartupSettings startup = new StartupSettings();

            CheckNotification(startup);
            if ( startup.NotificationId.HasValue )
            {
                // Cancels by the Guid's hash code, so only a notification posted under that same
                // int id is removed.
                ClearFromNotificationCenter( startup.NotificationId.Value.GetHashCode() );
            }
            return startup;
        }

        private void ClearFromNotificationCenter( int notificationIdValue )
        {
            NotificationManager.FromContext( this ).Cancel( notificationIdValue );
        }

        private void CheckNotification( StartupSettings startup )
        {
            if (Intent.Extras != null && Intent.Extras.ContainsKey("NEW-NOTIFICATION"))
            {
                Log.Debug( TAG, "Has notification" );
                // Guid.Parse throws if the extra is not a GUID string, which stops OnCreate.
                startup.NotificationId = System.Guid.Parse( Intent.Extras.GetString( "NEW-NOTIFICATION" ) );
                startup.NotificationData = Intent.Extras.GetString( "NEW-NOTIFICATION-DATA" );
                Log.Debug( TAG, "Data::" + startup.NotificationData );
            }
        }


        protected override void OnDestroy()
        {
            // Writes pending cache entries before the activity goes away.
            BlobCache.LocalMachine.Flush();
            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarded so Xamarin.Essentials permission requests receive their result.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        private void InitializePlugins( Bundle bundle )
        {
            Popup.Init(this,bundle);
            Xamarin.FormsGoogleMaps.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this,bundle);
        }

        private void RegisterRaygun(App app)
        {
            RaygunClient.Attach(Configuration.RaygunApiKey);
            // The handler reads LoggedInUserId each time a report is sent. Reports therefore carry
            // the user signed in at that moment, or a fixed identifier when nobody is.
            RaygunClient.Current.SendingMessage += (sender, args) =>
            {
                args.Message.Details.User = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage(
                    app.LoggedInUserId?.ToString() ?? "11111111-1111-1111-1111-111111111111");
            };
        }
    }
}
