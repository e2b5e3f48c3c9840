/*
 * Builds the favorite portfolios page in code. It first sets up a name scope and a page-local
 * resource dictionary of styles and converters. It then assembles a vertical stack of tab buttons,
 * a loading spinner, a pull-to-refresh hierarchical list and a bottom navigation panel. Most
 * dynamic values are bindings by property name against the page's BindingContext, so that object
 * needs members such as Portfolios, Refresh, IsRefreshing, IsBusy and IsMapAvailable, or those
 * bindings keep their defaults. List templates get the page and its parent chain so their content
 * resolves resources and names as if it were nested markup.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;

[XamlFilePath (@"C:\Projects\Mobile\src\Forms\Features\ObjectSelection\FavoritePortfoliosPage.xaml")]
public partial class FavoritePortfoliosPage : CalteviaContentPage, IProvideCustomStyle
{
	/// <summary>
	/// Holds the page itself and is registered under the same name, so code and name lookups reach
	/// one object.
	/// </summary>
	private FavoritePortfoliosPage PortfoliosPage;
	private TabButtonSet buttons;
	private TabButton btnFavorites, btnNearby;

	private void InitializeComponent ()
	{
		// Reuses a name scope already attached to the page, or else creates one. Either way it is
		// set on the page so names registered below resolve through FindByName.
		var nameScope = NameScope.GetNameScope (this) ?? new NameScope ();
		NameScope.SetNameScope (this, nameScope);

		// Adds the element to the page's scope, and sets StyleId to the same name only when no
		// StyleId was set before.
		void Register (string name, Element element)
		{
			nameScope.RegisterName (name, element);
			if (element.StyleId == null)
				element.StyleId = name;
		}

		// Runs the translate markup extension directly with a null service provider and casts the
		// result to string, so the lookup depends only on the key.
		string Translate (string key) =>
			(string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue (null);

		var resources = new ResourceDictionary ();

		// The three container styles share the same padding (left 16, top 4, right 0, bottom 6)
		// and a white background. They differ only in target type, because a Style applies only to
		// elements of its TargetType.
		var sectionContent = new Style (typeof (StackLayout));
		sectionContent.Setters.Add (new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness (16, 4, 0, 6) });
		sectionContent.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
		resources.Add ("SectionContent", sectionContent);

		var subSectionContent = new Style (typeof (StackLayout));
		subSectionContent.Setters.Add (new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness (16, 4, 0, 6) });
		subSectionContent.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
		resources.Add ("SubSectionContent", subSectionContent);

		var subSectionContentGrid = new Style (typeof (Grid));
		subSectionContentGrid.Setters.Add (new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness (16, 4, 0, 6) });
		subSectionContentGrid.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
		resources.Add ("SubSectionContentGrid", subSectionContentGrid);

		var sectionTitle = new Style (typeof (Label));
		sectionTitle.Setters.Add (new Setter { Property = Label.FontSizeProperty, Value = 16d });
		sectionTitle.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = Color.FromHex ("#115098") });
		sectionTitle.Setters.Add (new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
		resources.Add ("SectionTitle", sectionTitle);

		var mainTextOpen = new Style (typeof (Label));
		mainTextOpen.Setters.Add (new Setter { Property = Label.FontSizeProperty, Value = 16d });
		mainTextOpen.Setters.Add (new Setter { Property = Label.TextColorProperty, Value = Color.FromHex ("#115098") });
		resources.Add ("MainTextOpen", mainTextOpen);

		var notificationMessages = new Style (typeof (Label));
		notificationMessages.Setters.Add (new Setter { Property = Label.FontSizeProperty, Value = 16d });
		notificationMessages.Setters.Add (new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
		resources.Add ("NotificationMessages", notificationMessages);

		resources.Add ("IsZero", new IsZeroToBooleanConverter ());
		resources.Add ("GreaterThanZero", new GreaterThanZeroToBooleanConverter ());

		// Chooses between two label styles by a boolean: true gives MainTextOpen, false gives the
		// application-level MainText. That key is read once here, so it must exist in the
		// application resources before the page is built.
		var mainTextStyleConverter = new BooleanToStyleConverter {
			FalseStyle = (Style)Application.Current.Resources["MainText"],
			TrueStyle = mainTextOpen
		};
		resources.Add ("mainTextStyleConverter", mainTextStyleConverter);

		var listStyle = new Style (typeof (ContentPage));
		listStyle.Setters.Add (new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex ("#F7F7F7") });
		resources.Add ("ListStyle", listStyle);

		// Registers the page under its own name so templated content can reference it.
		Register ("PortfoliosPage", this);
		PortfoliosPage = this;

		// These keys become the page's own resources, so lookups from elements and templates
		// inside this page find them.
		Resources = resources;
		Title = Translate ("ObjectSelectorView_Title");
		BackgroundColor = Color.FromHex ("#F7F7F7");
		AutomationId = "PortfoliosPage";

		var menuItem = new ToolbarItem {
			Priority = 0,
			Order = ToolbarItemOrder.Primary,
			IconImageSource = ImageSource.FromFile ("icon_menu_dots.png"),
			AutomationId = "ThreedotsMenu"
		};
		// The command binds by name to the BindingContext and is null until the context supplies a
		// matching property.
		menuItem.SetBinding (MenuItem.CommandProperty, "ShowMenuActionsheet");
		ToolbarItems.Add (menuItem);

		var searchItem = new ToolbarItem { Text = Translate ("ToolbarItem_Search"), AutomationId = "SearchButton" };
		searchItem.SetBinding (MenuItem.CommandProperty, "OpenSearchCommand");
		ToolbarItems.Add (searchItem);

		var layout = new StackLayout {
			Orientation = StackOrientation.Vertical,
			VerticalOptions = LayoutOptions.FillAndExpand,
			Spacing = 0
		};

		var tabButtons = new TabButtonSet ();
		Register ("buttons", tabButtons);
		buttons = tabButtons;

		// The favorites tab gets no click handler here, while the nearby tab below does.
		var favoritesButton = new TabButton ();
		Register ("btnFavorites", favoritesButton);
		btnFavorites = favoritesButton;
		favoritesButton.Text = Translate ("ObjectSelector_Favorites");
		favoritesButton.AutomationId = "PortfoliosTab";
		tabButtons.Children.Add (favoritesButton);

		var nearbyButton = new TabButton ();
		Register ("btnNearby", nearbyButton);
		btnNearby = nearbyButton;
		nearbyButton.Clicked += BtnNearby_OnClicked;
		nearbyButton.Text = Translate ("ObjectSelector_Nearby");
		// The nearby tab is shown only while IsMapAvailable is true.
		nearbyButton.SetBinding (VisualElement.IsVisibleProperty, "IsMapAvailable");
		nearbyButton.AutomationId = "MapTab";
		tabButtons.Children.Add (nearbyButton);

		layout.Children.Add (tabButtons);

		// The spinner always runs; only its visibility follows ShouldShowActivityIndicator.
		var activityIndicator = new ActivityIndicator {
			IsRunning = true,
			Color = CalteviaMobileTheme.PrimaryColor,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			HorizontalOptions = LayoutOptions.CenterAndExpand
		};
		activityIndicator.SetBinding (VisualElement.IsVisibleProperty, "ShouldShowActivityIndicator");
		layout.Children.Add (activityIndicator);

		// A pull gesture runs the bound Refresh command, and IsRefreshing controls the refresh
		// indicator.
		var refreshView = new RefreshView ();
		refreshView.SetBinding (RefreshView.IsRefreshingProperty, "IsRefreshing");
		refreshView.SetBinding (RefreshView.CommandProperty, "Refresh");

		var listView = new HierarchicalListView ();
		listView.SetBinding (HierarchicalListView.ItemsSourceProperty, "Portfolios");
		listView.IsVirtualScrollingEnabled = true;
		listView.HorizontalOptions = LayoutOptions.FillAndExpand;
		// Leaves 80 units of empty space below the last row.
		listView.SetValue (Xamarin.Forms.Layout.PaddingProperty, new Thickness (0, 0, 0, 80));
		listView.SetBinding (HierarchicalListView.IsLoadingProperty, "IsBusy");
		listView.VerticalOptions = LayoutOptions.FillAndExpand;
		listView.Style = listStyle;

		// Lists the parents from innermost to outermost: the template, the list, the refresh view,
		// the stack and the page. Each template loader uses this chain to resolve lookups.
		object[] TemplateParents (DataTemplate template) => new object[] { template, listView, refreshView, layout, this };

		// Content is created lazily: LoadTemplate points at the loader's LoadDataTemplate, which
		// runs each time a section row is realized.
		var sectionTemplate = new DataTemplate ();
		((IDataTemplate)sectionTemplate).LoadTemplate = new SectionTemplateLoader { parentValues = TemplateParents (sectionTemplate), root = this }.LoadDataTemplate;
		listView.SectionTemplate = sectionTemplate;

		var itemTemplate = new DataTemplate ();
		((IDataTemplate)itemTemplate).LoadTemplate = new CodedObjectCellTemplateLoader { parentValues = TemplateParents (itemTemplate), root = this }.LoadDataTemplate;
		listView.ItemTemplate = itemTemplate;

		// The loading, sub-item and empty-list templates come from helper methods of this class.
		listView.ItemLoadingTemplate = CreateLoadingTemplate ();

		listView.SubItemTemplate = CreatePortfolioItemTemplate ();

		listView.MissingItemsTemplate = CreateNoFavoritesTemplate ();

		refreshView.Content = listView;
		layout.Children.Add (refreshView);

		// Marks the object selector as the current navigation item and, as the last child, sits
		// below the list.
		var navigationPanel = new MainNavigationPanel {
			VerticalOptions = LayoutOptions.End,
			SelectedNavigationItem = MainNavigationItems.ObjectSelector
		};
		layout.Children.Add (navigationPanel);

		// Assigning Content attaches the whole tree to the page.
		Content = layout;
	}
}
