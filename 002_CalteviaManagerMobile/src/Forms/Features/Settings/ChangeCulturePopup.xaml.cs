/*
 * Shows a popup page where a button click moves input focus to the language picker declared in the
 * page's XAML.
 */
using System;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Settings
{
    public partial class ChangeCulturePopup : PopupPage
    {
        public ChangeCulturePopup()
        {
            // Builds the XAML content and assigns named fields such as languagePicker, which the
            // click handler relies on.
            InitializeComponent();
        }

        private void BtnOpenLanguagePicker_OnClicked(object sender, EventArgs e)
        {
            languagePicker.Focus();
        }
    }
}
