/*
 * Base page that applies the app theme: it sets the background and an empty back-button title, and
 * on each appearance it recolours the navigation bar and restyles any MainNavigationPanel directly
 * under a root StackLayout. Pages that also implement IProvideCustomStyle can supply their own
 * background and hide the title icon. Otherwise defaults are used, with a separate bar colour when
 * the app has no connection.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Pages.Shared
{
	public abstract class CalteviaContentPage : ContentPage
	{
		public CalteviaContentPage()
		{
			BackgroundColor = CalteviaMobileTheme.ContentBackground;
			NavigationPage.SetBackButtonTitle(this, "");
		}

		protected override bool OnBackButtonPressed()
		{
			// With no modal pages and at most two pages on the stack, any StartupPage is removed
			// before default back handling runs; ToList copies the matches so removal does not
			// alter the sequence being enumerated.
			if (Navigation.ModalStack.Count == 0 && Navigation.NavigationStack.Count <= 2)
			{
				foreach (var p in Navigation.NavigationStack.Where(p => p.GetType() == typeof(StartupPage)).ToList())
					Navigation.RemovePage(p);
			}
			return base.OnBackButtonPressed();
		}

		public Color GetControlBackgroundColor()
		{
			// The page itself is cast, so only subclasses that implement IProvideCustomStyle can
			// change the control background.
			var pageModel = this as IProvideCustomStyle;
			if (pageModel == null) return CalteviaMobileTheme.TabControlBackground;

			if (!pageModel.HasOverridenBackground)
				return CalteviaMobileTheme.TabControlBackground;
			else
				return pageModel.OverridenBackground;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The navigation bar is set before the panels are restyled with this page.
			UpdateStyle();
			UpdateMainNavigationStyle();
		}

		protected virtual void UpdateMainNavigationStyle()
		{
			var stackLayout = Content as StackLayout;
			if (stackLayout == null) return;

			UpdateMainNavigationStyle(stackLayout);
		}

		protected void UpdateMainNavigationStyle(StackLayout root)
		{
			foreach (var child in root.Children)
			{
				(child as MainNavigationPanel)?.UpdateStyle(this);
			}
		}

		/// <summary>
		/// Update navigation bar based on the page model's settings
		/// (returns false if default settings were used)
		/// </summary>
		internal virtual bool UpdateStyle()
		{
			var pageModel = this as IProvideCustomStyle;
			if (pageModel == null)
			{
                // Without a custom style, the bar colour depends only on connectivity, and false
                // reports that defaults were used.
                if (!App.CurrentApp.IsConnectionAvailable)
                {
                    App.SetNavigationBarBackgroundColor(CalteviaMobileTheme.DisconnectedBarBackground);
                }
                else
                {
                    App.SetNavigationBarBackgroundColor(CalteviaMobileTheme.DefaultBarBackgroundColor);
                }
                return false;
			}

			// Custom bar colours apply only when the main page is a NavigationPage. Offline, the
			// disconnected colour wins over the page's own colour, and online without an override
			// the bar keeps whatever colour it already had.
			if (App.Current.MainPage is NavigationPage)
			{
                if (!App.CurrentApp.IsConnectionAvailable)
                {
                    App.SetNavigationBarBackgroundColor(CalteviaMobileTheme.DisconnectedBarBackground);
                }
                else
                {
                    if (pageModel.HasOverridenBackground)
                        App.SetNavigationBarBackgroundColor(pageModel.OverridenBackground);
                }
			}

			if (!pageModel.ShowNavigationIcon)
				NavigationPage.SetTitleIcon(this, null);

			return true;
		}
	}
}
