/*
 * Builds a maintenance-note creation page in code: a header with close and save controls, then a
 * scrolling form whose fields bind by name to the binding context's properties and commands.
 * Hidden pickers sit beside tappable labels, and tapping a label focuses its picker to open the
 * selector. Bindings show or hide the document, building and classification sections.
 */
using System;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CreatePage : CalteviaContentPage
{
    private DatePicker occurrenceDatePicker;
    private ExtendedPicker building;
    private GenericClassifications kmpGeneric;
    private ExtendedPicker serviceArea;

    public CreatePage()
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
    }

    private void InitializeComponent()
    {
        var header = new CreatePageNavigationPanel
        {
            Orientation = StackOrientation.Horizontal,
            Style = FindResource<Style>("StandalonePageHeader")
        };

        var closeImage = new Image
        {
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(16, 0, 16, 0),
            HeightRequest = 16,
            Source = ImageResource("Caltevia.Manager.Mobile.Forms.Images.icon_close.png")
        };
        var closeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "Close");
        closeImage.GestureRecognizers.Add(closeTap);
        header.Children.Add(closeImage);

        var titleLabel = new Label
        {
            Text = Translate("MaintenanceNote_Create_Title"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 20,
            TextColor = Color.White,
            AutomationId = "MaintenanceNote_Create_Title"
        };
        header.Children.Add(titleLabel);

        var saveButton = new Button
        {
            Text = Translate("MaintenanceNote_Create_Save"),
            HorizontalOptions = LayoutOptions.End,
            BackgroundColor = Color.Transparent,
            TextColor = Color.White,
            AutomationId = "MaintenanceNote_Create_Save_Button"
        };
        saveButton.SetBinding(VisualElement.IsVisibleProperty, "SettingsAvailable");
        saveButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: FindResource<IValueConverter>("Negate")));
        saveButton.SetBinding(Button.CommandProperty, "Save");
        header.Children.Add(saveButton);

        var subTitleBar = new Grid { Style = FindResource<Style>("PageSubTitleBar") };
        var subTitleLabel = new Label
        {
            Style = FindResource<Style>("PageSubTitleBarLabel"),
            AutomationId = "SubtitleBarLabel"
        };
        subTitleLabel.SetBinding(Label.TextProperty, "CodedObject.Name");
        subTitleBar.Children.Add(subTitleLabel);

        var mainContent = new StackLayout
        {
            Style = FindResource<Style>("MainContent"),
            Margin = new Thickness(0, 0, 0, 80)
        };

        // Description and occurrence date
        var descriptionSection = new StackLayout { Style = FindResource<Style>("MainContentInner") };

        var descriptionLabel = new FormFieldLabel
        {
            Text = Translate("MaintenanceNote_Create_Description"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            AutomationId = "MaintenanceNote_Create_Description"
        };
        descriptionLabel.SetValue(FormFieldLabel.IsRequiredProperty, true);
        descriptionSection.Children.Add(descriptionLabel);

        var descriptionEditor = new PlaceholderEditor
        {
            HeightRequest = 90,
            FontSize = 16,
            BackgroundColor = CalteviaMobileTheme.ContentBackground
        };
        descriptionEditor.SetBinding(Editor.TextProperty, "Description");
        descriptionSection.Children.Add(descriptionEditor);

        var occurrenceDateTitle = new Label
        {
            Style = FindResource<Style>("FieldTitle"),
            Text = Translate("MaintenanceNote_Create_OccurrenceDate"),
            AutomationId = "MaintenanceNote_Create_OccurrenceDate"
        };
        descriptionSection.Children.Add(occurrenceDateTitle);

        var occurrenceDateValue = new Label
        {
            Style = FindResource<Style>("ClickableFieldValue"),
            AutomationId = "OccurenceDate"
        };
        occurrenceDateValue.SetBinding(Label.TextProperty, new Binding("OccurrenceDate", stringFormat: "{0:d}"));
        var occurrenceDateTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        occurrenceDateTap.Tapped += OpenOccurrenceDatePicker;
        occurrenceDateValue.GestureRecognizers.Add(occurrenceDateTap);
        descriptionSection.Children.Add(occurrenceDateValue);

        occurrenceDatePicker = new DatePicker
        {
            Margin = new Thickness(0, 0, 0, 0),
            IsVisible = false,
            StyleId = "occurrenceDatePicker"
        };
        occurrenceDatePicker.SetBinding(DatePicker.DateProperty, "OccurrenceDate", BindingMode.TwoWay);
        descriptionSection.Children.Add(occurrenceDatePicker);
        mainContent.Children.Add(descriptionSection);

        var documentSeparatorTop = new SeparatorView { Margin = new Thickness(0, 12, 0, 0) };
        documentSeparatorTop.SetBinding(VisualElement.IsVisibleProperty, "UserHasDocumentRights");
        mainContent.Children.Add(documentSeparatorTop);

        // Photos
        var documentSection = new StackLayout { Style = FindResource<Style>("MainContentInner") };
        documentSection.SetBinding(VisualElement.IsVisibleProperty, "UserHasDocumentRights");
        var documentList = new DocumentFileListView
        {
            AddButtonImage = ImageResource("Caltevia.Manager.Mobile.Forms.Images.camera.png"),
            AddButtonText = Translate("MaintenanceNote_CreatePage_AddPhoto"),
            RemoveButtonText = Translate("MaintenanceNote_CreatePage_Images_Delete"),
            AutomationId = "DocumentListView"
        };
        documentList.SetBinding(BindableObject.BindingContextProperty, "Images");
        documentSection.Children.Add(documentList);
        mainContent.Children.Add(documentSection);

        var documentSeparatorBottom = new SeparatorView { Margin = new Thickness(0, 8, 0, 0) };
        documentSeparatorBottom.SetBinding(VisualElement.IsVisibleProperty, "UserHasDocumentRights");
        mainContent.Children.Add(documentSeparatorBottom);

        // Building selection
        var buildingSection = new StackLayout { Style = FindResource<Style>("MainContentInner") };
        buildingSection.SetBinding(VisualElement.IsVisibleProperty, "MustSelectBuilding");

        var extraInformationTitle = new Label
        {
            Style = FindResource<Style>("FieldCollectionTitle"),
            Text = Translate("MaintenanceNote_Create_ExtraInformation"),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.Center,
            AutomationId = "MaintenanceNote_Create_ExtraInformation"
        };
        buildingSection.Children.Add(extraInformationTitle);

        var buildingLabel = new FormFieldLabel { Text = Translate("Common_Building") };
        buildingLabel.SetBinding(FormFieldLabel.IsRequiredProperty, "MustSelectBuilding");
        buildingSection.Children.Add(buildingLabel);

        var buildingValue = new Label
        {
            VerticalOptions = LayoutOptions.Center,
            Style = FindResource<Style>("ClickableFieldValue"),
            AutomationId = "BuildingName"
        };
        buildingValue.SetBinding(Label.TextProperty, new Binding("SelectedBuildingName", converter: FindResource<IValueConverter>("ReplaceEmpty")));
        var buildingTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        buildingTap.Tapped += BtnOpenBuildingPicker_OnClicked;
        buildingValue.GestureRecognizers.Add(buildingTap);
        buildingSection.Children.Add(buildingValue);

        building = new ExtendedPicker
        {
            IsVisible = false,
            Title = Translate("Common_Building"),
            AutomationId = "Common_Building",
            StyleId = "building"
        };
        building.SetBinding(ExtendedPicker.ItemsSourceProperty, "Buildings");
        building.SetBinding(ExtendedPicker.SelectionCompleteCommandProperty, "BuildingSelectionComplete");
        building.SetValue(ExtendedPicker.KeyMemberPathProperty, "Id");
        building.SetValue(ExtendedPicker.DisplayPropertyProperty, "Name");
        building.SetBinding(ExtendedPicker.SelectedItemProperty, "SelectedBuilding");
        buildingSection.Children.Add(building);
        mainContent.Children.Add(buildingSection);

        var buildingSeparator = new SeparatorView { Margin = new Thickness(0, 12, 0, 0) };
        buildingSeparator.SetBinding(VisualElement.IsVisibleProperty, "MustSelectBuilding");
        mainContent.Children.Add(buildingSeparator);

        // Classifications and service area
        var classificationSection = new StackLayout { Style = FindResource<Style>("MainContentInner") };
        classificationSection.SetBinding(VisualElement.IsVisibleProperty, "IsMandatoryBuildingSelected");

        var classificationsTitle = new Label
        {
            Style = FindResource<Style>("FieldCollectionTitle"),
            Text = Translate("ServiceRequestPage_Classifications"),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.Center,
            AutomationId = "ServiceRequestPage_Classifications"
        };
        classificationSection.Children.Add(classificationsTitle);

        kmpGeneric = new GenericClassifications
        {
            IsEditMode = true,
            StyleId = "kmpGeneric"
        };
        kmpGeneric.SetBinding(BindableObject.BindingContextProperty, "SelectedClassifications");
        classificationSection.Children.Add(kmpGeneric);

        var serviceAreaLabel = new FormFieldLabel
        {
            Text = Translate("MaintenanceNote_Create_ServiceArea"),
            AutomationId = "MaintenanceNote_Create_ServiceArea"
        };
        serviceAreaLabel.SetBinding(FormFieldLabel.IsRequiredProperty, "ServiceAreaRequired");
        classificationSection.Children.Add(serviceAreaLabel);

        var serviceAreaValue = new Label
        {
            Style = FindResource<Style>("ClickableFieldValue"),
            AutomationId = "OpenServiceArea"
        };
        serviceAreaValue.SetBinding(Label.TextProperty, new Binding("ServiceAreaDisplayName", converter: FindResource<IValueConverter>("ReplaceEmpty")));
        var serviceAreaTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
        serviceAreaTap.Tapped += BtnOpenServiceAreaPicker_OnClicked;
        serviceAreaValue.GestureRecognizers.Add(serviceAreaTap);
        classificationSection.Children.Add(serviceAreaValue);

        serviceArea = new ExtendedPicker
        {
            IsVisible = false,
            Title = Translate("ServiceRequest_ServiceAreaName"),
            AutomationId = "ServiceRequest_ServiceAreaName",
            StyleId = "serviceArea"
        };
        serviceArea.SetBinding(ExtendedPicker.ItemsSourceProperty, "ServiceAreas");
        serviceArea.SetBinding(ExtendedPicker.SelectedItemProperty, "SelectedServiceArea");
        serviceArea.SetValue(ExtendedPicker.KeyMemberPathProperty, "Id");
        serviceArea.SetValue(ExtendedPicker.DisplayPropertyProperty, "Name");
        classificationSection.Children.Add(serviceArea);
        mainContent.Children.Add(classificationSection);

        var classificationSeparator = new SeparatorView { Margin = new Thickness(0, 12, 0, 0) };
        classificationSeparator.SetBinding(VisualElement.IsVisibleProperty, "IsMandatoryBuildingSelected");
        mainContent.Children.Add(classificationSeparator);

        // Finished switch
        var readySection = new StackLayout
        {
            Style = FindResource<Style>("MainContentInner"),
            Spacing = 0
        };
        var readyRow = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 0,
            Margin = new Thickness(0, 12, 0, 4)
        };
        var readyLabel = new Label
        {
            Text = Translate("MaintenanceNote_Create_Ready"),
            Style = FindResource<Style>("FieldValue"),
            HorizontalOptions = LayoutOptions.StartAndExpand,
            AutomationId = "MaintenanceNote_Create_Ready"
        };
        readyRow.Children.Add(readyLabel);
        var readySwitch = new Switch { HorizontalOptions = LayoutOptions.End };
        readySwitch.SetBinding(Switch.IsToggledProperty, "CreateAsFinished");
        readyRow.Children.Add(readySwitch);
        readySection.Children.Add(readyRow);
        mainContent.Children.Add(readySection);

        mainContent.Children.Add(new SeparatorView { Margin = new Thickness(0, 12, 0, 0) });

        var requiredFieldsLegend = new Label
        {
            Style = FindResource<Style>("RequiredFieldsLegend"),
            Text = Translate("RequiredFields")
        };
        mainContent.Children.Add(requiredFieldsLegend);

        var scrollContent = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        scrollContent.Children.Add(subTitleBar);
        scrollContent.Children.Add(mainContent);

        var scrollView = new ScrollView { Content = scrollContent };

        var root = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Spacing = 0,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        root.Children.Add(header);
        root.Children.Add(scrollView);

        Content = root;
    }

    /// <summary>
    /// Checks the page's own resources first, then falls back to the application resources; the
    /// cast throws if the stored value is another type.
    /// </summary>
    private T FindResource<T>(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
        {
            return (T)value;
        }

        return (T)Application.Current.Resources[key];
    }

    private static string Translate(string key)
    {
        return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
    }

    private static ImageSource ImageResource(string source)
    {
        return (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = source }).ProvideValue(null);
    }

    private void OpenOccurrenceDatePicker(object sender, EventArgs e)
    {
        // The picker is invisible, so focusing it is the only way the tap opens date selection.
        occurrenceDatePicker.Focus();
    }

    private void BtnOpenBuildingPicker_OnClicked(object sender, EventArgs e)
    {
        building.Focus();
    }

    private void BtnOpenServiceAreaPicker_OnClicked(object sender, EventArgs e)
    {
        serviceArea.Focus();
    }
}
