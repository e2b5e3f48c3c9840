/*
 * Builds in code the visual tree for one section header row in a portfolio list. The row holds one
 * icon slot, two text columns, a count badge and an open/close toggle, each bound by property name
 * to the row's binding context. Boolean view-model flags pick which icons and texts are visible,
 * so one layout serves both favorite and most-recently-used entries. Styles and converters are
 * looked up first in the elements held in parentValues, then in application resources. Images are
 * loaded from embedded resources through the image resource markup extension.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Xaml;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;



namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
      public partial class FavoritePortfoliosPage : Pages.Shared.CalteviaContentPage, IProvideCustomStyle
     {

          private sealed partial class SectionTemplateLoader
          {
              /// <summary>
              /// Searched in array order by FindResource; when null, resource lookups go straight
              /// to application resources.
              /// </summary>
              internal object[] parentValues;
              internal object root;

              /// <summary>
              /// Each call builds a fresh set of controls, so each row gets its own instance. No
              /// binding sets a source, so all of them resolve against whatever BindingContext the
              /// returned layout receives. Paths come from nameof on PortfolioVM, so renaming a
              /// property there renames the path too. A missing resource key yields null, which the
              /// casts accept.
              /// </summary>
              internal object LoadDataTemplate()
              {
                  // Header
                  var sectionTemplate = new StackLayout
                  {
                      Style = (Style)FindResource("SectionContent"),
                      Orientation = StackOrientation.Horizontal,
                      HorizontalOptions = LayoutOptions.FillAndExpand,
                      Spacing = 0,
                      HeightRequest = 48,
                      VerticalOptions = LayoutOptions.Center
                  };

                  // The four icons share size, margin and style and differ only in image and
                  // visibility flag. If two flags were true at once, both icons would appear side
                  // by side.
                  var closedFavoriteImage = new Image
                  {
                      HorizontalOptions = LayoutOptions.Start,
                      Style = (Style)FindResource("HierarchialListImage"),
                      WidthRequest = 24,
                      Margin = new Thickness(0, 0, 16, 0),
                      Source = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.icon_portfolio.png")
                  };
                  closedFavoriteImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PortfolioVM.IsClosedFavoritePortfolio)));
                  sectionTemplate.Children.Add(closedFavoriteImage);

                  var openFavoriteImage = new Image
                  {
                      HorizontalOptions = LayoutOptions.Start,
                      Style = (Style)FindResource("HierarchialListImage"),
                      WidthRequest = 24,
                      Margin = new Thickness(0, 0, 16, 0),
                      Source = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.icon_portfolio_selected.png")
                  };
                  openFavoriteImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PortfolioVM.IsOpenFavoritePortfolio)));
                  sectionTemplate.Children.Add(openFavoriteImage);

                  var closedMruImage = new Image
                  {
                      HorizontalOptions = LayoutOptions.Start,
                      Style = (Style)FindResource("HierarchialListImage"),
                      WidthRequest = 24,
                      Margin = new Thickness(0, 0, 16, 0),
                      Source = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.mru.png")
                  };
                  closedMruImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PortfolioVM.IsClosedMruPortfolio)));
                  sectionTemplate.Children.Add(closedMruImage);

                  var openMruImage = new Image
                  {
                      HorizontalOptions = LayoutOptions.Start,
                      Style = (Style)FindResource("HierarchialListImage"),
                      WidthRequest = 24,
                      Margin = new Thickness(0, 0, 16, 0),
                      Source = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.mru_selected.png")
                  };
                  openMruImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PortfolioVM.IsOpenMruPortfolio)));
                  sectionTemplate.Children.Add(openMruImage);

                  var favoriteTexts = new StackLayout
                  {
                      Orientation = StackOrientation.Vertical,
                      Spacing = 0,
                      Margin = new Thickness(0, 6, 0, 6),
                      VerticalOptions = LayoutOptions.CenterAndExpand,
                      HorizontalOptions = LayoutOptions.FillAndExpand
                  };
                  // The favorite text column hides as a whole. The MRU column below has no binding
                  // of its own and relies on its only label's flag.
                  favoriteTexts.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PortfolioVM.IsFavoritePortfolio)));

                  var customerNameLabel = new Label
                  {
                      HorizontalOptions = LayoutOptions.FillAndExpand
                  };
                  customerNameLabel.SetBinding(Label.TextProperty, new Binding(nameof(PortfolioVM.CustomerName)));
                  // The label's style switches with IsOpen through the mainTextStyleConverter
                  // resource. The toggle at the end of the row writes IsOpen, so the label
                  // restyles when the row opens or closes.
                  customerNameLabel.SetBinding(VisualElement.StyleProperty,
                      new Binding(nameof(PortfolioVM.IsOpen), converter: (IValueConverter)FindResource("mainTextStyleConverter")));
                  // Visibility is derived from the CustomerName string itself. It goes through the
                  // IsStringNullOrEmpty converter with the parameter "negate", not through a
                  // separate flag.
                  customerNameLabel.SetBinding(VisualElement.IsVisibleProperty,
                      new Binding(nameof(PortfolioVM.CustomerName), converter: (IValueConverter)FindResource("IsStringNullOrEmpty"), converterParameter: "negate"));
                  favoriteTexts.Children.Add(customerNameLabel);

                  var favoriteNameLabel = new Label
                  {
                      HorizontalOptions = LayoutOptions.FillAndExpand,
                      Style = (Style)FindResource("SubText"),
                      AutomationId = "CustomerName"
                  };
                  favoriteNameLabel.SetBinding(Label.TextProperty, new Binding(nameof(PortfolioVM.Name)));
                  favoriteNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PortfolioVM.ShowPortfolioName)));
                  favoriteTexts.Children.Add(favoriteNameLabel);

                  sectionTemplate.Children.Add(favoriteTexts);

                  // Sits beside favoriteTexts in the same row. Both columns use FillAndExpand, so
                  // a visible column takes the width a hidden one leaves.
                  var mruTexts = new StackLayout
                  {
                      Orientation = StackOrientation.Vertical,
                      Spacing = 0,
                      Margin = new Thickness(0, 6, 0, 6),
                      VerticalOptions = LayoutOptions.CenterAndExpand,
                      HorizontalOptions = LayoutOptions.FillAndExpand
                  };

                  var mruNameLabel = new Label
                  {
                      HorizontalOptions = LayoutOptions.FillAndExpand,
                      Style = (Style)FindResource("MainText")
                  };
                  mruNameLabel.SetBinding(Label.TextProperty, new Binding(nameof(PortfolioVM.Name)));
                  mruNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PortfolioVM.IsMruPortfolio)));
                  mruTexts.Children.Add(mruNameLabel);

                  sectionTemplate.Children.Add(mruTexts);

                  var actions = new StackLayout
                  {
                      Orientation = StackOrientation.Horizontal,
                      Spacing = 0,
                      HorizontalOptions = LayoutOptions.End
                  };

                  var badge = new Badge
                  {
                      VerticalOptions = LayoutOptions.Center,
                      AutomationId = "PortfolioOpenTaskCount"
                  };
                  // Badge visibility and its number come from two separate properties,
                  // HasOpenServiceRequests and OpenServiceRequestCount.
                  badge.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(PortfolioVM.HasOpenServiceRequests)));
                  badge.SetBinding(Badge.ValueProperty, new Binding(nameof(PortfolioVM.OpenServiceRequestCount)));
                  actions.Children.Add(badge);

                  // The 16 units of padding on each side widen the tap area around the narrow
                  // 16-unit arrow.
                  var openCloseButton = new OpenCloseButton
                  {
                      WidthRequest = 16,
                      Margin = new Thickness(0, 0, 0, 0),
                      Padding = new Thickness(16, 0, 16, 0),
                      VerticalOptions = LayoutOptions.FillAndExpand,
                      HorizontalOptions = LayoutOptions.EndAndExpand,
                      AutomationId = "PortfolioOpenCloseArrow"
                  };
                  // TwoWay mode lets a tap push the new toggled state back into the view model's
                  // IsOpen. One-way mode would only reflect IsOpen and never change it.
                  openCloseButton.SetBinding(OpenCloseButton.IsToggledProperty, new Binding(nameof(PortfolioVM.IsOpen), BindingMode.TwoWay));
                  actions.Children.Add(openCloseButton);

                  sectionTemplate.Children.Add(actions);

                  return sectionTemplate;
              }

              /// <summary>
              /// The first parent that is a VisualElement and has the key wins. Other parents, and
              /// parents with no Resources dictionary, are skipped. The result is null when the key
              /// is found neither in a parent nor in the application.
              /// </summary>
              private object FindResource(string key)
              {
                  if (parentValues != null)
                  {
                      foreach (var parent in parentValues)
                      {
                          if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                              return value;
                      }
                  }

                  object applicationValue = null;
                  // If there is no current application or it has no resources, applicationValue
                  // stays null, and that null is returned.
                  Application.Current?.Resources?.TryGetValue(key, out applicationValue);
                  return applicationValue;
              }

              /// <summary>
              /// Reuses the XAML image resource extension so the embedded resource name resolves
              /// the same way as in markup. ProvideValue is passed null as its service provider.
              /// </summary>
              private static ImageSource ResourceImage(string source)
              {
                  var extension = new ImageResourceExtension { Source = source };
                  return (ImageSource)((IMarkupExtension)extension).ProvideValue(null);
              }
          }
     }
}
