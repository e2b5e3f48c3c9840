/*
 * Builds the maintenance task screen entirely in code: a subtitle bar with a refresh spinner, the
 * task's detail fields, a list of objects with done boxes under a "finish all" box, the mission
 * descriptions, and a floating action button laid over the scrolling content. Every binding
 * resolves against the page's BindingContext. Both the button and the "finish all" box run the
 * model's OpenCheckJobsMenu command.
 */
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CheckBox = Caltevia.Manager.Mobile.Forms.Controls.CheckBox;

namespace Caltevia.Manager.Mobile.Forms.Features.MaintenanceTask
{
  public partial class MaintenanceTaskPage : CalteviaContentPage
  {
    private FloatingActionButtonView fabBtn;

    public MaintenanceTaskPage()
    {
      // InitializeComponent creates fabBtn, so it must run before the click handler is attached.
      // If the context is not a MaintenanceTaskPageModel, the click does nothing.
      InitializeComponent();
      fabBtn.Clicked = (o, args) => (BindingContext as MaintenanceTaskPageModel)?.OpenCheckJobsMenu.Execute(null);
    }

    private void InitializeComponent()
    {
      Resources = new ResourceDictionary();
      Resources.Add("StatusText", new TaskStatusTextConverter());
      Title = Translate("MaintenanceTaskPage_Title");

      var subTitleLabel = new Label { Style = GetStyle("PageSubTitleBarLabel"), AutomationId = "SubtitleBarLabel" };
      subTitleLabel.SetBinding(Label.TextProperty, "Task.CodedObjectName");

      var refreshIndicator = new ActivityIndicator
      {
        HorizontalOptions = LayoutOptions.End,
        WidthRequest = 24,
        Margin = new Thickness(0, 0, 16, 0)
      };
      refreshIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsRefreshing");
      refreshIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRefreshing");

      var subTitleBar = new Grid { Style = GetStyle("PageSubTitleBar") };
      subTitleBar.Children.Add(subTitleLabel);
      subTitleBar.Children.Add(refreshIndicator);

      var taskDetails = new StackLayout { Style = GetStyle("MainContentInner") };
      taskDetails.Children.Add(CreateFieldTitle("MaintenanceTaskPage_Description", "MaintenanceTaskPage_Description"));
      taskDetails.Children.Add(CreateFieldValue(new Binding("Task.Description"), "MN_Task_Description"));
      taskDetails.Children.Add(CreateFieldTitle("Common_ID", "Common_ID"));
      taskDetails.Children.Add(CreateFieldValue(new Binding("Task.Id"), "MN_Task_ID"));
      taskDetails.Children.Add(CreateFieldTitle("MaintenanceTaskPage_ServiceArea", "MaintenanceTaskPage_ServiceArea"));
      taskDetails.Children.Add(CreateFieldValue(new Binding("Task.ServiceArea"), "MN_Task_ServiceArea"));
      taskDetails.Children.Add(CreateFieldTitle("MaintenanceTaskPage_Deadline", "MaintenanceTaskPage_Deadline"));
      taskDetails.Children.Add(CreateFieldValue(new Binding("Task.Deadline", stringFormat: "{0:d}"), "MN_Task_Deadline"));
      taskDetails.Children.Add(CreateFieldTitle("ServiceRequestPage_TaskStatus", "MaintenanceTaskPage_TaskStatus"));
      taskDetails.Children.Add(CreateFieldValue(new Binding("Task.Status", converter: (IValueConverter)FindResource("StatusText")), "MN_TaskStatus"));

      var objectsLabel = new Label
      {
        HorizontalOptions = LayoutOptions.StartAndExpand,
        VerticalOptions = LayoutOptions.Center,
        Margin = new Thickness(0),
        Text = Translate("MaintenanceTaskPage_Objects"),
        Style = GetStyle("FieldCollectionTitle"),
        AutomationId = "MaintenanceTaskPage_Objects"
      };

      var finishAllCheckBox = new CheckBox
      {
        Text = Translate("MaintenanceTaskPage_FinishAllObjects"),
        AutomationId = "MaintenanceTaskPage_FinishAllObjects_Checkbox"
      };
      finishAllCheckBox.SetBinding(CheckBox.IsCheckedProperty, "AllFinished", BindingMode.TwoWay);
      finishAllCheckBox.SetBinding(CheckBox.IsEnabledProperty, "CanChangeStatus");
      finishAllCheckBox.SetBinding(CheckBox.CommandProperty, "OpenCheckJobsMenu");

      var objectsHeader = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Margin = new Thickness(0, 4, 0, 0)
      };
      objectsHeader.Children.Add(objectsLabel);
      objectsHeader.Children.Add(finishAllCheckBox);

      var taskItemsView = new RepeaterView { VerticalOptions = LayoutOptions.Start };
      taskItemsView.SetBinding(RepeaterView.ItemsSourceProperty, "TaskItems");
      taskItemsView.SetBinding(VisualElement.IsVisibleProperty, "HasTaskItems");
      taskItemsView.SetValue(RepeaterView.ItemTemplateProperty, new DataTemplate(CreateTaskItemView));

      var taskItemsList = new StackLayout
      {
        Orientation = StackOrientation.Vertical,
        VerticalOptions = LayoutOptions.EndAndExpand,
        Margin = new Thickness(0, 8, 0, 0)
      };
      taskItemsList.Children.Add(taskItemsView);
      taskItemsList.Children.Add(CreateNoItemsLabel("HasTaskItems", "MaintenanceTaskPage_NoTaskItems"));

