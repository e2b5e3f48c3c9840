/*
 * Builds the audit point page in code as one scroll view whose labels, switches, option rows,
 * images, note and tasks bind to binding-context property paths.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Pages.Shared;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public partial class AuditPointPage : CalteviaContentPage
    {
        ScrollView scroll;
        AuditPointPage AuditPointPageRoot;

        public AuditPointPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            StackLayout pageContent = new StackLayout();
            ScrollView scrollView = new ScrollView();
            StackLayout mainContent = new StackLayout();

            AuditPointPageRoot = this;
            scroll = scrollView;

            ResourceDictionary resources = new ResourceDictionary();
            Resources = resources;

            resources.Add("AuditPointBackgroundColor", new AuditPointAnswerBackgroundColorConverter());
            resources.Add("AuditPointTextColor", new AuditPointAnswerTextColorConverter());

            ServiceRequestRowTemplateLoader pppLoader = new ServiceRequestRowTemplateLoader { root = this };
            DataTemplate pppTemplate = new DataTemplate(pppLoader.LoadDataTemplate);
            pppLoader.parentValues = new object[] { pppTemplate, resources, this };
            resources.Add("pppTemplate", pppTemplate);

            LongTermPlanningRowTemplateLoader kppLoader = new LongTermPlanningRowTemplateLoader { root = this };
            DataTemplate kppTemplate = new DataTemplate(kppLoader.LoadDataTemplate);
            kppLoader.parentValues = new object[] { kppTemplate, resources, this };
            resources.Add("kppTemplate", kppTemplate);

            CodedObjectTaskVMTemplateSelector taskDataTemplateSelector = new CodedObjectTaskVMTemplateSelector
            {
                ServiceRequestTemplate = (DataTemplate)FindResource("pppTemplate"),
                LongTermPlanningTemplate = (DataTemplate)FindResource("kppTemplate")
            };

            resources.Add("taskDataTemplateSelector", taskDataTemplateSelector);

            Title = Translated("AuditPointPage_Title");

            ToolbarItem addItem = new ToolbarItem()
            {
                Priority = 0,
                Order = ToolbarItemOrder.Primary,
                IconImageSource = ImageSource.FromFile("icon_plus.png"),
            };
            addItem.SetBinding(MenuItem.CommandProperty, "CreateActionsheet");
            ToolbarItems.Add(addItem);

            mainContent.Orientation = StackOrientation.Vertical;
            mainContent.Margin = new Thickness(0);
            mainContent.Padding = new Thickness(0, 0, 0, 80);

            /**
              * Sub title bar.
              */
            Grid subTitleBar = new Grid()
            {
                Style = (Style)FindResource("PageSubTitleBar"),
            };

            Label nameLbl = new Label()
            {
                Style = (Style)FindResource("PageSubTitleBarLabel"),
                AutomationId = "PageSubTitleBarLabel",
            };
            nameLbl.SetBinding(Label.TextProperty, "Audit.CodedObjectName");
            subTitleBar.Children.Add(nameLbl);

            ActivityIndicator activityIndicator = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 24,
                Margin = new Thickness(0, 0, 16, 0),
                AutomationId = "ActivityIndicator",
            };
            activityIndicator.SetBinding(IsVisibleProperty, "IsRefreshing");
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsRefreshing");
            subTitleBar.Children.Add(activityIndicator);

            mainContent.Children.Add(subTitleBar);

            /**
              * Audit point name.
              */
            StackLayout nameContent = new StackLayout()
            {
                Style = (Style)FindResource("MainContent"),
            };

            StackLayout nameInner = new StackLayout()
            {
                Style = (Style)FindResource("MainContentInner"),
            };

            Label auditPointName = new Label()
            {
                Style = (Style)FindResource("FieldCollectionTitle"),
                FontSize = 16,
                AutomationId = "MainContent_Auditpoint_Name",
            };
            auditPointName.SetBinding(Label.TextProperty, "AuditPoint.Name");
            nameInner.Children.Add(auditPointName);

            nameContent.Children.Add(nameInner);
            mainContent.Children.Add(nameContent);
            mainContent.Children.Add(new SeparatorView());

            /**
              * In use and serious deficiency switches.
              */
            StackLayout switchContent = new StackLayout()
            {
                Style = (Style)FindResource("MainContent"),
            };

            StackLayout nameLayout = new StackLayout()
            {
                Style = (Style)FindResource("MainContentInner"),
                Spacing = 0d,
            };

            StackLayout orientationLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0, 4, 0, 4),
            };

            Label nameTextLabel = new Label()
            {
                Text = Translated("AuditPointPage_IsInUse"),
                Style = (Style)FindResource("FieldValue"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                AutomationId = "AuditPointPage_IsInUse",
            };

            orientationLayout.Children.Add(nameTextLabel);

            ContentView notInUseContentView = new ContentView();
            TapGestureRecognizer notInUseTap = new TapGestureRecognizer()
            {
                AutomationId = "AuditPoint_IsNotInUse",
            };
            notInUseTap.SetBinding(TapGestureRecognizer.CommandProperty, "IsNotInUseToggled");
            notInUseContentView.GestureRecognizers.Add(notInUseTap);

            Switch notInUseSwitch = new Switch()
            {
                HorizontalOptions = LayoutOptions.End,
                InputTransparent = true,
            };

            notInUseSwitch.SetBinding(Switch.IsToggledProperty, "AuditPoint.IsNotInUse");
            notInUseContentView.Content = notInUseSwitch;

            orientationLayout.Children.Add(notInUseContentView);

            nameLayout.Children.Add(orientationLayout);

            StackLayout seriousDeficiencyLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0, 4, 0, 4),
            };

            Label seriousDeficiencyTextLabel = new Label()
            {
                Text = Translated("AuditPointPage_SeriousDeficiency"),
                Style = (Style)FindResource("FieldValue"),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                AutomationId = "AuditPointPage_SeriousDeficiency",
            };

            seriousDeficiencyLayout.Children.Add(seriousDeficiencyTextLabel);

            ContentView seriousDeficiencyContentView = new ContentView();
            seriousDeficiencyContentView.SetBinding(IsEnabledProperty,
                new Binding("AuditPoint.IsNotInUse", converter: (IValueConverter)FindResource("Negate")));

            TapGestureRecognizer seriousDeficiencyTap = new TapGestureRecognizer()
            {
                AutomationId = "HasSeriousDeficiencyToggled",
            };
            seriousDeficiencyTap.SetBinding(TapGestureRecognizer.CommandProperty, "HasSeriousDeficiencyToggled");
            seriousDeficiencyContentView.GestureRecognizers.Add(seriousDeficiencyTap);

            Switch seriousDeficiencySwitch = new Switch()
            {
                HorizontalOptions = LayoutOptions.End,
                InputTransparent = true,
            };
            seriousDeficiencySwitch.SetBinding(IsEnabledProperty,
                new Binding("AuditPoint.IsNotInUse", converter: (IValueConverter)FindResource("Negate")));

            seriousDeficiencySwitch.SetBinding(Switch.IsToggledProperty, "AuditPoint.HasSeriousDeficiency");

            seriousDeficiencyContentView.Content = seriousDeficiencySwitch;

            seriousDeficiencyLayout.Children.Add(seriousDeficiencyContentView);

            nameLayout.Children.Add(seriousDeficiencyLayout);

            switchContent.Children.Add(nameLayout);
            mainContent.Children.Add(switchContent);

            /**
              * Answer block.
              */
            StackLayout questionLayout = new StackLayout()
            {
                Style = (Style)FindResource("MainContentInner"),
                Spacing = 0d,
            };

            StackLayout answerLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0, 4, 0, 4),
            };

            Label answerTextLabel = new Label()
            {
                Text = Translated("AuditPointPage_Answer"),
                Style = (Style)FindResource("FieldTitle"),
                HorizontalOptions = LayoutOptions.Start,
                AutomationId = "AuditPointPage_Answer",
            };

            answerLayout.Children.Add(answerTextLabel);

            Label answerValue = new Label()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)FindResource("FieldTitle"),
                AutomationId = "UpdatedAtText"
            };
            answerValue.SetBinding(Label.TextProperty, "AuditPoint.UpdatedAtText");

            answerLayout.Children.Add(answerValue);

            questionLayout.Children.Add(answerLayout);

            mainContent.Children.Add(questionLayout);
            mainContent.Children.Add(new SeparatorView());

            RepeaterView optionItems = new RepeaterView()
            {
                Margin = new Thickness(0, 0, 0, 0),
            };
            optionItems.SetBinding(RepeaterView.ItemsSourceProperty, "AuditPoint.Options");

            OptionRowTemplateLoader optionLoader = new OptionRowTemplateLoader { root = this };
            DataTemplate optionTemplate = new DataTemplate(optionLoader.LoadDataTemplate);
            optionLoader.parentValues = new object[] { optionTemplate, optionItems, mainContent, scrollView, pageContent, this };
            optionItems.SetValue(RepeaterView.ItemTemplateProperty, optionTemplate);

            mainContent.Children.Add(optionItems);

            /**
              * Images block.
              */
            StackLayout documentFileContent = new StackLayout()
            {
                Style = (Style)FindResource("MainContentInner"),
            };

            DocumentFileListView documentFiles = new DocumentFileListView();
            documentFiles.SetBinding(BindingContextProperty, "Images");
            documentFiles.AddButtonImage = (ImageSource)((IMarkupExtension)new ImageResourceExtension
            {
                Source = "Caltevia.Manager.Mobile.Forms.Images.camera.png"
            }).ProvideValue(null);
            documentFiles.AddButtonText = Translated("AuditPointPage_AddPhoto");
            documentFiles.RemoveButtonText = Translated("AuditPointPage_Images_Delete");
            documentFileContent.Children.Add(documentFiles);

            mainContent.Children.Add(documentFileContent);

            SeparatorView filesSeparator = new SeparatorView()
            {
                Margin = new Thickness(0, 8, 0, 0),
            };
            filesSeparator.SetBinding(IsVisibleProperty, "Images.HasDocumentFiles");
            mainContent.Children.Add(filesSeparator);

            /**
              * Create comment block start.
              */
            StackLayout createStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Margin = new Thickness(0, 8, 16, 0),
            };

            TapGestureRecognizer noteTap = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
            };
            noteTap.SetBinding(TapGestureRecognizer.CommandProperty, "StartSettingNote");
            createStackLayout.GestureRecognizers.Add(noteTap);

            Label createLabel = new Label()
            {
                Text = Translated("AuditPointPage_AddNote"),
                Style = (Style)FindResource("LargeLinkLabel"),
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 16, 0, 16),
                AutomationId = "AuditPointPage_AddNote",
            };
            createLabel.SetBinding(IsVisibleProperty,
                new Binding("AuditPoint.Note", converter: (IValueConverter)FindResource("IsStringNullOrEmpty")));
            createStackLayout.Children.Add(createLabel);

            Label editLabel = new Label()
            {
                Text = Translated("AuditPointPage_EditNote"),
                Style = (Style)FindResource("LargeLinkLabel"),
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 16, 0, 16),
                AutomationId = "AuditPointPage_EditNote",
            };
            editLabel.SetBinding(IsVisibleProperty,
                new Binding("AuditPoint.Note", converter: (IValueConverter)FindResource("IsStringNullOrEmpty"), converterParameter: "negate"));
            createStackLayout.Children.Add(editLabel);

            mainContent.Children.Add(createStackLayout);
            /**
              * Create comment block end.
              */


            /**
              *  Note block start.
              */
            MaterialFrame noteFrame = new MaterialFrame()
            {
                Style = (Style)FindResource("CommentStyleMaterial"),
            };
            noteFrame.SetBinding(IsVisibleProperty,
                new Binding("AuditPoint.Note", converter: (IValueConverter)FindResource("IsStringNullOrEmpty"), converterParameter: "negate"));

            StackLayout noteStackLayout = new StackLayout();

            Label noteTitleLabel = new Label()
            {
                Text = Translated("AuditPointPage_NoteTitle"),
                Style = (Style)FindResource("CommentTitle"),
                AutomationId = "AuditPointPage_NoteTitle",
            };
            noteStackLayout.Children.Add(noteTitleLabel);

            Label noteLabel = new Label()
            {
                Style = (Style)FindResource("CommentText"),
                AutomationId = "AuditPointNote",
            };
            noteLabel.SetBinding(Label.TextProperty, "AuditPoint.Note");

            noteStackLayout.Children.Add(noteLabel);
            noteFrame.Content = noteStackLayout;

            mainContent.Children.Add(noteFrame);

            mainContent.Children.Add(new SeparatorView()
            {
                Margin = new Thickness(0, 8, 0, 0),
            });
            /**
              *  Note block end.
              */

            /**
              *  Tasks block start.
              */
            StackLayout tasksContent = new StackLayout()
            {
                Style = (Style)FindResource("MainContent"),
            };

            StackLayout tasksInner = new StackLayout()
            {
                Style = (Style)FindResource("MainContentInner"),
            };

            Label tasksTitleLabel = new Label()
            {
                Text = Translated("AuditPointPage_TasksTitle"),
                Style = (Style)FindResource("FieldCollectionTitle"),
                FontSize = 16,
                AutomationId = "AuditPointPage_TasksTitle",
            };
            tasksInner.Children.Add(tasksTitleLabel);

            Label noTasksLabel = new Label()
            {
                Text = Translated("AuditPointPage_NoTasks"),
                Style = (Style)FindResource("SubText"),
                AutomationId = "AuditPointPage_NoTasks",
            };
            noTasksLabel.SetBinding(IsVisibleProperty, "NoTasksTitleVisibility");
            tasksInner.Children.Add(noTasksLabel);

            ActivityIndicator tasksLoadingIndicator = new ActivityIndicator()
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 24,
                Margin = new Thickness(0, 0, 16, 0),
            };
            tasksLoadingIndicator.SetBinding(IsVisibleProperty, "TasksLoading");
            tasksLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "TasksLoading");
            tasksInner.Children.Add(tasksLoadingIndicator);

            tasksContent.Children.Add(tasksInner);
            mainContent.Children.Add(tasksContent);

            RepeaterView taskList = new RepeaterView();
            taskList.SetBinding(RepeaterView.ItemsSourceProperty, "Tasks");
            taskList.SetBinding(IsVisibleProperty, "ShowTasks");
            taskList.SetBinding(IsEnabledProperty, "CanNavigateToTasks");
            taskList.ItemTemplate = (DataTemplate)FindResource("taskDataTemplateSelector");

            mainContent.Children.Add(taskList);
            /**
              *  Tasks block end.
              */

            scrollView.Content = mainContent;
            pageContent.Children.Add(scrollView);
            Content = pageContent;
        }

        string Translated(string key)
        {
            // Resolves a translation key through TranslateExtension with a null service provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
