/*
 * Builds the page's loading placeholder: a template whose grid holds a running spinner, styled
 * from a resource looked up on the page first and then app-wide.
 */
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
	public partial class FavoritePortfoliosPage : CalteviaContentPage, IProvideCustomStyle {
		private DataTemplate CreateLoadingTemplate() {
			// The factory runs on each instantiation, so every use gets its own grid and
			// indicator.
			return new DataTemplate(() => {
				Grid grid = new Grid {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 0, 0, 0),
					Style = (Style)FindStaticResource("SubSectionContentGrid")
				};
				grid.Children.Add(new ActivityIndicator {
					IsRunning = true,
					WidthRequest = 50
				});
				return grid;
			});
		}

		private object FindStaticResource(string key) {
			object value;
			// Page resources win over application resources with the same key.
			if (Resources != null && Resources.TryGetValue(key, out value)) {
				return value;
			}
			// Only reached when the page lacks the key.
			return Application.Current.Resources[key];
		}
	}
}
