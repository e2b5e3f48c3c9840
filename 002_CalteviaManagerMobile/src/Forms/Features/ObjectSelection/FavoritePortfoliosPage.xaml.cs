/*
 * Content page that hides the back button, uses the tab-control background colour, puts the
 * buttons control back on its first entry each time the page appears, and pushes the map page
 * model when the nearby button is clicked.
 */
using System;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
	public partial class FavoritePortfoliosPage : CalteviaContentPage, IProvideCustomStyle
	{
		public FavoritePortfoliosPage()
		{
			InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

            buttons.SelectedIndex = 0;
        }

        public bool ShowNavigationIcon => false;

        public bool HasOverridenBackground => true;

        public Color OverridenBackground => CalteviaMobileTheme.TabControlBackground;

        public Color? ToolBarOverflowMenuColor => null;

        private async void BtnNearby_OnClicked(object sender, EventArgs e)
		{
            await App.CurrentApp.CoreMethods.PushPageModel<MapPageModel>(false);
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (buttons != null)
            {
                // Resetting here as well as in the constructor means a page that is shown again
                // starts on the first entry, not on the last one picked.
                buttons.SelectedIndex = 0;
            }
        }
    }
}
