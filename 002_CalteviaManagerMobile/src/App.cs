/*
 * Builds the Xamarin.Forms application object. The startup constructor configures components and
 * the IoC container with the connectivity sampled at launch, roots a FreshMvvm navigation
 * container at the startup page model and subscribes to the login-succeeded message. Start and
 * resume keep a single connection-status subscription. Its callback records the status, recolours
 * the navigation bar, passes the state to the operation manager and, when online, runs pending
 * operations. Settings such as developer mode, last view and culture live in Properties, while the
 * logged-in user lives only in the RuntimeProperties dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Akavache;
using FreshMvvm;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.Features;
using Caltevia.Manager.Mobile.Forms.Features.Login;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Forms.Startup;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.OperationsNew;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Device = Xamarin.Forms.Device;

namespace Caltevia.Manager.Mobile
{
    public partial class App : Application
    {
        public string LoggedInUsername
        {
            // A missing key gives null, and a stored value that is not a string also gives null
            // because of the as cast.
            get => (RuntimeProperties.ContainsKey("LoggedInUsername") ? RuntimeProperties["LoggedInUsername"] : null) as string;
            set => RuntimeProperties["LoggedInUsername"] = value;
        }        

        public Guid? LoggedInUserId
        {
            // A missing key gives null, but the explicit cast throws if a non-Guid value was
            // stored under this key.
            get => RuntimeProperties.ContainsKey("LoggedInUserId") ? (Guid?)RuntimeProperties["LoggedInUserId"] : null;
            set => RuntimeProperties["LoggedInUserId"] = value;
        }

        /// <summary>
        /// Stays false until the first connection-status callback assigns ConnectionStatus.
        /// </summary>
        public bool IsConnectionAvailable => ConnectionStatus?.IsOnline ?? false;

        public bool DeveloperMode
        {
            get => Properties.ContainsKey("DeveloperMode") ? (bool)Properties["DeveloperMode"] : false;
            set => Properties["DeveloperMode"] = value;
        }

        public CodedObjectView LastVisitedView
        {
            // The setter stores the enum as an int, and the getter casts it back. When nothing has
            // been stored, Tasks is returned.
            get => Properties.ContainsKey("LastVisitedView") ? (CodedObjectView)Properties["LastVisitedView"] : CodedObjectView.Tasks;
            set => Properties["LastVisitedView"] = (int)value;
        }

        public CultureInfo SelectedCulture
        {
            // A new CultureInfo is built on every read, from the stored name if present, otherwise
            // from the device's current UI culture name. This is why ChangeCulture compares
            // cultures with Equals rather than by reference.
            get
            {
                string culture = "en-GB";

                if (Properties.ContainsKey("SelectedCulture"))
                {
                    culture = Properties["SelectedCulture"].ToString();
                }
                else
                {
                    culture = CultureInfo.CurrentUICulture.Name;
                }
                return new CultureInfo(culture);
            }
            // Only the culture name is stored, so the value round-trips through the getter's
            // string path. It reaches storage only after SavePropertiesAsync, as ChangeCulture
            // does.
            set => Properties["SelectedCulture"] = value.Name;
        }

        public static App CurrentApp => Current as App;

        public static Color DefaultBarBackgroundColor => CalteviaMobileTheme.DefaultBarBackgroundColor;

        /// <summary>
        /// The platform registers its UI-thread scheduler in the DependencyService before the app starts.
        /// </summary>
        public static IScheduler MainThreadScheduler => DependencyService.Get<IMainThreadScheduler>();

        public static TimeService Time => FreshIOC.Container.Resolve<TimeService>();

        /// <summary>
        /// Null when the main page is not a FreshNavigationContainer, or when its current page has
        /// no page model.
        /// </summary>
        public IPageModelCoreMethods CoreMethods => (MainPage as FreshNavigationContainer)?.CurrentPage?.GetModel()?.CoreMethods;
        
        public NavigationPage RootNavigationPage { get; set; }

        /// <summary>
        /// Created lazily from SelectedCulture on first use. ChangeCulture replaces the cached
        /// instance so that later reads use the new culture.
        /// </summary>
        public Resources Translations =>
            translations
            ?? (translations = new Resources(CurrentApp.SelectedCulture));

        public ConnectionStatus ConnectionStatus { get; private set; }

        /// <summary>
        /// A plain in-memory dictionary that is never written to Properties, so the login values
        /// held here do not outlive the process.
        /// </summary>
        public IDictionary<string, object> RuntimeProperties { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Only configures components and loads the XAML, leaving no main page, IoC setup or
        /// message subscription in place.
        /// </summary>
        public App()
        {
            ComponentsConfigure.Configure();
            InitializeComponent();
        }

        public App(StartupSettings startup)
        {
            // Kept so the startup page model can receive it as its initialisation data.
            this.startup = startup;

            ComponentsConfigure.Configure();
            InitializeComponent();

            Current.Resources["ActiveStatusColor"] = CalteviaMobileTheme.OpenStatusColor;
            Current.Resources["InProgressStatusColor"] = CalteviaMobileTheme.InProgressStatusColor;
            Current.Resources["FinishedStatusColor"] = CalteviaMobileTheme.FinishedStatusColor;

            Current.Properties["VersionIsChecked"] = "";


            // Connectivity is sampled once here. Later changes arrive through the subscription
            // made in RegisterConnectionStatusChanges.
            IocConfigure.Configure(Connectivity.NetworkAccess.IsConnected()
                ? ConnectionState.Online
                : ConnectionState.Offline
            );

            var rootPage = FreshPageModelResolver.ResolvePageModel<StartupPageModel>(this.startup);
            var navigationPage = new FreshNavigationContainer(rootPage)
            {
                BarBackgroundColor = DefaultBarBackgroundColor,
                BarTextColor = Color.White
            };

            // A successful login on the login page model triggers InitializeAppState.
            MessagingCenter.Subscribe<LoginPageModel>(
                this,
                Services.Messaging.LoginSucceeded,
                OnLoginSucceeded
            );

            MainPage = navigationPage;
            RootNavigationPage = navigationPage;
        }

        public static void SetNavigationBarBackgroundColor(Color navigationBarBackgroundColor)
        {
            // Only the current page of the first modal NavigationPage is checked. If that page
            // draws its own virtual bar, its colour is set directly. Otherwise the root navigation
            // bar is recoloured on the main thread.
            var page = (CurrentApp.RootNavigationPage.Navigation.ModalStack.FirstOrDefault() as
                NavigationPage)?.CurrentPage;
            if (page is IHaveVirtualNavigationBar pageWithVirtualNavigation)
            {
                pageWithVirtualNavigation.NavigationBarBackgroundColor = navigationBarBackgroundColor;
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                    CurrentApp.RootNavigationPage.BarBackgroundColor = navigationBarBackgroundColor);
            }
        }

        private readonly StartupSettings startup;
        private IDisposable unregisterConnectionStatusChange;
        private Resources translations;

        private async void OnLoginSucceeded(LoginPageModel obj) => await InitializeAppState();

        async Task InitializeAppState()
        {
            var appStartupService = FreshIOC.Container.Resolve<IAppStartupService>();
            // The member-data refresh is started but not awaited, so the login handler returns at
            // once.
            _ = appStartupService.RefreshMemberData().ConfigureAwait(false);
        }

        protected override void OnStart()
        {
            // The Akavache cache is initialised before the status subscription can trigger any
            // work, and OnResume repeats this.
            BlobCache.EnsureInitialized();

            RegisterConnectionStatusChanges();
            SetThreadCulture();
        }

        /// <summary>
        /// Logs the log-off on sleep. Because this is async void, the platform does not wait for
        /// the log call to finish.
        /// </summary>
        protected override async void OnSleep() => await FlushLog();

        protected override void OnResume()
        {
            BlobCache.EnsureInitialized();
            RegisterConnectionStatusChanges();
            // If the visible page model is an ApplicationPageModel, it is flagged with
            // LogResumeLoginRequested after the resume.
            if ((MainPage as FreshNavigationContainer)?.CurrentPage?.GetModel() is ApplicationPageModel m)
            {
                m.LogResumeLoginRequested = true;
            }
        }

        protected override void CleanUp()
        {
            base.CleanUp();

            // Disposes the status subscription and tells the provider the app is sleeping.
            UnregisterConnetionStatusChanges();
        }

        private void SetThreadCulture()
        {
            CultureInfo.DefaultThreadCurrentCulture = SelectedCulture;
            CultureInfo.DefaultThreadCurrentUICulture = SelectedCulture;
        }

        public async Task ChangeCulture(CultureInfo newCulture, bool popToRoot = true)
        {
            // An equal culture returns early, with no save, thread-culture change or navigation.
            if(Equals(SelectedCulture, newCulture))
            {
                return;
            }

            SelectedCulture = newCulture;
            translations = new Resources(newCulture);

            // The new culture name is saved before the thread defaults are switched.
            await SavePropertiesAsync();

            SetThreadCulture();

            if (popToRoot)
            {
                // Returns to the root page without animation, marshalled to the main thread.
                Device.BeginInvokeOnMainThread(() => CoreMethods.PopToRoot(false));
            }
        }

        public static async Task LogLogIn(bool forcelog = false, bool resumed = false)
        {
            await FreshIOC.Container.Resolve<UsageLogMessages>().LogLogIn(forcelog, resumed);
        }

        private static async Task FlushLog()
        {
            await FreshIOC.Container.Resolve<UsageLogMessages>().LogLogOff();
        }

        private void RegisterConnectionStatusChanges()
        {
            IConnectionStatusProvider connectionStatusProvider = FreshIOC.Container.Resolve<IConnectionStatusProvider>();

            // The null check keeps a resume after start from adding a second subscription, while
            // AppResumed is still signalled on every call.
            if (unregisterConnectionStatusChange == null)
            {
                unregisterConnectionStatusChange = connectionStatusProvider.OnConnectionStatusChanges(ConnectionStateChanged);
            }

            connectionStatusProvider.AppResumed();
        }

        private void UnregisterConnetionStatusChanges()
        {
            if (unregisterConnectionStatusChange != null)
            {
                unregisterConnectionStatusChange.Dispose();
                unregisterConnectionStatusChange = null;
            }

            IConnectionStatusProvider connectionStatusProvider = FreshIOC.Container.Resolve<IConnectionStatusProvider>();

            connectionStatusProvider.AppSleep();
        }

        private void ConnectionStateChanged(ConnectionStatus status)
        {
            // The status is stored first, so IsConnectionAvailable already reflects it when the
            // later steps run.
            ConnectionStatus = status;
            SetConnectivityIndicator(status.IsOnline);
            FreshIOC.Container.Resolve<IOperationManagerAdmin>().SetConnectivity(status.State);
            if(status.IsOnline) {
                // Pending operations run only on a transition to online, and they use the current
                // translations.
                FreshIOC.Container.Resolve<AppOperationService>().ExecutePendingOperations(Translations);
            }
        }

        private static void SetConnectivityIndicator(bool isConnected)
        {

            // While offline, the bar is always shown in the disconnected colour, whatever page is
            // visible.
            if (!isConnected)
            {
                SetNavigationBarBackgroundColor(CalteviaMobileTheme.DisconnectedBarBackground);
            }
            else
            {
                // An CalteviaContentPage can apply its own bar style; the default colour is used
                // only when it is some other page or UpdateStyle returns false.
                if (CurrentApp.RootNavigationPage.CurrentPage is not CalteviaContentPage || !((CalteviaContentPage)CurrentApp.RootNavigationPage.CurrentPage).UpdateStyle())
                {
                    SetNavigationBarBackgroundColor(DefaultBarBackgroundColor);
                }
            }
        }
    }
}