      var taskItemsSection = new StackLayout { Style = GetStyle("MainContentInner") };
      taskItemsSection.Children.Add(objectsHeader);
      taskItemsSection.Children.Add(taskItemsList);

      var descriptionsView = new RepeaterView { VerticalOptions = LayoutOptions.EndAndExpand };
      descriptionsView.SetBinding(RepeaterView.ItemsSourceProperty, "Descriptions");
      descriptionsView.SetBinding(VisualElement.IsVisibleProperty, "HasDescriptions");
      descriptionsView.SetValue(RepeaterView.ItemTemplateProperty, new DataTemplate(CreateDescriptionView));

      var descriptionsSection = new StackLayout { Style = GetStyle("MainContentInner") };
      descriptionsSection.Children.Add(new Label
      {
        Text = Translate("MaintenanceTaskPage_MissionDescriptions"),
        Style = GetStyle("FieldCollectionTitle"),
        AutomationId = "MaintenanceTaskPage_MissionDescriptions"
      });
      descriptionsSection.Children.Add(descriptionsView);
      descriptionsSection.Children.Add(CreateNoItemsLabel("HasDescriptions", "MaintenanceTaskPage_NoDescriptions"));

      var mainContent = new StackLayout { Style = GetStyle("MainContent"), Margin = new Thickness(0, 0, 0, 80) };
      mainContent.Children.Add(taskDetails);
      mainContent.Children.Add(new SeparatorView { Margin = new Thickness(0, 12, 0, 0) });
      mainContent.Children.Add(taskItemsSection);
      mainContent.Children.Add(new SeparatorView { Margin = new Thickness(0, 12, 0, 0) });
      mainContent.Children.Add(descriptionsSection);

      var pageStack = new StackLayout { Orientation = StackOrientation.Vertical };
      pageStack.Children.Add(subTitleBar);
      pageStack.Children.Add(mainContent);

      var contentView = new ContentView
      {
        Content = new ScrollView { Orientation = ScrollOrientation.Vertical, Content = pageStack }
      };

      fabBtn = new FloatingActionButtonView { StyleId = "fabBtn", AutomationId = "fabButton" };
      fabBtn.SetValue(FloatingActionButtonView.SizeProperty, FloatingActionButtonSize.Normal);
      fabBtn.SetBinding(FloatingActionButtonView.ColorNormalProperty, "FabColor");
      fabBtn.SetValue(FloatingActionButtonView.ColorRippleProperty, CalteviaMobileTheme.FabRippleColor);
      fabBtn.SetValue(FloatingActionButtonView.ImageNameProperty, "icon_change_status.png");
      fabBtn.SetBinding(VisualElement.IsVisibleProperty, "IsNotFinished");

      var fabContainer = new ContentView { Content = fabBtn };
      fabContainer.SetBinding(VisualElement.IsVisibleProperty, "IsNotFinished");

      var xFactor = (double)FindResource("MainNavigationXFactor");
      var yFactor = (double)FindResource("MainNavigationYFactor");

      var layout = new RelativeLayout();
      layout.Children.Add(contentView,
        widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
        heightConstraint: Constraint.RelativeToParent(parent => parent.Height));
      layout.Children.Add(fabContainer,
        Constraint.RelativeToParent(parent => parent.Width * xFactor - 85),
        Constraint.RelativeToParent(parent => parent.Height * yFactor - 85));

      Content = layout;
    }

    /// <summary>
    /// One object: its name and a box for its done mark, usable while the task's status can change.
    /// </summary>
    private View CreateTaskItemView()
    {
      var name = new Label { Style = GetStyle("FieldValue"), HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };
      name.SetBinding(Label.TextProperty, "Name");
      var done = new CheckBox();
      done.SetBinding(CheckBox.IsCheckedProperty, "Finished");
      done.SetBinding(CheckBox.CommandProperty, "SetDone");
      // Each row's context is its item, so the page is used as the source to reach the page
      // model's CanChangeStatus.
      done.SetBinding(IsEnabledProperty, new Binding("BindingContext.CanChangeStatus", source: this));
      return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { name, done } };
    }

    private View CreateDescriptionView()
    {
      var label = new Label { Style = GetStyle("FieldValue") };
      // The path "." binds the whole item, so each description shows as its own text.
      label.SetBinding(Label.TextProperty, ".");
      return label;
    }

    private Label CreateFieldTitle(string textKey, string automationId)
    {
      return new Label { Text = Translate(textKey), Style = GetStyle("FieldTitle"), AutomationId = automationId };
    }

    private Label CreateFieldValue(BindingBase binding, string automationId)
    {
      var label = new Label { Style = GetStyle("FieldValue"), AutomationId = automationId };
      label.SetBinding(Label.TextProperty, binding);
      return label;
    }

    private Label CreateNoItemsLabel(string hasItemsPath, string textKey)
    {
      var label = new Label { Style = GetStyle("NoItemsFoundLabel"), Text = Translate(textKey), AutomationId = textKey };
      // The label shows only when the given flag is false. "Negate" is not in the page's
      // resources, so it comes from the application.
      label.SetBinding(VisualElement.IsVisibleProperty, new Binding(hasItemsPath, converter: (IValueConverter)FindResource("Negate")));
      return label;
    }

    private object FindResource(string key)
    {
      object value;
      // Page-level resources win, and application resources are the fallback.
      if (Resources != null && Resources.TryGetValue(key, out value))
        return value;
      return Application.Current.Resources[key];
    }

    private Style GetStyle(string key)
    {
      return (Style)FindResource(key);
    }

    private static string Translate(string key)
    {
      return (string)new TranslateExtension { Text = key }.ProvideValue(null);
    }
  }
}
