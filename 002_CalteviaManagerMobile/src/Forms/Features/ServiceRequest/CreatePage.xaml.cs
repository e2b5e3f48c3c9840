/*
 * Code-behind for a Xamarin.Forms page. Each open button focuses a matching picker so its list
 * appears. The navigation bar colour property passes straight through to the navbar element.
 * Finishing a building selection runs the page model's command when the binding context is a
 * CreatePageModel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    public partial class CreatePage : Pages.Shared.CalteviaContentPage, Pages.Shared.IHaveVirtualNavigationBar
    {
        public CreatePage()
        {
            InitializeComponent();

            // An empty title keeps the back button on pages pushed from here free of text.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        private void BtnOpenServiceAreaPicker_OnClicked(object sender, EventArgs e)
        {
            // Focus is posted to the main thread so the picker is opened from the UI thread.
            Device.BeginInvokeOnMainThread(() => serviceAreaPicker.Focus());
        }
        
        private void BtnOpenAdviceTypePicker_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => advicePicker.Focus());
        }
        
        private void BtnOpenUrgencyPicker_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => urgencyPicker.Focus());
        }
        
        private void BtnOpenCostCenterPicker_OnClicked(object sender, EventArgs e)
        {
            // Unlike the other handlers, focus is set at once rather than posted.
            costCenterPicker.Focus();
        }

        /// <summary>
        /// No value is stored here; get and set read and write navbar's colour.
        /// </summary>
        public Color NavigationBarBackgroundColor
        {
            get => navbar.BackgroundColor;
            set => navbar.BackgroundColor = value;
        }

        private void BtnOpenBuildingPicker_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => building.Focus());
        }

        /// <summary>
        /// A building was picked: the page model loads that building's settings.
        /// </summary>
        private void BuildingSelectionComplete_Completed(object sender, EventArgs e)
        {
            (BindingContext as CreatePageModel)?.BuildingSelectionComplete.Execute(null);
        }
    }
}
