// Stands in for the Android head's device services (002_CalteviaManagerMobile/src/Droid/Services),
// which use Android APIs and can't be built here: each prints what the phone would show.
using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using FreshMvvm;
using SkiaSharp;

namespace Caltevia.Manager.Mobile.Host
{
    public class Toaster : IToast
    {
        private readonly HeadlessForms forms;
        public Toaster(HeadlessForms forms) => this.forms = forms;
        public void ShowToast(string message) => forms.Print("toast: " + message);
    }

    public class DebugLogger : IDebugLogger
    {
        private readonly HeadlessForms forms;
        public DebugLogger(HeadlessForms forms) => this.forms = forms;
        public void Log(string message) => forms.Print("log: " + message);
    }

    public class ErrorLogger : IErrorLogger
    {
        private readonly HeadlessForms forms;
        public ErrorLogger(HeadlessForms forms) => this.forms = forms;
        public void Log(Exception exception) => forms.Print("error: " + exception);
    }

    public class RuntimeInformation : IRuntimeInformation
    {
        public DateTime PackageUpdateTime => File.GetLastWriteTime(typeof(App).Assembly.Location);
        // The head's own assembly, as on the phone.
        public string AssemblyVersion => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public string DeviceVersion => $"Host {System.Runtime.InteropServices.RuntimeInformation.OSDescription} ({Xamarin.Forms.Device.RuntimePlatform})";
        public bool IsMapAvailable => true;
        public string PlatformStoreAddress => "https://play.google.com/store/apps/details?id=mobile.caltevia.manager";
    }

    /// <summary>
    /// A device without the push service: registering and unregistering only print.
    /// </summary>
    public class NotificationRegistration : INotificationRegistration
    {
        private readonly HeadlessForms forms;
        public NotificationRegistration(HeadlessForms forms) => this.forms = forms;
        public Task RegisterForAppNotifications() { forms.Print("notifications: register"); return Task.CompletedTask; }
        public Task UnRegisterForAppNotifications() { forms.Print("notifications: unregister"); return Task.CompletedTask; }
    }

    /// <summary>
    /// Records a user notification in the app's notification list and prints it, as the phone
    /// shows it in its notification bar.
    /// </summary>
    public class DeviceNotificationSender : IDeviceNotificationSender
    {
        private readonly HeadlessForms forms;
        public DeviceNotificationSender(HeadlessForms forms) => this.forms = forms;

        public void Send(UserNotification source)
        {
            FreshIOC.Container.Resolve<LocalNotificationService>().ReceiveNotification(new GMNotification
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
            });
            forms.Print($"notification: {source.Title}: {source.Message}");
        }
    }

    /// <summary>
    /// Saves attachments under the host's data folder; opening one prints it.
    /// </summary>
    public class AttachmentManager : IAttachmentManager
    {
        private readonly HeadlessForms forms;
        public AttachmentManager(HeadlessForms forms) => this.forms = forms;

        public string SaveAttachment(string uniqueId, string filename, byte[] contents)
        {
            var folder = Path.Combine(forms.DataFolder, "Download", uniqueId ?? string.Empty);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, Path.GetFileName(filename));
            File.WriteAllBytes(path, contents);
            return path;
        }

        public bool ShowDocumentFile(string filepath, string mimetype, string chooserTitle = "")
        {
            forms.Print($"open: {filepath} ({mimetype})");
            return File.Exists(filepath);
        }
    }

    public class ImageResizer : IImageResizer
    {
        /// <summary>
        /// Unless exactSize, the height follows the width and keeps the aspect ratio.
        /// </summary>
        public Task<byte[]> ResizeImage(byte[] imageData, float width, float height, bool exactSize = false)
        {
            using (var original = SKBitmap.Decode(imageData))
            {
                var resizedHeight = exactSize ? (int)height : (int)(width / original.Width * original.Height);
                using (var resized = original.Resize(new SKImageInfo((int)width, resizedHeight), new SKSamplingOptions(SKFilterMode.Linear)))
                using (var image = SKImage.FromBitmap(resized))
                    return Task.FromResult(image.Encode(SKEncodedImageFormat.Jpeg, 100).ToArray());
            }
        }
    }

    public class AndroidMethods : IAndroidMethods
    {
        private readonly AndroidHead head;
        public AndroidMethods(AndroidHead head) => this.head = head;
        public void CloseApp() => head.Close();
    }

    /// <summary>
    /// Runs Rx work on the host's main loop.
    /// </summary>
    public class MainThreadScheduler : LocalScheduler, IMainThreadScheduler
    {
        private readonly MainLoop loop;
        public MainThreadScheduler(MainLoop loop) => this.loop = loop;

        public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var inner = new SingleAssignmentDisposable();
            var cancelled = false;
            void Run() { if (!cancelled) inner.Disposable = action(this, state); }
            if (dueTime <= TimeSpan.Zero)
                loop.Post(Run);
            else
                Task.Delay(dueTime).ContinueWith(_ => loop.Post(Run));
            return new CompositeDisposable(Disposable.Create(() => cancelled = true), inner);
        }
    }
}
