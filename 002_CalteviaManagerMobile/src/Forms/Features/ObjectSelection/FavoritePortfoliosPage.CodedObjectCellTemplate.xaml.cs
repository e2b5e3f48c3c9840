/*
 * Builds the row for one coded object in a hierarchical list: a two-column grid with a facility or
 * building icon and the name on the left, and on the right an open-request badge followed by
 * either a blank spacer or an open/close arrow. Every visible state comes from bindings against
 * the row's binding context, so the same tree serves facilities, buildings and their expanded or
 * collapsed states. Styles and converters are fetched by key through LookupResource, which
 * searches parentValues before the application's resources, so those values should be in place
 * before LoadDataTemplate runs if page-level resources are to be found.
 */
using Caltevia.Manager.Mobile.Forms;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public partial class FavoritePortfoliosPage : CalteviaContentPage, IProvideCustomStyle
    {
        private sealed partial class CodedObjectCellTemplateLoader
        {
            /// <summary>
            /// Searched front to back by LookupResource, and the first entry holding the key wins;
            /// only ResourceDictionary and VisualElement entries are consulted, and any other entry
            /// is skipped.
            /// </summary>
            internal object[] parentValues;
            internal object root;

            /// <summary>
            /// Creates a fresh Grid on every call, so each list row owns its own element tree and
            /// bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // If the key is not found, LookupResource returns null and the cast yields a null
                // Style rather than throwing.
                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    MinimumHeightRequest = 70d,
                    Style = (Style)LookupResource("SubSectionContentGrid")
                };
                // The star column takes whatever width the fixed column leaves; on a 360-wide row
                // the name area gets 272.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(88d) });

                var nameStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d
                };
                Grid.SetColumn(nameStack, 0);

                var closedFacilityImage = new Image
                {
                    Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension
                    {
                        Source = "Caltevia.Manager.Mobile.Forms.Images.icon_facility.png"
                    }).ProvideValue(null),
                    Style = (Style)LookupResource("HierarchialListImage"),
                    WidthRequest = 24d,
                    Margin = new Thickness(0d, 0d, 8d, 0d)
                };
                // Each icon is shown by its own flag, so if two flags are true both icons appear
                // side by side, and if none is true only the name shows.
                closedFacilityImage.SetBinding(VisualElement.IsVisibleProperty, "IsClosedFacility");
                nameStack.Children.Add(closedFacilityImage);

                var openFacilityImage = new Image
                {
                    Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension
                    {
                        Source = "Caltevia.Manager.Mobile.Forms.Images.icon_facility_selected.png"
                    }).ProvideValue(null),
                    Style = (Style)LookupResource("HierarchialListImage"),
                    WidthRequest = 24d,
                    Margin = new Thickness(0d, 0d, 8d, 0d)
                };
                openFacilityImage.SetBinding(VisualElement.IsVisibleProperty, "IsOpenFacility");
                nameStack.Children.Add(openFacilityImage);

                var buildingImage = new Image
                {
                    Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension
                    {
                        Source = "Caltevia.Manager.Mobile.Forms.Images.icon_building.png"
                    }).ProvideValue(null),
                    Style = (Style)LookupResource("HierarchialListImage"),
                    WidthRequest = 24d,
                    Margin = new Thickness(0d, 0d, 16d, 0d)
                };
                // The building icon leaves 16 units before the name instead of the facilities' 8.
                buildingImage.SetBinding(VisualElement.IsVisibleProperty, "IsBuilding");
                nameStack.Children.Add(buildingImage);

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // The label's Style follows IsOpen through the converter, so an expanded row can
                // be styled differently from a collapsed one.
                nameLabel.SetBinding(VisualElement.StyleProperty, new Binding("IsOpen", converter: (IValueConverter)LookupResource("mainTextStyleConverter")));
                nameLabel.VerticalOptions = LayoutOptions.FillAndExpand;
                nameLabel.VerticalTextAlignment = TextAlignment.Center;
                nameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                nameLabel.Margin = new Thickness(0d, 8d, 0d, 8d);
                nameStack.Children.Add(nameLabel);

                grid.Children.Add(nameStack);

                var countStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(countStack, 1);

                var badge = new Badge
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // Value and visibility are bound separately, so the badge hides only when
                // HasOpenServiceRequests is false, whatever the count.
                badge.SetBinding(Badge.ValueProperty, "OpenServiceRequestCount");
                badge.SetBinding(VisualElement.IsVisibleProperty, "HasOpenServiceRequests");
                badge.AutomationId = "FacilityOpenTasksCount";
                countStack.Children.Add(badge);

                var spacerLabel = new Label
                {
                    WidthRequest = 16d,
                    Text = " ",
                    Margin = new Thickness(16d, 0d, 16d, 0d),
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.End
                };
                // Through the IsZero and GreaterThanZero converters, this spacer and the
                // open/close button below are meant to alternate on Items.Count, with the spacer
                // appearing for rows that have no children.
                spacerLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Items.Count", converter: (IValueConverter)LookupResource("IsZero")));
                countStack.Children.Add(spacerLabel);

                var openCloseButton = new OpenCloseButton
                {
                    WidthRequest = 16d,
                    Margin = new Thickness(0d, 0d, 0d, 0d)
                };
                // The 16-unit padding on each side widens the touch area around the 16-wide arrow.
                openCloseButton.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(16d, 0d, 16d, 0d));
                // OneWay means toggling the button never writes back to IsOpen; any expand or
                // collapse must change IsOpen elsewhere.
                openCloseButton.SetBinding(OpenCloseButton.IsToggledProperty, new Binding("IsOpen", BindingMode.OneWay));
                openCloseButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("Items.Count", converter: (IValueConverter)LookupResource("GreaterThanZero")));
                openCloseButton.VerticalOptions = LayoutOptions.FillAndExpand;
                openCloseButton.HorizontalOptions = LayoutOptions.End;
                openCloseButton.AutomationId = "FacilityOpenCloseArrow";
                countStack.Children.Add(openCloseButton);

                grid.Children.Add(countStack);

                return grid;
            }

            /// <summary>
            /// Looks in the supplied parents in order, then in the application resources, and
            /// returns null when none holds the key.
            /// </summary>
            private object LookupResource(string key)
            {
                object value;
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // A parent can be a bare dictionary or an element whose own Resources are
                        // searched.
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                            return value;
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
                            return value;
                    }
                }

                // The null-conditional guards the case where no Application is running yet.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;

                // A null converter lets the binding pass the raw value, and a null style leaves
                // the element unstyled.
                return null;
            }
        }
    }
}
