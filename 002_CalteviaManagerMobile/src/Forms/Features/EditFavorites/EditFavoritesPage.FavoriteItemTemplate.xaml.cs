using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.EditFavorites
{
	public partial class EditFavoritesPage : CalteviaContentPage
	{
		private sealed partial class FavoriteItemTemplate
		{
			/// <summary>
			/// These are the elements searched for resources and names, in this order. It must be
			/// set before LoadDataTemplate runs.
			/// </summary>
			internal object[] parentValues;

			/// <summary>
			/// Builds one row per cell. The row holds an icon, the title or a search entry, a
			/// loading spinner and an expand arrow.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var viewCell = new ViewCell();

				var rowLayout = new StackLayout();
				rowLayout.Style = (Style)FindResource("SectionContent");
				rowLayout.Orientation = StackOrientation.Horizontal;
				rowLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
				rowLayout.Spacing = 0;
				rowLayout.VerticalOptions = LayoutOptions.Center;

				var image = new Image();
				image.HorizontalOptions = LayoutOptions.Start;
				image.Style = (Style)FindResource("HierarchialListImage");
				image.WidthRequest = 24;
				image.Margin = new Thickness(0, 12, 16, 12);
				// The icon and the title hide while search is active, and the entry shows only
				// then, so just one of them is visible.
				image.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearchActive", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
				// The icon shows its selected form while the item is expanded.
				image.SetBinding(Image.SourceProperty, new Binding("IsExpanded", converter: (IValueConverter)FindResource("CustomerImageConverter")));
				image.AutomationId = "PortfolioImage";
				rowLayout.Children.Add(image);

				var stackLayout = new StackLayout();
				stackLayout.Orientation = StackOrientation.Vertical;
				stackLayout.Spacing = 0;
				stackLayout.Margin = new Thickness(0, 6, 0, 6);
				stackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
				stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

				var titleLabel = new Label();
				titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
				titleLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
				titleLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
				titleLabel.SetBinding(VisualElement.StyleProperty, new Binding("IsExpanded", converter: (IValueConverter)FindResource("mainTextStyleConverter")));
				titleLabel.Margin = new Thickness(0, 12, 0, 12);
				titleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearchActive", converter: (IValueConverter)FindResource("InverseBooleanConverter")));
				titleLabel.AutomationId = "PortfolioName";
				stackLayout.Children.Add(titleLabel);

				var searchEntry = new Entry();
				searchEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
				searchEntry.VerticalOptions = LayoutOptions.CenterAndExpand;
				searchEntry.Style = (Style)FindResource("MainTextInput");
				searchEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearchActive"));
				searchEntry.HeightRequest = 38;
				searchEntry.Placeholder = (string)new TranslateExtension { Text = "EditFavoritesPage_SearchHint" }.ProvideValue(null);
				searchEntry.AutomationId = "EditFavoritesPage_SearchHint";
				stackLayout.Children.Add(searchEntry);
				rowLayout.Children.Add(stackLayout);

				var activityIndicator = new ActivityIndicator();
				activityIndicator.WidthRequest = 24;
				activityIndicator.HeightRequest = 24;
				activityIndicator.Margin = new Thickness(12, 0, 12, 0);
				// The spinner always runs, so only its visibility decides whether it is seen.
				activityIndicator.IsRunning = true;
				activityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoadingChildren"));
				activityIndicator.AutomationId = "ActivityIndicator";
				rowLayout.Children.Add(activityIndicator);

				var contentView = new ContentView();
				// The arrow's tap area includes this padding, because the gesture is attached to
				// the padded view.
				contentView.Padding = new Thickness(16, 0, 16, 0);
				contentView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExpandable"));

				var tapGestureRecognizer = new TapGestureRecognizer();
				// The cell's binding context is the item, so the command comes from the page's
				// context. The page is found by the name "FavoriteListPage" that
				// InitializeComponent registers.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemToggledCommand", source: FindReference("FavoriteListPage")));
				// "." passes the row's item itself as the command parameter.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				contentView.GestureRecognizers.Add(tapGestureRecognizer);

				var arrowImage = new Image();
				arrowImage.WidthRequest = 16;
				arrowImage.SetBinding(Image.SourceProperty, new Binding("IsExpanded", converter: (IValueConverter)FindResource("OpenIconConverter")));
				arrowImage.AutomationId = "PortfolioArrowImage";
				contentView.Content = arrowImage;
				rowLayout.Children.Add(contentView);

				viewCell.View = rowLayout;
				return viewCell;
			}

			/// <summary>
			/// The first listed element whose own Resources hold the key wins, then the application
			/// resources. The result is null if neither has the key.
			/// </summary>
			private object FindResource(string key)
			{
				foreach (var value in parentValues)
				{
					// Only each element's own dictionary is checked, not the dictionaries of its
					// ancestors.
					if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
						return resource;
				}

				object applicationResource = null;
				Application.Current?.Resources?.TryGetValue(key, out applicationResource);
				return applicationResource;
			}

			/// <summary>
			/// The first listed element whose name scope knows the name wins. Otherwise the result
			/// is null.
			/// </summary>
			private object FindReference(string name)
			{
				foreach (var value in parentValues)
				{
					if (value is Element element && element.FindByName<object>(name) is object found)
						return found;
				}
				return null;
			}
		}
	}
}
