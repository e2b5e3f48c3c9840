/*
 * Login screen code-behind: it hides the navigation back button, closes the app on an Android back
 * press through a platform service, and moves keyboard focus between entry fields when a field's
 * frame is tapped or the address text changes.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Services;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Login
{
    public partial class LoginPage : CalteviaContentPage
    {
        public LoginPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (Device.RuntimePlatform == "Android")
            {
                // On Android the app is closed through the platform service; other platforms get
                // only the default back handling.
                DependencyService.Get<IAndroidMethods>().CloseApp();
            }
            return base.OnBackButtonPressed();
        }

        public void EntryFrameTapped(object sender, EventArgs args)
        {
            // Focuses the first GMEntry child of the tapped Grid and puts the cursor after its
            // text, or at 0 when the text is null.
            var element = (sender as Grid).Children.FirstOrDefault(c => c is GMEntry);
            if (element != null)
            {
                element.Focus();
                (element as GMEntry).CursorPosition = (element as GMEntry).Text?.Length ?? 0;
            }
        }
        public void OnSelectedAddressChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only Text changes react: a filled user name sends focus to the password entry, and
            // an empty one sends it back to the user name entry.
            if (args.PropertyName == "Text")
            {
                if (!string.IsNullOrEmpty(UserNameEntry.Text))
                {
                    PasswordEntry.Focus();
                }
                else
                {
                    UserNameEntry.Focus();
                }
            }
        }
    }
}
