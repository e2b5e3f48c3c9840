/*
 * Builds, in code, the row template for a list of portfolio items. Each row is a two-column grid
 * with a building icon and the bound name on the left and an open-request count badge on the
 * right. Styles are looked up by key, first in the page's resources and then in the application's,
 * so a missing key leaves an element unstyled instead of failing.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FavoritePortfoliosPage : CalteviaContentPage, IProvideCustomStyle
	{
		private DataTemplate CreatePortfolioItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Style = FindStyle("SubSectionContentGrid")
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// The right column is fixed at 88 units for the badge, and the star column takes
				// all remaining width for the name.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(88) });

				var nameLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Spacing = 0
				};
				Grid.SetColumn(nameLayout, 0);

				var icon = new Image
				{
					Source = (ImageSource)new ImageResourceExtension { Source = "Caltevia.Manager.Mobile.Forms.Images.icon_building.png" }.ProvideValue(null),
					WidthRequest = 24,
					Margin = new Thickness(40, 0, 8, 0),
					Style = FindStyle("HierarchialListImage")
				};
				nameLayout.Children.Add(icon);

				var nameLabel = new Label
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Style = FindStyle("MainText"),
					Margin = new Thickness(0, 4, 0, 4)
				};
				// The path is resolved against each row's binding context, which is expected to
				// expose Name.
				nameLabel.SetBinding(Label.TextProperty, nameof(CodedObjectVM.Name));
				nameLayout.Children.Add(nameLabel);

				grid.Children.Add(nameLayout);

				var badgeLayout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Spacing = 0,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetColumn(badgeLayout, 1);

				var badge = new Badge
				{
					Margin = new Thickness(0, 0, 48, 0),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End,
					AutomationId = "BuildingOpenTasksCount"
				};
				badge.SetBinding(Badge.ValueProperty, nameof(CodedObjectVM.OpenServiceRequestCount));
				// The badge is hidden when HasOpenServiceRequests is false, and OneWay keeps the
				// view from writing back.
				badge.SetBinding(VisualElement.IsVisibleProperty, nameof(CodedObjectVM.HasOpenServiceRequests), BindingMode.OneWay);
				badgeLayout.Children.Add(badge);

				grid.Children.Add(badgeLayout);

				return grid;
			});
		}

		private Style FindStyle(string key)
		{
			// Page resources are checked first, so a page-level style overrides an application
			// style with the same key. "as Style" yields null when the key holds a non-Style
			// value.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value as Style;

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as Style;

			// A null Style leaves the control with its default look.
			return null;
		}
	}
}
