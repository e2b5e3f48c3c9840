/*
 * Builds the settings page in code, binding its labels and taps to view-model properties and
 * commands.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using Caltevia.Manager.Mobile.Forms.Controls;
namespace Caltevia.Manager.Mobile.Forms.Features.Settings {
    public partial class SettingsPage : global::Caltevia.Manager.Mobile.Forms.Pages.Shared.CalteviaContentPage {
        /// <summary>
        /// Starts hidden and is registered by name as "languagePicker".
        /// </summary>
        private ExtendedPicker languagePicker;

        private void InitializeComponent() {
            string Translate(string key) =>
                (string)((IMarkupExtension)new global::Caltevia.Manager.Mobile.Forms.Xaml.TranslateExtension { Text = key })
                    .ProvideValue(new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider());
            object AppResource(string key) => Application.Current.Resources[key];

            StackLayout InfoRow(string caption, string path, StackOrientation orientation, Thickness margin) {
                var row = new StackLayout { Orientation = orientation, Margin = margin };
                row.Children.Add(new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Text = caption });
                var valueLabel = new Label { HorizontalOptions = LayoutOptions.End };
                valueLabel.SetBinding(Label.TextProperty, path);
                row.Children.Add(valueLabel);
                return row;
            }

            var nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);

            var resources = new ResourceDictionary();
            this.Resources = resources;
            var settingsHeaderStyle = new Style(typeof(Label)) {
                BasedOn = (Style)AppResource("FieldCollectionTitle")
            };
            settingsHeaderStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            resources.Add("SettingsHeaderStyle", settingsHeaderStyle);

            this.Title = Translate("SettingsView_Title");
            this.BackgroundColor = Color.White;

            var scrollView = new ScrollView {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var mainLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(16, 16, 16, 16),
                VerticalOptions = LayoutOptions.Fill
            };

            // <Label Style="{StaticResource SettingsHeaderStyle}">
            var usernameTitleLabel = new Label { Style = settingsHeaderStyle, AutomationId = "UserNameTitleActivateDevTools" };
            usernameTitleLabel.SetBinding(Label.TextProperty, "UsernameTitle");
            var developerModeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            developerModeTap.SetBinding(TapGestureRecognizer.CommandProperty, "DeveloperModeCommand");
            usernameTitleLabel.GestureRecognizers.Add(developerModeTap);
            mainLayout.Children.Add(usernameTitleLabel);

            // <Label Style="{StaticResource SubText}">
            var usernameLabel = new Label { Style = (Style)AppResource("SubText"), AutomationId = "Username" };
            usernameLabel.SetBinding(Label.TextProperty, "Username");
            mainLayout.Children.Add(usernameLabel);

            var logoutLabel = new Label {
                Text = Translate("SettingsPage_Logout"),
                Style = (Style)AppResource("ClickableFieldValue"),
                Margin = new Thickness(0, 12, 0, 0),
                AutomationId = "LogoutLink"
            };
            logoutLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: (IValueConverter)AppResource("Negate")));
            var logoutTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            logoutTap.SetBinding(TapGestureRecognizer.CommandProperty, "Logout");
            logoutLabel.GestureRecognizers.Add(logoutTap);
            mainLayout.Children.Add(logoutLabel);

            var busyIndicator = new ActivityIndicator { IsRunning = true };
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            mainLayout.Children.Add(busyIndicator);

            mainLayout.Children.Add(new SeparatorView { Margin = new Thickness(0, 12, 0, 0) });

            // <Label Style="{StaticResource SettingsHeaderStyle}" Text="{xaml:Translate SettingsPage_Language}" />
            var languageHeaderLabel = new Label { Text = Translate("SettingsPage_Language"), Style = settingsHeaderStyle };
            mainLayout.Children.Add(languageHeaderLabel);

            var languageLayout = new StackLayout();
            var languageLabel = new Label { Style = (Style)AppResource("ClickableFieldValue"), AutomationId = "LanguageSelectionLink" };
            languageLabel.SetBinding(Label.TextProperty, new Binding("SelectedCultureName", converter: (IValueConverter)AppResource("ReplaceEmpty")));
            languageLabel.SetBinding(VisualElement.IsEnabledProperty, "CanChangeLanguage");
            var languageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            languageTap.Tapped += this.BtnOpenLanguagePicker_OnClicked;
            languageLabel.GestureRecognizers.Add(languageTap);
            languageLayout.Children.Add(languageLabel);

            this.languagePicker = new ExtendedPicker();
            nameScope.RegisterName("languagePicker", this.languagePicker);
            if (this.languagePicker.StyleId == null) {
                this.languagePicker.StyleId = "languagePicker";
            }
            this.languagePicker.IsVisible = false;
            this.languagePicker.Title = Translate("SettingsViewModel_ConfirmCultureChange_Message");
            this.languagePicker.SetBinding(ExtendedPicker.ItemsSourceProperty, "SelectableCultures");
            this.languagePicker.SetBinding(ExtendedPicker.SelectedItemProperty, "SelectedObject");
            this.languagePicker.SetValue(ExtendedPicker.KeyMemberPathProperty, "Id");
            this.languagePicker.SetValue(ExtendedPicker.DisplayPropertyProperty, "Name");
            this.languagePicker.SetBinding(ExtendedPicker.SelectionCompleteCommandProperty, "AcceptCultureChange");
            languageLayout.Children.Add(this.languagePicker);
            mainLayout.Children.Add(languageLayout);

            mainLayout.Children.Add(new SeparatorView { Margin = new Thickness(0, 12, 0, 0) });

            // <Label Style="{StaticResource SettingsHeaderStyle}">
            var serverTitleLabel = new Label { Style = settingsHeaderStyle };
            serverTitleLabel.SetBinding(Label.TextProperty, "SelectedServerTitle");
            mainLayout.Children.Add(serverTitleLabel);

            var serverLabel = new Label { Style = (Style)AppResource("SubText"), AutomationId = "SelectedServer" };
            serverLabel.SetBinding(Label.TextProperty, "SelectedAddress");
            mainLayout.Children.Add(serverLabel);

            var developerLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
            developerLayout.SetBinding(VisualElement.IsVisibleProperty, "DeveloperMode");

            // <Label Style="{StaticResource SettingsHeaderStyle}" Text="DEVELOPER TOOLS">
            var developerTitleLabel = new Label { Style = settingsHeaderStyle, Text = "DEVELOPER TOOLS" };
            var normalModeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            normalModeTap.SetBinding(TapGestureRecognizer.CommandProperty, "NormalModeCommand");
            developerTitleLabel.GestureRecognizers.Add(normalModeTap);
            developerLayout.Children.Add(developerTitleLabel);

            developerLayout.Children.Add(InfoRow("Version:", "AssemblyVersion", StackOrientation.Horizontal, new Thickness(0, 12, 0, 0)));
            developerLayout.Children.Add(InfoRow("Package date:", "PackageDate", StackOrientation.Horizontal, new Thickness(0, 6, 0, 24)));
            developerLayout.Children.Add(InfoRow("Page width:", "Width", StackOrientation.Horizontal, new Thickness(0, 6, 0, 0)));
            developerLayout.Children.Add(InfoRow("Page height:", "Height", StackOrientation.Horizontal, new Thickness(0, 6, 0, 24)));
            developerLayout.Children.Add(InfoRow("Device culture:", "DeviceCulture", StackOrientation.Horizontal, new Thickness(0, 6, 0, 24)));

            var deviceTokenRow = InfoRow("Device notification Token:", "DeviceNotificationId", StackOrientation.Vertical, new Thickness(0, 6, 0, 24));
            deviceTokenRow.SetBinding(VisualElement.IsVisibleProperty, "ShowTokens");
            developerLayout.Children.Add(deviceTokenRow);

            var serverTokenRow = InfoRow("Server notification ID:", "ServerNotificationId", StackOrientation.Vertical, new Thickness(0, 6, 0, 24));
            serverTokenRow.SetBinding(VisualElement.IsVisibleProperty, "ShowTokens");
            developerLayout.Children.Add(serverTokenRow);

            // <Label Text="Clear caches" Margin="0, 0, 0, 40">
            var clearCachesLabel = new Label {
                Text = "Clear caches",
                Margin = new Thickness(0, 0, 0, 40),
                Style = (Style)AppResource("ClickableFieldValue")
            };
            var clearCachesTap = new TapGestureRecognizer();
            clearCachesTap.SetBinding(TapGestureRecognizer.CommandProperty, "DeveloperClearCache");
            clearCachesLabel.GestureRecognizers.Add(clearCachesTap);
            developerLayout.Children.Add(clearCachesLabel);

            var deregisterLayout = new StackLayout { Orientation = StackOrientation.Vertical, Margin = new Thickness(0, 6, 0, 24) };
            // <Label Style="{StaticResource ClickableFieldValue}" Text="{xaml:Translate SettingsViewModel_ConfirmDeregisterAllDevices}">
            var deregisterLabel = new Label {
                Style = (Style)AppResource("ClickableFieldValue"),
                Text = Translate("SettingsViewModel_ConfirmDeregisterAllDevices")
            };
            deregisterLabel.SetBinding(VisualElement.IsEnabledProperty, "CanChangeLanguage");
            var deregisterTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deregisterTap.SetBinding(TapGestureRecognizer.CommandProperty, "DeregisterAllDevices");
            deregisterLabel.GestureRecognizers.Add(deregisterTap);
            deregisterLayout.Children.Add(deregisterLabel);
            developerLayout.Children.Add(deregisterLayout);

            var operationsTitleLabel = new Label {
                Text = "Current operations",
                Margin = new Thickness(0, 0, 0, 40),
                Style = settingsHeaderStyle
            };
            var refreshOperationsTap = new TapGestureRecognizer();
            refreshOperationsTap.SetBinding(TapGestureRecognizer.CommandProperty, "DeveloperRefreshOperationsCommand");
            operationsTitleLabel.GestureRecognizers.Add(refreshOperationsTap);
            developerLayout.Children.Add(operationsTitleLabel);

            var operationsView = new CollectionView();
            operationsView.SetBinding(ItemsView.ItemsSourceProperty, "Operations");
            operationsView.ItemTemplate = new DataTemplate(new OperationTemplate().LoadDataTemplate);
            developerLayout.Children.Add(operationsView);

            mainLayout.Children.Add(developerLayout);

            mainLayout.Children.Add(new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand });

            var versionLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            versionLayout.Children.Add(new Label {
                Text = "v.",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            });
            var versionLabel = new Label {
                HorizontalOptions = LayoutOptions.End,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                AutomationId = "VersionNumber"
            };
            versionLabel.SetBinding(Label.TextProperty, "AssemblyVersion");
            versionLayout.Children.Add(versionLabel);
            mainLayout.Children.Add(versionLayout);

            scrollView.Content = mainLayout;
            this.Content = scrollView;
        }
    }
}
