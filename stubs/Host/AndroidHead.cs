// Stands in for the Android head's MainActivity (002_CalteviaManagerMobile/src/Droid/MainActivity.cs):
// sets Forms up headless, registers the device services, builds the App and starts it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Caltevia.Manager.Mobile.Authorization;
using Caltevia.Manager.Mobile.Droid.Services;
using Caltevia.Manager.Mobile.Forms.Features.Login;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Host
{
    /// <summary>
    /// The set-up the host program and the tests share.
    /// </summary>
    public class AndroidHead
    {
        public HeadlessForms Forms { get; }

        public App App { get; private set; }

        /// <summary>Raised when the app asks to close, as Back on the login page does.</summary>
        public event Action Closed;

        public AndroidHead(TextWriter output, string dataFolder)
        {
            Forms = new HeadlessForms(output, dataFolder);
            DependencyService.Register<IOAuth2ClientIdentityProvider, AndroidOAuth2ClientIdentityProvider>();
            DependencyService.RegisterSingleton<IToast>(new Toaster(Forms));
            DependencyService.RegisterSingleton<IDebugLogger>(new DebugLogger(Forms));
            DependencyService.RegisterSingleton<IErrorLogger>(new ErrorLogger(Forms));
            DependencyService.RegisterSingleton<IRuntimeInformation>(new RuntimeInformation());
            DependencyService.RegisterSingleton<INotificationRegistration>(new NotificationRegistration(Forms));
            DependencyService.RegisterSingleton<IDeviceNotificationSender>(new DeviceNotificationSender(Forms));
            DependencyService.RegisterSingleton<IAttachmentManager>(new AttachmentManager(Forms));
            DependencyService.RegisterSingleton<IImageResizer>(new ImageResizer());
            DependencyService.RegisterSingleton<IAndroidMethods>(new AndroidMethods(this));
            DependencyService.RegisterSingleton<IMainThreadScheduler>(new MainThreadScheduler(Forms.Loop));
        }

        /// <summary>
        /// What MainActivity.OnCreate does: the start-up settings from the intent extras, given
        /// here as NAME=VALUE arguments (NEW-NOTIFICATION, NEW-NOTIFICATION-DATA), then the App,
        /// loaded and started on the main thread.
        /// </summary>
        public void Start(params string[] extras)
        {
            var startup = new StartupSettings();
            var values = extras.Select(e => e.Split(new[] { '=' }, 2)).Where(e => e.Length == 2).ToDictionary(e => e[0], e => e[1]);
            if (values.TryGetValue("NEW-NOTIFICATION", out var id))
            {
                startup.NotificationId = Guid.Parse(id);
                startup.NotificationData = values.TryGetValue("NEW-NOTIFICATION-DATA", out var data) ? data : null;
            }
            Forms.Loop.Invoke(() =>
            {
                // A new App becomes Application.Current only where none is, as in a new process;
                // an App started before it in this process no longer hears the login, nor the
                // network, as the head's destruction cleans an app up.
                if (Application.Current != null)
                {
                    MessagingCenter.Unsubscribe<LoginPageModel>(Application.Current, Messaging.LoginSucceeded);
                    typeof(Application).GetMethod("CleanUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Application.Current, null);
                }
                Application.Current = null;
                App = new App(startup);
                Forms.FollowedApp = App;
                App.SendStart();
            });
        }

        /// <summary>
        /// Lets the running work settle, then sends the app to sleep, as leaving it on a phone does.
        /// </summary>
        public void Stop()
        {
            Forms.WaitUntilIdle(TimeSpan.FromSeconds(1));
            Forms.Loop.Invoke(() => App.SendSleep());
            Forms.WaitUntilIdle(TimeSpan.FromSeconds(1));
        }

        public void Close()
        {
            Forms.Print("close");
            Closed?.Invoke();
        }
    }
}
