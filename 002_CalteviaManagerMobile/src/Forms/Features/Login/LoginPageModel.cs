/*
 * Drives the login screen: it tracks network state, runs the login call, shows the outcome and
 * lets the user pick a backend address. LoginImpl sends the entered credentials to the login
 * service and passes the result to HandleLoginResult. A success switches the app culture, may show
 * an address-migration note and then sends the LoginSucceeded message. A failure sets an error
 * text. Address selection and ViewIsAppearing both end in RefreshSelectedAddress, which reloads
 * the current address, the preset username and whether the address picker is shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FreshMvvm;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Services.Login;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Login
{
    public class LoginPageModel : FreshBasePageModel
    {
        private readonly IErrorLogger errorLogger;
        private readonly IBackendAddressManager backendAddressManager;
        private readonly ILoginService loginService;

        private string username;

        public string Username
        {
            get => username;
            set { username = value; RaisePropertyChanged(nameof(Username)); }
        }

        private string password;

        public string Password
        {
            get => password;
            set { password = value; RaisePropertyChanged(nameof(Password)); }
        }

        private bool loginError;

        public bool LoginError
        {
            get => loginError;
            set { loginError = value; RaisePropertyChanged(nameof(LoginError)); }
        }

        private string errorMessage;

        public string ErrorMessage
        {
            get => errorMessage;
            set { errorMessage = value; RaisePropertyChanged(nameof(ErrorMessage)); }
        }

        private bool isLoggingIn;

        public bool IsLoggingIn
        {
            get => isLoggingIn;
            // CanLogin depends on isLoggingIn, so its change is raised here too; bindings on
            // CanLogin would otherwise keep a stale value.
            set { isLoggingIn = value; RaisePropertyChanged(nameof(IsLoggingIn)); RaisePropertyChanged(nameof(CanLogin)); }
        }

        private string selectedAddress;

        public string SelectedAddress
        {
            get => selectedAddress;
            set
            {
                if (value != selectedAddress)
                {
                    if (value != null && value.StartsWith("http"))
                    {
                        value = value.Replace(",", "\n");
                    }

                    selectedAddress = value;
                    RaisePropertyChanged(nameof(SelectedAddress));
                }
            }
        }

        private bool shouldShowAddressSelect;

        public bool ShouldShowAddressSelect
        {
            get => shouldShowAddressSelect;
            set
            {
                if (value != shouldShowAddressSelect)
                {
                    shouldShowAddressSelect = value;
                    RaisePropertyChanged(nameof(ShouldShowAddressSelect));
                }
            }
        }
        /// <summary>
        /// Combines the in-progress flag with the IsConnected extension on the current network
        /// access, so it is false while a login runs or while offline.
        /// </summary>
        public bool CanLogin => !isLoggingIn && Connectivity.NetworkAccess.IsConnected();

        public ICommand SelectAddressCommand { get; private set; }

        public LoginPageModel(IBackendAddressManager backendAddressManager, ILoginService loginService, IErrorLogger errorLogger)
        {
            this.backendAddressManager = backendAddressManager;
            this.loginService = loginService;
            // On every connectivity change the offline message is shown or cleared, and both the
            // Login command and CanLogin are re-evaluated so bound controls update.
            Connectivity.ConnectivityChanged += (sender, args) =>
            {
                if (!args.NetworkAccess.IsConnected())
                {
                    ShowCannotLoginOfflineMessage();
                }
                else
                {
                    LoginError = false;
                }
                Login.ChangeCanExecute();
                RaisePropertyChanged(nameof(CanLogin));
            };
            
            // Covers starting up offline, since the handler above only runs on later changes.
            if (!CanLogin)
            {
                ShowCannotLoginOfflineMessage();
            }
            
            // The command's can-execute check looks only at connectivity; the in-progress state is
            // exposed through CanLogin instead.
            Login = new Command(LoginImpl, () => Connectivity.NetworkAccess.IsConnected());

            this.errorLogger = errorLogger;
            SelectAddressCommand = new GMAsyncCommand(SelectAddress);
        }

        /// <summary>
        /// Short form for translation lookups, used by the address picker.
        /// </summary>
        public string R(string key)
        {
            return App.CurrentApp.Translations.GetText(key);
        }

        private void ShowCannotLoginOfflineMessage()
        {
            LoginError = true;
            ErrorMessage = App.CurrentApp.Translations.GetText("LoginView_Offline");
        }

        public Command Login { get; set; }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ICommand OpenAdvancedSettings
        {
            get
            {
                return new GMAsyncCommand(async () =>
                {
                    await NavigateToAdvancedSettings();
                });
            }
        }

        /// <summary>
        /// Any exception from the service or the result handling is caught here, logged and shown
        /// as the unknown-error text. IsLoggingIn is reset only on failure paths; on success it
        /// stays true while the LoginSucceeded message takes over.
        /// </summary>
        public async void LoginImpl()
        {
            try
            {
                IsLoggingIn = true;
                LoginError = false;
                var result = await loginService.LoginAsync(Username, Password);
                await HandleLoginResult(result);
            }
            catch (Exception e)
            {
                ErrorMessage = App.CurrentApp.Translations.GetText("LoginView_UnknownError");
                errorLogger.Log(e);
                LoginError = true;
                IsLoggingIn = false;
            }
        }

        /// <summary>
        /// The two type tests are independent; a result that is neither Success nor Failure changes
        /// nothing, and IsLoggingIn stays true.
        /// </summary>
        private async Task HandleLoginResult(LoginResult loginResult)
        {
            if (loginResult is LoginResult.Success success)
            {
                await HandleLoginSuccess(success);
            }

            if (loginResult is LoginResult.Failure failure)
            {
                HandleLoginFailure(failure);
            }
        }

        private async Task HandleLoginSuccess(LoginResult.Success successResult)
        {
            // The CultureInfo constructor throws on a null or unknown language name, and
            // LoginImpl's catch turns that into the unknown-error message.
            var cultureInfo = new CultureInfo(successResult.LoginData.UserLanguage);
            await App.CurrentApp.ChangeCulture(cultureInfo, false);
            // Both awaits finish before the message is sent, so LoginSucceeded goes out only after
            // the culture change and after the user dismisses any migration alert.
            await DisplayLoginAddressMigrationNoteIfApplicable(successResult.AddressMigrationData);

            MessagingCenter.Send(this, Messaging.LoginSucceeded);
        }

        private async Task DisplayLoginAddressMigrationNoteIfApplicable(AddressMigrationData addressMigrationData)
        {
            if (addressMigrationData is null)
            {
                return;
            }
            
            // The translated note is used as a format string, with the new address filling its
            // first placeholder.
            await CoreMethods.DisplayAlert(
                App.CurrentApp.Translations.GetText("Login_Address_Migration_Note_Title"),
                string.Format(App.CurrentApp.Translations.GetText("Login_Address_Migration_Note"), addressMigrationData.NewAddress),
                App.CurrentApp.Translations.GetText("Common_Ok"));
        }

        private void HandleLoginFailure(LoginResult.Failure failureResult)
        {
            LoginError = true;
            IsLoggingIn = false;

            // The failure's exception, when present, is logged no matter which failure type
            // follows.
            if (failureResult.Ex != null)
            {
                errorLogger.Log(failureResult.Ex);
            }

            // A failure type not listed here leaves ErrorMessage with its previous value while
            // LoginError is still set.
            switch (failureResult.Type)
            {
                case FailureTypeEnum.InvalidLogin:
                    ErrorMessage = App.CurrentApp.Translations.GetText("LoginView_Error");
                    break;
                case FailureTypeEnum.ConnectionError:
                    ErrorMessage = App.CurrentApp.Translations.GetText("LoginView_ConnectionError");
                    break;
                case FailureTypeEnum.Unknown:
                    ErrorMessage = App.CurrentApp.Translations.GetText("LoginView_UnknownError");
                    break;
            }
        }

        public static Task ShowLoginPage()
        {
            // Skips the push when the login page is already the current page of the root
            // navigation page, so repeated calls do not stack copies of it.
            if (App.CurrentApp.RootNavigationPage.CurrentPage is LoginPage)
                return Task.CompletedTask;

            return App.CurrentApp.CoreMethods.PushPageModel<LoginPageModel>(null, false, true);
        }

        private async Task NavigateToAdvancedSettings()
        {
            await App.CurrentApp.CoreMethods.PushPageModel<AdvancedSetupPageModel>(true);
        }

        private async Task<List<BackendAddress>> GetAddresses()
        {
            var addresses = await backendAddressManager.GetAddresses();
            // Entries whose address string is null, empty or whitespace are dropped, so they never
            // appear in the picker.
            return addresses.Where(x => !string.IsNullOrWhiteSpace(x.AddressString)).ToList();
        }

        private List<string> GetAddressStrings(string defaultItem, List<BackendAddress> addresses)
        {
            var list = addresses.Select(x => x.AddressString).ToList();
            // The default label is placed at index 0; for example, addresses "a" and "b" give
            // [default, "a", "b"].
            list.Insert(0, defaultItem);
            return list;
        }

        private async Task SelectAddress()
        {
            var cancel = R("Common_Cancel");
            var addresses = await GetAddresses();

            // With no usable addresses the picker is not shown at all.
            if (addresses == null || addresses.Count == 0)
            {
                return;
            }

            // This literal is both the first picker entry and the text RefreshSelectedAddress
            // shows when no current address is set; the two must match.
            string defaultItem = "portal.example";
            var stringList = GetAddressStrings(defaultItem, addresses);
            string selectedAddrString = await CoreMethods.DisplayActionSheet(R("LoginView_Select_Backend_Title"), cancel, null, stringList.ToArray());
            if (selectedAddrString == null || selectedAddrString == cancel)
            {
                return;
            }

            // Choosing the default entry is passed on as null, so SetCurrent receives null rather
            // than a BackendAddress.
            if (selectedAddrString == defaultItem)
            {
                selectedAddrString = null;
            }

            // Matches on the address string, and First takes the earliest entry when several share
            // the same string.
            var selectedAddress = selectedAddrString == null ? null : addresses.First(x => x.AddressString == selectedAddrString);
            await backendAddressManager.SetCurrent(selectedAddress);

            await RefreshSelectedAddress();
        }

        /// <summary>
        /// async void, so exceptions from RefreshSelectedAddress are not caught here.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            await RefreshSelectedAddress();
        }

        private async Task RefreshSelectedAddress()
        {
            var currentAddress = await backendAddressManager.GetCurrent();
            // Overwrites any username already typed with the preset for the current address.
            Username = await backendAddressManager.GetPresetUsername(currentAddress);
            var addresses = await backendAddressManager.GetAddresses();
            SelectedAddress = currentAddress is null ? "portal.example" : currentAddress.AddressString;
            // Uses the unfiltered address list, unlike GetAddresses, so entries with blank address
            // strings also make the picker visible.
            ShouldShowAddressSelect = currentAddress != null || addresses.Any();
        }

    }
}
