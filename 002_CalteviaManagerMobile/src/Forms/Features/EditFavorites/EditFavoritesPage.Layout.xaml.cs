/*
 * Builds the favorites editing page in code: page resources such as styles and image converters
 * come first, then a spinner, an offline notice and a recycling list bound to
 * ShouldShowActivityIndicator, IsOfflineMode and Items.
 */
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.EditFavorites
{
    public partial class EditFavoritesPage : CalteviaContentPage
    {
        private EditFavoritesPage FavoriteListPage;
        private ListView ListView;

        /// <summary>
        /// Application.Current resources must already hold the MainText and NoItemsFoundLabel
        /// styles, which this method reads.
        /// </summary>
        private void InitializeComponent()
        {
            FavoriteListPage = this;
            StyleId = "FavoriteListPage";
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("FavoriteListPage", this);

            var mainColor = Color.FromHex("#115098");

            var resources = new ResourceDictionary();

            var sectionContent = new Style(typeof(StackLayout));
            sectionContent.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(16, 0, 0, 0) });
            sectionContent.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#FFFFFF") });
            resources.Add("SectionContent", sectionContent);

            var subSectionContent = new Style(typeof(StackLayout));
            subSectionContent.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(16, 0, 0, 0) });
            subSectionContent.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#FFFFFF") });
            resources.Add("SubSectionContent", subSectionContent);

            var sectionTitle = new Style(typeof(Label));
            sectionTitle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            sectionTitle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = mainColor });
            sectionTitle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            resources.Add("SectionTitle", sectionTitle);

            var mainTextOpen = new Style(typeof(Label));
            mainTextOpen.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            mainTextOpen.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = mainColor });
            resources.Add("MainTextOpen", mainTextOpen);

            var mainTextInput = new Style(typeof(Entry));
            mainTextInput.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 16d });
            mainTextInput.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = mainColor });
            resources.Add("MainTextInput", mainTextInput);

            resources.Add("mainTextStyleConverter", new BooleanToStyleConverter
            {
                FalseStyle = (Style)Application.Current.Resources["MainText"],
                TrueStyle = mainTextOpen
            });
            resources.Add("InverseBooleanConverter", new NegateBooleanConverter());
            resources.Add("CustomerImageConverter", new BooleanToImageSourceConverter
            {
                True = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.icon_portfolio_selected.png"),
                False = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.icon_portfolio.png")
            });
            resources.Add("FacilityImageConverter", new BooleanToImageSourceConverter
            {
                True = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.icon_facility_selected.png"),
                False = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.icon_facility.png")
            });
            resources.Add("CheckBoxImageConverter", new BooleanToImageSourceConverter
            {
                True = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.check_box_on.png"),
                False = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.check_box_off.png")
            });
            resources.Add("OpenIconConverter", new BooleanToImageSourceConverter
            {
                True = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.icon_list_open.png"),
                False = ResourceImage("Caltevia.Manager.Mobile.Forms.Images.icon_list_close.png")
            });

            Resources = resources;
            Title = Translate("EditFavoritesPage_Title");

            var content = new StackLayout();

            var activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                Color = CalteviaMobileTheme.PrimaryColor,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "ShouldShowActivityIndicator");
            content.Children.Add(activityIndicator);

            var offlineLabel = new Label
            {
                Margin = new Thickness(0, 24, 0, 0),
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["NoItemsFoundLabel"],
                Text = Translate("EditFavoritesPage_OfflineMode")
            };
            offlineLabel.SetBinding(VisualElement.IsVisibleProperty, "IsOfflineMode");
            content.Children.Add(offlineLabel);

            ListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = "ListView",
                SeparatorVisibility = SeparatorVisibility.None,
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                BackgroundColor = CalteviaMobileTheme.ContentBackground,
                ItemTemplate = new FavoriteTemplateSelector
                {
                    DatabaseTemplate = new DataTemplate(() => new FavoriteItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate()),
                    CodedObjectTemplate = new DataTemplate(CreateFavoriteItemCell)
                }
            };
            ListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Items");
            ListView.ItemTapped += OnTap;
            content.Children.Add(ListView);

            Content = content;
        }

        private static ImageSource ResourceImage(string resource)
        {
            return (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = resource }).ProvideValue(null);
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
