/*
 * Backs the settings screen: it shows the signed-in user, the backend address, the cached
 * notification ids and build details, and it runs the language switch, logout and a hidden set of
 * developer tools. A language change maps the picked list entry back to a culture, empties the
 * caches and hands the culture to the app. Logout first checks the local repository for queued
 * delayed online actions and may ask for confirmation. The page subscribes to connectivity changes
 * when it appears and unsubscribes when it disappears, so the language-change availability stays
 * current only while the page is visible.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Operations;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.OperationsNew;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Services.Login;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Caltevia.Manager.Mobile.Forms.Extensions;

namespace Caltevia.Manager.Mobile.Forms.Features.Settings
{
    public partial class SettingsPage : CalteviaContentPage
	{
    }

    public class SettingsPageModel : ApplicationPageModel
    {
        private readonly ILoginService loginService;
        private readonly INotificationRegistration notificationRegistration;
        private readonly ObjectCache cache;
        private readonly ISecureCache secureCache;
        private readonly IBackendAddressManager backendAddressManager;
        /// <summary>
        /// Counts taps on the user name title toward turning on developer mode; it lives only as
        /// long as this page model and goes back to zero only after the fifth counted tap.
        /// </summary>
        private int devTapCounter;
        /// <summary>
        /// Reads and writes the flag held on App.CurrentApp, so the value is shared app-wide; this
        /// page only adds the change notification.
        /// </summary>
        public bool DeveloperMode
        {
            get => App.CurrentApp.DeveloperMode;

            set
            {
                App.CurrentApp.DeveloperMode = value;
                RaisePropertyChanged();
            }
        }
        private CultureInfo selectedCulture;
        /// <summary>
        /// The culture that AcceptCultureChange hands to the app; notifies only when Equals reports
        /// a real change, and SelectedCultureName gets no notification of its own.
        /// </summary>
        public CultureInfo SelectedCulture
        {
            get => selectedCulture;

            set
            {
                if (!Equals(value, selectedCulture))
                {
                    selectedCulture = value;
                    RaisePropertyChanged();
                }
            }
        }

        private CultureInfo deviceCulture;
        public CultureInfo DeviceCulture
        {
            get => deviceCulture;

            set
            {
                if (!Equals(value, deviceCulture))
                {
                    deviceCulture = value;
                    RaisePropertyChanged();
                }
            }
        }

        private NameIdObject selectedObject;
        /// <summary>
        /// The language entry picked in the list; compared by reference, and it also raises
        /// SelectedObjectName because that value is derived from it.
        /// </summary>
        public NameIdObject SelectedObject
        {
            get => selectedObject;

            set
            {
                if (selectedObject != value)
                {
                    selectedObject = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(SelectedObjectName));
                }
            }
        }

        private string deviceNotificationId;
        /// <summary>
        /// Filled from the object cache each time the page appears; stays null when no token is
        /// cached.
        /// </summary>
        public string DeviceNotificationId
        {
            get => deviceNotificationId;

            set
            {
                deviceNotificationId = value;
                RaisePropertyChanged();
            }
        }

        private string serverNotificationId;
        public string ServerNotificationId
        {
            get => serverNotificationId;

            set
            {
                serverNotificationId = value;
                RaisePropertyChanged();
            }
        }

        public string UsernameTitle => resources.GetText("LoginView_Username").ToUpper();

        public string Username => currentUserProvider.DisplayName;

        public string SelectedServerTitle => resources.GetText("SettingsPage_SelectedServer").ToUpper();

        public BindableCollection<NameIdObject> SelectableCultures { get; set; } = new BindableCollection<NameIdObject>();

        /// <summary>
        /// Evaluated fresh from Connectivity on every read; CrossConnectivity_ConnectivityChanged
        /// re-raises it so bindings re-read it.
        /// </summary>
        public bool CanChangeLanguage => Connectivity.NetworkAccess.IsConnected();

        public ICommand DeveloperModeCommand { get; set; }

        public ICommand NormalModeCommand { get; set; }

        public ICommand DeveloperClearCache { get; set; }

        public ICommand DeveloperRefreshOperationsCommand { get; set; }

        /// <summary>
        /// Builds a new command on each read; if the picked entry maps to no culture, the current
        /// SelectedCulture is kept and the caches are still cleared before ChangeCulture runs.
        /// </summary>
        public ICommand AcceptCultureChange => new GMAsyncCommand(async _ =>
        {
            var newCulture = GetCultutreByNameIdObject(SelectedObject);
            if (newCulture != null) { SelectedCulture = newCulture; }

            await cache.ClearCache();
            // The secure storage is cleared as well, all but the sign-in token, so the user stays
            // signed in (and in the chosen language) at the next start.
            await secureCache.ClearCache(persistAuthToken: true);
            await App.CurrentApp.ChangeCulture(SelectedCulture, true);

        }, _ => !IsBusy);

        /// <summary>
        /// Puts the language choice back to the current culture and closes the language popup.
        /// </summary>
        public ICommand CancelCultureChange => new GMAsyncCommand(async () =>
        {
            RestoreSelectedCulture();
            await PopupNavigation.Instance.SafePopAsync();
        });

        /// <summary>
        /// Checks for queued delayed online actions first. When some exist, logout goes ahead only
        /// if the user picks the logout or proceed button on the action sheet. Cancelling or dismissing the
        /// sheet keeps the session.
        /// </summary>
        public ICommand Logout => new GMAsyncCommand(async _ =>
        {
            try
            {
                using (BusyBlock())
                {
                    if (await repo.HasDelayedOnlineActionsQueued())
                    {
                        var logoutText = R("SettingsPage_Logout");
                        var proceedText = R("SettingsPage_YouHaveUnsavedChangesProceedWithLogout");
                        var action = await CoreMethods.DisplayActionSheet(
                            R("SettingsPage_LogoutQuestion"),
                            R("CreateNewMenu_Cancel"),
                            logoutText,
                            proceedText);
                        // The action sheet returns the text of the tapped button, so either
                        // destructive button logs out, while Cancel or a dismissal matches neither
                        // and keeps the session.
                        if (action == logoutText || action == proceedText) { await ExecuteLogoutActions(); }
                    }
                    else
                    {
                        await ExecuteLogoutActions();
                    }
                }
            }
            catch (System.Exception ex)
            {
                toaster.ShowToast(ex.Message);
            }
        }, _ => !IsBusy);

        public string SelectedCultureName => SelectedCulture.NativeName;

        public string SelectedObjectName => SelectedObject.Name;

        /// <summary>
        /// Resolved through DependencyService on every read, as is AssemblyVersion below.
        /// </summary>
        public System.DateTime PackageDate => DependencyService.Get<IRuntimeInformation>().PackageUpdateTime;

        public string AssemblyVersion => DependencyService.Get<IRuntimeInformation>().AssemblyVersion;

        private int width;
        public int Width
        {
            get => width; 
            set
            {
                width = value;
                RaisePropertyChanged();
            }
        }

        private int height;
        public int Height
        {
            get => height;
            set
            {
                height = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowTokens => false;
        private readonly ICurrentUserProvider currentUserProvider;

        private string selectedAddress;
        public string SelectedAddress
        {
            get => selectedAddress;

            set
            {
                if(value != selectedAddress)
                {
                    if(value != null && value.StartsWith("http"))
                    {
                        value = value.Replace(",", "\n");
                    }
                    selectedAddress = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// All commands except the operation refresh are disabled while IsBusy. The language list
        /// is filled first, and the selection then starts from the app's current culture.
        /// </summary>
        public SettingsPageModel(LocalRepository repo,
            ILoginService loginService,
            ObjectCache cache,
            ISecureCache secureCache,
            ICurrentUserProvider currentUserProvider,
            INotificationRegistration notificationRegistration,
            IBackendAddressManager backendAddressManager) : base(repo)
        {
            this.loginService = loginService;
            this.cache = cache;
            this.secureCache = secureCache;

            DeveloperModeCommand = new Command(_ => DeveloperModeTapped(), _ => !IsBusy);
            NormalModeCommand = new Command(_ => NormalModeTapped(), _ => !IsBusy);
            DeveloperClearCache = new Command(_ => ClearCache(), _ => !IsBusy);
            DeveloperRefreshOperationsCommand = new Command(RefreshOperationList);

            PopulateLanguages();
            RestoreSelectedCulture();
            this.currentUserProvider = currentUserProvider;
            this.notificationRegistration = notificationRegistration;
            this.backendAddressManager = backendAddressManager;
        }

        /// <summary>
        /// Both notification ids are read as DeviceNotificationToken under different cache keys and
        /// show only its DeviceToken. The address falls back to "backend.example" when the manager
        /// returns no current address.
        /// </summary>
        protected override async Task ViewIsAppearingAsync(object sender, System.EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);
            Connectivity.ConnectivityChanged += CrossConnectivity_ConnectivityChanged;
            
            var gmNotificationId = await cache.GetObjectOrDefault<DeviceNotificationToken>(cache.CreateKeyForDeviceNotificationToken());
            DeviceNotificationId = gmNotificationId?.DeviceToken;

            gmNotificationId = await cache.GetObjectOrDefault<DeviceNotificationToken>(cache.CreateKeyForServerNotificationId());
            ServerNotificationId = gmNotificationId?.DeviceToken;

            var address = await backendAddressManager.GetCurrent();
            SelectedAddress = address?.AddressString ?? "backend.example";

            UsageLogging.LogSetting(CurrentPage);
        }

        protected override void ViewIsDisappearing(object sender, System.EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Matches the subscription made on appearing, so repeated appearances don't stack
            // handlers.
            Connectivity.ConnectivityChanged -= CrossConnectivity_ConnectivityChanged;
        }

        private void CrossConnectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(CanChangeLanguage));
        }

        private void RestoreSelectedCulture()
        {
            SelectedCulture = App.CurrentApp.SelectedCulture;
            SelectedObject = TryGetNameIdObjectByCultureInfo(SelectedCulture);
        }

        /// <summary>
        /// Notification unregistering and the usage log-off run before LogoutAsync, while the
        /// session is still active. Only the object cache is cleared here; the secure cache is left
        /// as it is, and the root page is popped to without animation.
        /// </summary>
        private async Task ExecuteLogoutActions()
        {
            await notificationRegistration.UnRegisterForAppNotifications();
            await UsageLogging.LogLogOff();
            await loginService.LogoutAsync();
            await cache.ClearCache();
            await CoreMethods.PopToRoot(false);
        }

        /// <summary>
        /// Asks for confirmation first and resolves the API client from the container only when the
        /// user agrees, keeping the page busy during the call.
        /// </summary>
        public Command DeregisterAllDevices => new GMAsyncCommand(async () =>
        {
            var action = await CoreMethods.DisplayAlert(
                R("SettingsViewModel_ConfirmUnregisterAllTitle"),
                R("SettingsViewModel_ConfirmUnregisterAllQuestion"),
                R("SettingsViewModel_ConfirmUnregisterAll_Yes"),
                R("SettingsViewModel_ConfirmUnregisterAll_No"));
            if (action)
            {
                using (BusyBlock())
                {
                    await FreshMvvm.FreshIOC.Container.Resolve<GMApiClient>().DeregisterAllDevicesAsync();
                }
            }
        });

        /// <summary>
        /// Five taps on the user name title turn developer mode on.
        /// </summary>
        private void DeveloperModeTapped()
        {
            // With the counter at 0, taps one to four raise it to 1..4 and return; the fifth makes
            // it 5, so it resets and turns the mode on. No taps are counted while the mode is
            // already on.
            if (DeveloperMode || ++devTapCounter < 5)
                return;
            devTapCounter = 0;
            DeveloperMode = true;
            toaster.ShowToast("Developer mode turned on!");
        }
        private void PopulateLanguages()
        {
            // Cultures whose LCID is not a SupportedLanguages value come back as null and are
            // dropped; the rest are sorted by their native display name.
            var validLanguages = SupportedCultures.AllCultures()
                .Select(c => TryGetNameIdObjectByCultureInfo(c))
                .Where(c => c != null).OrderBy(c => c.Name).ToList();
            SelectableCultures.AddRange(validLanguages);
        }
        private void NormalModeTapped()
        {
            DeveloperMode = false;
            toaster.ShowToast("Developer mode turned off!");
        }

        private void ClearCache()
        {
            // The body is dispatched to the main thread, so the command returns at once and the
            // busy block is held inside the dispatched work. Unlike the language change, this also
            // removes the stored sign-in token.
            Device.BeginInvokeOnMainThread(async () =>
            {
                using (BusyBlock())
                {
                    var action = await CoreMethods.DisplayAlert("Clear cache", "This will clear all cached objects. Are you sure?", "Clear", "Cancel");
                    if (action)
                    {
                        await cache.ClearCache();
                        await secureCache.ClearCache(persistAuthToken: false);
                        toaster.ShowToast("Caches cleared!");
                    }
                }
            });
        }

        /// <summary>
        /// An entry whose Name equals the Chinese enum member name maps straight to ChineseCulture;
        /// any other entry is looked up by matching its Id against a culture's LCID, and null comes
        /// back when none matches.
        /// </summary>
        private CultureInfo GetCultutreByNameIdObject(NameIdObject language)
        {
            var cultures = SupportedCultures.AllCultures();

            if (language.Name == SupportedLanguages.Chinese.ToString())
            {
                return SupportedCultures.ChineseCulture;
            }

            return cultures.Find(ac => ac.LCID == language.Id);
        }

        /// <summary>
        /// Returns null unless the culture's LCID is a defined SupportedLanguages value. Otherwise
        /// the Name is the native name with its first letter capitalised, e.g. "français" becomes
        /// "Français", and any culture sharing Chinese's two-letter code keeps its native name
        /// unchanged.
        /// </summary>
        public NameIdObject TryGetNameIdObjectByCultureInfo(CultureInfo culture)
        {
            string nameEnglish = culture.EnglishName;
            string nameNative = culture.NativeName;

            if (culture.TwoLetterISOLanguageName == SupportedCultures.ChineseCulture.TwoLetterISOLanguageName)
            {
                nameEnglish = nameEnglish.Substring(0, 7);
            }
            else
            {
                nameNative = nameNative[0].ToString().ToUpper() + nameNative.Substring(1);
            }

            var nameId = new NameIdObject();

            // IsDefined is given the integer LCID, so the enum's values are treated as LCIDs.
            if (System.Enum.IsDefined(typeof(SupportedLanguages), culture.LCID))
            {
                nameId = new NameIdObject { Id = culture.LCID, Name = nameNative };
                return nameId;
            }
            else
            {
                return null;
            }
        }

        private BindableCollection<OperationVM> operationList = new BindableCollection<OperationVM>();
        public BindableCollection<OperationVM> Operations
        {
            get => operationList;
            private set
            {
                operationList = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Resolves the operation manager on each call and refills the existing collection instead
        /// of replacing it through Operations, so bindings see collection changes rather than a
        /// property change.
        /// </summary>
        private void RefreshOperationList()
        {
            var items = FreshIOC.Container.Resolve<IOperationManagerAdmin>()
                .GetOperations().Select(op => new OperationVM(op));
            operationList.Clear();
            operationList.AddRange(items);
        }
    }

    /// <summary>
    /// Read-only string projections of one operation entry for the developer operation list.
    /// </summary>
    public class OperationVM
    {
        private readonly OperationEntry entry;

        public OperationVM(OperationEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>
        /// Keeps the last dot-separated segment, e.g. "A.B.SaveOrder" becomes "SaveOrder".
        /// </summary>
        public string OperationType => entry.Operation.GetId().OperationType.ToString().Split('.').LastOrDefault();

        public string OperationStatus => entry.State.ToString();

        public string OperationLocalStatus => entry.OfflineState.ToString();

        public string OperationRemoteStatus => entry.OnlineState.ToString();

        public string Customer => entry.Operation.GetId().CustomerId.ToString();

        /// <summary>
        /// Joins the ids with colons, e.g. 12 and 7 give "12:7"; no ids give an empty string.
        /// </summary>
        public string DataIds => string.Join(':', entry.Operation.GetId().DataIds.Select(id => id.ToString()));
    }
}
