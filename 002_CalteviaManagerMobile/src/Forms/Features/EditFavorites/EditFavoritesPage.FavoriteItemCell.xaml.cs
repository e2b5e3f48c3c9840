/*
 * Builds, in code, a single list row (ViewCell) whose horizontal layout holds an indent, type
 * icons, a title, a count badge, progress spinners, a check box and an expand arrow. Each child's
 * visibility and image come from bindings on the row's item, often through converters fetched by
 * key via LookupResource. The check box and the arrow carry tap gestures that send the row item to
 * commands on the page's own binding context.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.EditFavorites
{
	public partial class EditFavoritesPage : Caltevia.Manager.Mobile.Forms.Pages.Shared.CalteviaContentPage
	{
		/// <summary>
		/// Each call makes a fresh cell, and every binding except the two command bindings resolves
		/// against that cell's BindingContext, the row item.
		/// </summary>
		private ViewCell CreateFavoriteItemCell()
		{
			var layout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Style = (Style)LookupResource("SubSectionContent"),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Spacing = 0d
			};

			var indent = new BoxView
			{
				WidthRequest = 24d,
				HeightRequest = 24d,
				Margin = new Thickness(0d, 12d, 16d, 12d)
			};
			// The indent shows only through the "Negate" converter applied to IsRootLevelItem;
			// when shown it takes 24 width plus 16 right margin, so 40 units.
			indent.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRootLevelItem", converter: (IValueConverter)LookupResource("Negate")));
			layout.Children.Add(indent);

			var facilityImage = new Image
			{
				Style = (Style)LookupResource("HierarchialListImage"),
				WidthRequest = 24d,
				Margin = new Thickness(0d, 12d, 16d, 12d)
			};
			facilityImage.SetBinding(VisualElement.IsVisibleProperty, "IsFacility");
			// The source follows IsExpanded through the converter, so the facility icon can change
			// as the row expands or collapses.
			facilityImage.SetBinding(Image.SourceProperty, new Binding("IsExpanded", converter: (IValueConverter)LookupResource("FacilityImageConverter")));
			layout.Children.Add(facilityImage);

			var buildingImage = new Image
			{
				Style = (Style)LookupResource("HierarchialListImage"),
				WidthRequest = 24d,
				Margin = new Thickness(0d, 12d, 16d, 12d)
			};
			buildingImage.SetBinding(VisualElement.IsVisibleProperty, "IsBuilding");
			// The building icon is fixed: ProvideValue is called directly with no service
			// provider, and it is not bound to any property.
			buildingImage.Source = (ImageSource)new ImageResourceExtension { Source = "Caltevia.Manager.Mobile.Forms.Images.icon_building.png" }.ProvideValue(null);
			layout.Children.Add(buildingImage);

			var titleLabel = new Label();
			titleLabel.SetBinding(Label.TextProperty, "Title");
			titleLabel.SetBinding(VisualElement.StyleProperty, new Binding("IsExpanded", converter: (IValueConverter)LookupResource("mainTextStyleConverter")));
			titleLabel.Margin = new Thickness(0d, 12d, 0d, 12d);
			titleLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
			titleLabel.VerticalOptions = LayoutOptions.Center;
			titleLabel.AutomationId = "FacilityName";
			layout.Children.Add(titleLabel);

			var badge = new Badge();
			badge.SetBinding(VisualElement.IsVisibleProperty, "HasFavoriteChildren");
			badge.VerticalOptions = LayoutOptions.Center;
			badge.SetBinding(Badge.ValueProperty, "FavoriteChildrenCount");
			badge.Margin = new Thickness(0d, 0d, 8d, 0d);
			// Color takes red, green, blue and alpha from 0 to 1, so this is an opaque blue with
			// green at about 119 of 255.
			badge.BackgroundColor = new Color(0d, 0.46666666865348816, 1d, 1d);
			layout.Children.Add(badge);

			var operationIndicator = new ActivityIndicator
			{
				WidthRequest = 24d,
				HeightRequest = 24d,
				IsRunning = true
			};
			operationIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsExecutingOperation");
			operationIndicator.Margin = new Thickness(0d, 0d, 0d, 0d);
			layout.Children.Add(operationIndicator);

			var checkBoxImage = new Image
			{
				WidthRequest = 18d,
				Margin = new Thickness(3d, 0d, 3d, 0d)
			};
			// IsExecutingOperation drives this image through the inverse converter and the spinner
			// above directly, so the check box and the spinner take turns in the row.
			checkBoxImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsExecutingOperation", converter: (IValueConverter)LookupResource("InverseBooleanConverter")));
			checkBoxImage.SetBinding(Image.SourceProperty, new Binding("IsIncluded", converter: (IValueConverter)LookupResource("CheckBoxImageConverter")));
			var favoriteTap = new TapGestureRecognizer();
			// With source set to the page, the path reaches the page's view model rather than the
			// row item; "." then passes the row item as the parameter.
			favoriteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.FavoriteToggledCommand", source: this));
			favoriteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			checkBoxImage.GestureRecognizers.Add(favoriteTap);
			layout.Children.Add(checkBoxImage);

			var childrenIndicator = new ActivityIndicator
			{
				WidthRequest = 24d,
				HeightRequest = 24d,
				Margin = new Thickness(12d, 0d, 12d, 0d),
				IsRunning = true
			};
			childrenIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoadingChildren");
			layout.Children.Add(childrenIndicator);

			// The arrow sits in padded content so the tap target is 16 + 16 + 16 = 48 units wide,
			// not just the 16-unit image.
			var expander = new ContentView
			{
				Padding = new Thickness(16d, 0d, 16d, 0d)
			};
			expander.SetBinding(VisualElement.IsVisibleProperty, "IsExpandable");
			expander.VerticalOptions = LayoutOptions.FillAndExpand;
			var expandTap = new TapGestureRecognizer();
			expandTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemToggledCommand", source: this));
			expandTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			expander.GestureRecognizers.Add(expandTap);
			var arrowImage = new Image
			{
				WidthRequest = 16d
			};
			arrowImage.SetBinding(Image.SourceProperty, new Binding("IsExpanded", converter: (IValueConverter)LookupResource("OpenIconConverter")));
			arrowImage.AutomationId = "FacilityExpandCollapseArrow";
			expander.Content = arrowImage;
			layout.Children.Add(expander);

			var spacer = new BoxView
			{
				WidthRequest = 16d,
				Margin = new Thickness(16d, 0d, 16d, 0d)
			};
			// When HasChildren is false this blank box takes 16 width plus 32 of margin, so 48
			// units.
			spacer.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasChildren", converter: (IValueConverter)LookupResource("InverseBooleanConverter")));
			layout.Children.Add(spacer);

			return new ViewCell { View = layout };
		}

		private object LookupResource(string key)
		{
			// Page resources are checked first, so a page key overrides the same key in the
			// application; if neither has it, the application dictionary's indexer throws.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			return Application.Current.Resources[key];
		}
	}
}
