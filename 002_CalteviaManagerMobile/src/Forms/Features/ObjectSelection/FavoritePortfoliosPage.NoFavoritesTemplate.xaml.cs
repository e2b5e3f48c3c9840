/*
 * Builds the empty-state view for the favorite portfolios page: a bold notice, a button that opens
 * favorite editing, and an instructions label, stacked vertically and centered. Texts come from
 * translation keys through a helper that runs the translation markup extension in code. Styles are
 * looked up first in the page's own resources, then in the application's.
 */
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public partial class FavoritePortfoliosPage : CalteviaContentPage, IProvideCustomStyle
    {
        private DataTemplate CreateNoFavoritesTemplate()
        {
            // The factory runs each time the template is instantiated, so every use gets its own
            // new set of views.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var noFavoritesLabel = new Label
                {
                    Text = Translate("ObjectSelector_NoFavorites"),
                    Margin = new Thickness(32, 0, 32, 12),
                    Style = FindResource("NotificationMessages") as Style,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#115098"),
                    AutomationId = "ObjectSelector_NoFavorites"
                };
                layout.Children.Add(noFavoritesLabel);

                var selectSitesButton = new Button
                {
                    Text = Translate("ObjectSelector_SelectSites"),
                    BackgroundColor = Color.White,
                    BorderWidth = 1,
                    CornerRadius = 4,
                    BorderColor = Color.LightGray,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(24, 0, 24, 0),
                    AutomationId = "ObjectSelector_SelectSites"
                };
                // The command comes from the binding context of the element named
                // "PortfoliosPage", not from the template's own context, so the button reaches the
                // page's view model.
                selectSitesButton.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.NavigateToEditFavorites", source: this.FindByName<Element>("PortfoliosPage")));
                layout.Children.Add(selectSitesButton);

                var instructionsLabel = new Label
                {
                    Text = Translate("ObjectSelector_NoFavorites_Instructions"),
                    Style = FindResource("NotificationMessages") as Style,
                    FontSize = 14,
                    Margin = new Thickness(32, 12, 32, 16),
                    AutomationId = "ObjectSelector_NoFavorites_Instructions"
                };
                layout.Children.Add(instructionsLabel);

                return layout;
            });
        }

        private static string Translate(string key)
        {
            // The markup extension is called directly with no service provider, and its result is
            // cast to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private object FindResource(string key)
        {
            // Page resources are checked before application resources, so a page-level entry with
            // the same key wins.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // When neither dictionary has the key, the caller's `as Style` also yields null and
            // the label keeps its default style.
            return null;
        }
    }
}
