/*
 * Copies the page's rendered size, truncated to whole numbers, into its bound settings page model
 * on each resize, and opens the language picker by giving it focus when a button is clicked.
 */
using System;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Settings
{
    public partial class SettingsPage : CalteviaContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            SizeChanged += SettingsPage_SizeChanged;
        }

        private void SettingsPage_SizeChanged(object sender, EventArgs e)
        {
            // A resize before the model is bound is ignored, so the model stays unchanged until
            // the next size change.
            if (!(BindingContext is SettingsPageModel pageModel))
            {
                return;
            }

            // The cast truncates, so a width of 411.7 is stored as 411.
            pageModel.Width = (int)Width;
            pageModel.Height = (int)Height;
        }

        private void BtnOpenLanguagePicker_OnClicked(object sender, System.EventArgs e)
        {
            languagePicker.Focus();
        }
    }
}
