/*
 * Defines a page and its page model for creating a long-term planning action on a coded object.
 * Init takes a CreateKPPActionPageVM, copies its object and optional audit point, then loads
 * settings that fill the available reasons, the reasons-required flag and the default account.
 * Picking a reason moves it from AvailableReasons into SelectedReasons as a clickable item whose
 * callback moves it back, and each move replaces AvailableReasons with a new sorted collection.
 * Save runs CreateAction, which checks name, cost, year, class and reasons in that order, stopping
 * with a toast at the first failure, then creates the action, queues a refresh and pops.
 */
using Caltevia.Manager.Mobile.Model;
using System;
using System.Reactive;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Extensions;

namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    public partial class CreateKPPActionPage
    {
        protected override void OnAppearing()
        {
            // AvailableReasons is replaced, not mutated, on every selection change, so the picker
            // is bound to the property and follows each new collection.
            reasonPicker.SetBinding(Picker.ItemsSourceProperty, nameof(CreateKPPActionPageModel.AvailableReasons));
            base.OnAppearing();
        }

        /// <summary>
        /// Builds the row template for a selected reason: a horizontal layout whose tap runs the
        /// item's Clicked command, a label showing its Name, and an icon. Both paths are string
        /// bindings against each item's binding context, so renaming those members on the item type
        /// breaks the row without a compile error.
        /// </summary>
        DataTemplate CreateSelectedReasonTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 12, 0, 12),
                    Spacing = 8
                };

                // The recognizer sits on the whole layout, so tapping anywhere on the row, label
                // or icon, fires the bound command.
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "Clicked");
                layout.GestureRecognizers.Add(tap);

                var label = new Label
                {
                    Style = FindStyle("ClickableFieldValue"),
                    VerticalOptions = LayoutOptions.Center,
                    AutomationId = "LTPActionReasonValue"
                };
                label.SetBinding(Label.TextProperty, "Name");
                layout.Children.Add(label);

                // The image resource extension is called by hand with a null service provider to
                // turn an embedded resource name into an ImageSource in code.
                var image = new Image
                {
                    HeightRequest = 16,
                    Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "Caltevia.Manager.Mobile.Forms.Images.icon_kpp_no.png" }).ProvideValue(null)
                };
                layout.Children.Add(image);

                return layout;
            });
        }

        /// <summary>
        /// Searches page resources first, then application resources. A page entry with the key
        /// wins even when it is not a Style, and then null comes back without the application being
        /// checked. A null result leaves the label with its default look.
        /// </summary>
        Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object pageStyle))
            {
                return pageStyle as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appStyle))
            {
                return appStyle as Style;
            }

            return null;
        }
    }

    public class CreateKPPActionPageModel : ApplicationPageModel
    {
        LongTermPlanSettings settings;
        /// <summary>
        /// SettingsAvailable and CostEstimateString are computed from settings, so the setter
        /// raises change notifications for them too.
        /// </summary>
        public LongTermPlanSettings Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                RaisePropertyChanged(nameof(Settings));
                RaisePropertyChanged(nameof(SettingsAvailable));
                RaisePropertyChanged(nameof(CostEstimateString));
            }
        }

        public bool SettingsAvailable
        {
            get { return Settings != null; }
        }

        CodedObjectVM codedObject;
        public CodedObjectVM CodedObject
        {
            get { return codedObject; }
            set
            {
                codedObject = value;
                RaisePropertyChanged(nameof(CodedObject));
            }
        }

        NameIdObject selectedClass;
        /// <summary>
        /// SelectedClassName is derived, so it is notified alongside.
        /// </summary>
        public NameIdObject SelectedClass
        {
            get { return selectedClass; }
            set
            {
                selectedClass = value;
                RaisePropertyChanged(nameof(SelectedClass));
                RaisePropertyChanged(nameof(SelectedClassName));
            }
        }

        NameIdObject selectedAccount;
        public NameIdObject SelectedAccount
        {
            get { return selectedAccount; }
            set
            {
                selectedAccount = value;
                RaisePropertyChanged(nameof(SelectedAccount));
                RaisePropertyChanged(nameof(SelectedAccountName));
            }
        }

        NameIdObject selectedReason;
        public NameIdObject SelectedReason
        {
            get { return selectedReason; }
            set
            {
                selectedReason = value;
                RaisePropertyChanged(nameof(SelectedReason));
            }
        }

        bool isReasonsRequired;
        /// <summary>
        /// Skips notification when the value is unchanged.
        /// </summary>
        public bool IsReasonsRequired
        {
            get { return isReasonsRequired; }
            set
            {
                if (value == isReasonsRequired) return;

                isReasonsRequired = value;
                RaisePropertyChanged(nameof(IsReasonsRequired));
            }
        }

        ObservableCollection<NameIdObject> availableReasons = new ObservableCollection<NameIdObject>();
        /// <summary>
        /// The private setter is used by RemoveAvailableReason and AddAvailableReason to swap in a
        /// new collection; InitFromSettings adds to the existing instance instead.
        /// </summary>
        public ObservableCollection<NameIdObject> AvailableReasons
        {
            get { return availableReasons; }
            private set
            {
                availableReasons = value;
                RaisePropertyChanged(nameof(AvailableReasons));
            }
        }

        public string SelectedClassName { get { return SelectedClass?.Name?.Trim(); } }
        public string SelectedAccountName { get { return SelectedAccount?.Name?.Trim(); } }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CostEstimate { get; set; }
        /// <summary>
        /// The " *" is appended to the localized format string before formatting. The currency
        /// comes from settings, or from the selected culture's symbol while settings are null, and
        /// passes through ConvertToCurrencySymbol.
        /// </summary>
        public string CostEstimateString
        {
            get
            {
                return string.Format(R("LongTermPlanAction_Create_CostEstimate") + " *", (settings?.UsedCurrencyCode ?? App.CurrentApp.SelectedCulture.NumberFormat.CurrencySymbol).ConvertToCurrencySymbol());
            }
        }
        public AuditPointIdentifier AuditPoint { get; set; }
        public bool AuditPointHasValue { get; set; }
        string scheduledYear;
        /// <summary>
        /// Kept as the text picked from the action sheet; it is parsed to an int only in
        /// CreateAction.
        /// </summary>
        public string ScheduledYear
        {
            get
            {
                return scheduledYear;
            }
            set
            {
                if (scheduledYear != value)
                {
                    scheduledYear = value;
                    RaisePropertyChanged(nameof(ScheduledYear));
                }
            }
        }

        public ICommand Close { get; set; }
        public ICommand Save { get; set; }

        /// <summary>
        /// Get-only so the bound list keeps one instance; each item carries RemoveReason as its
        /// callback.
        /// </summary>
        public ObservableCollection<ClickableNameIdObject> SelectedReasons { get; } = new ObservableCollection<ClickableNameIdObject>();

        /// <summary>
        /// Close pops without saving; Save runs CreateAction, which pops itself only after a
        /// successful create.
        /// </summary>
        public CreateKPPActionPageModel(LocalRepository repo) : base(repo)
        {
            Close = new GMAsyncCommand(async () =>
            {
                await CoreMethods.PopPageModel(false, true);
            });

            Save = new GMAsyncCommand(async () =>
            {
                await CreateAction();
            });
        }

        /// <summary>
        /// The local named SelectedReason shadows the property, which this method leaves unchanged.
        /// A reason whose Id is already selected is ignored, so choosing Id 5 twice adds it once.
        /// </summary>
        public void OnReasonSelected(object selectedItem)
        {
            var SelectedReason = selectedItem as NameIdObject;
            if (SelectedReasons.Any(n => n.Id == SelectedReason.Id)) return;

            SelectedReasons.Add(new ClickableNameIdObject(SelectedReason, RemoveReason));
            RemoveAvailableReason(SelectedReason);
        }
        /// <summary>
        /// Invoked through the callback given to ClickableNameIdObject, so tapping a selected row
        /// returns it to the picker list.
        /// </summary>
        void RemoveReason(ClickableNameIdObject objectToRemove)
        {
            SelectedReasons.Remove(objectToRemove);
            AddAvailableReason(objectToRemove);
        }

        // Rendering AvailableReasons seems costly, so a new ObservableCollection is created for each change.
        // AvailableReasons are used only as placeholder for onscreenSelectedReasons.
        void RemoveAvailableReason(NameIdObject itemToRemove)
        {
            // Filters by Id and sorts by Name into a new collection; assigning it raises
            // PropertyChanged so the page's property binding picks up the new list.
            AvailableReasons = new ObservableCollection<NameIdObject>(AvailableReasons.Where(nio => nio.Id != itemToRemove.Id).OrderBy(nio => nio.Name));
        }
        void AddAvailableReason(ClickableNameIdObject itemToAdd)
        {
            // The returned item is rebuilt as a plain NameIdObject from Name and Id, merged with
            // Union under NameIdObject's own equality, then sorted by Name: returning B to {A, C}
            // gives {A, B, C}.
            AvailableReasons = new ObservableCollection<NameIdObject>(AvailableReasons.Union(new NameIdObject[] { new NameIdObject() { Name = itemToAdd.Name, Id = itemToAdd.Id } }).OrderBy(nio => nio.Name));
        }

        /// <summary>
        /// initData must be a CreateKPPActionPageVM. AuditPointHasValue turns true only when an
        /// audit point was passed. When GetData yields null, InitFromSettings is skipped and
        /// SettingsAvailable stays false.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            var initDataVm = initData as CreateKPPActionPageVM;

            CodedObject = initDataVm.CodedObject;
            if (initDataVm.AuditPoint != null)
            {
                AuditPoint = initDataVm.AuditPoint;
                AuditPointHasValue = true;
            }

            Settings = await GetData<LongTermPlanSettings>(_ => repo.GetLongTermPlanSettings(CodedObject.CustomerId), null, "LongTermPlanAction_Create_SettingsNotAvailable");
            if (Settings != null)
            {
                InitFromSettings(Settings);
            }
        }

        /// <summary>
        /// Reasons are appended in settings order without sorting; the list is sorted only after
        /// the first move. The default account is chosen only if its Id matches one of the listed
        /// accounts.
        /// </summary>
        void InitFromSettings(LongTermPlanSettings settings)
        {
            IsReasonsRequired = settings.IsReasonsRequired;

            foreach (var reason in settings.Reasons)
            {
                AvailableReasons.Add(reason);
            }

            if (settings.DefaultAccountId != null && settings.Accounts.Any(acc => acc.Id == settings.DefaultAccountId))
            {
                SelectedAccount = settings.Accounts.First(acc => acc.Id == settings.DefaultAccountId);
            }
        }

        /// <summary>
        /// Base handling runs first, then the visit is logged for the current object under the
        /// long-term planning process.
        /// </summary>
        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            UsageLogging.LogDetailPage(CodedObject, Process.LongtermPlanning, CurrentPage);
        }

        /// <summary>
        /// The getter builds a new command on each read. The options run from the current year
        /// through the 49 following years, so year Y gives Y to Y+49.
        /// </summary>
        public GMAsyncCommand SelectScheduledYear
        {
            get
            {
                return new GMAsyncCommand(async () =>
                {
                    int currentYear = DateTime.Now.Year;

                    List<string> yearsOption = new List<string>(50);
                    for (int i = 0; i < 50; i++)
                    {
                        yearsOption.Add((i + currentYear).ToString());
                    }

                    var action = await CoreMethods.DisplayActionSheet(R("LongtermPlanAction_Create_SelectScheduledYear"), R("LongTermPlanAction_Create_SelectScheduledYear_Cancel"), null, yearsOption.ToArray());

                    // A null result or the cancel text, compared case-insensitively, leaves
                    // ScheduledYear unchanged.
                    if (action != null && !action.ToString().ToLower().Equals(R("LongTermPlanAction_Create_SelectScheduledYear_Cancel").ToLower()))
                    {
                        ScheduledYear = action;
                    }

                });
            }
        }

        async Task CreateAction()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                toaster.ShowToast(R("LongTermPlanAction_Create_Name_Required"));
                return;
            }

            // decimal.TryParse without a culture uses the current culture's separators, so text
            // such as "1,5" parses differently by culture.
            if (!decimal.TryParse(CostEstimate, out decimal costEstimate))
            {
                toaster.ShowToast(R("LongTermPlanAction_Create_CostEstimate_Required"));
                return;
            }

            if (!int.TryParse(ScheduledYear, out int scheduledYear))
            {
                toaster.ShowToast(R("LongTermPlanAction_Create_ScheduledYear_Required"));
                return;
            }

            if (SelectedClass is null)
            {
                toaster.ShowToast(R("LongTermPlanAction_Create_Class_Required"));
                return;
            }

            // CodedObject supplies customer and object ids; account and audit fields stay null
            // when nothing was chosen or passed.
            var createVm = new LongTermPlanActionCreateModel
            {
                Name = Name,
                Description = Description,
                CostEstimate = costEstimate,

                CustomerId = CodedObject.CustomerId,
                ObjectId = CodedObject.Id,
                ClassId = SelectedClass.Id,
                ScheduledYear = scheduledYear,
                AccountId = SelectedAccount?.Id,

                AuditPointId = AuditPoint?.Id,
                AuditId = AuditPoint?.AuditId,
            };

            // Reason ids are sent only when at least one is selected. With none, the requirement
            // is read from Settings.IsReasonsRequired rather than the IsReasonsRequired property.
            if (SelectedReasons?.Count > 0)
            {
                createVm.ReasonIds = SelectedReasons.Select(r => r.Id).ToArray();
            }
            else if (Settings.IsReasonsRequired)
            {
                toaster.ShowToast(R("LongTermPlanAction_Create_Reason_Required"));
                return;
            }

            // The busy block stays open across the create, the toast, the refresh request and the
            // pop, and is disposed after navigation.
            using (BusyBlock())
            {
                await repo.CreateLongTermPlanningAction(createVm);
                toaster.ShowToast(R("LongTermPlanAction_Create_Success"));

                // Refresh LTP Actions
                QueueRefreshFromPreviousPage();

                // Go back
                await CoreMethods.PopPageModel(false, true);
            }
        }           
    }

    /// <summary>
    /// Carries the init data for the page model; the parameterless constructor lets AuditPoint be
    /// set with an object initializer.
    /// </summary>
    public class CreateKPPActionPageVM
    {
        public CodedObjectVM CodedObject { get; set; }
        public AuditPointIdentifier AuditPoint { get; set; }

        public CreateKPPActionPageVM()
        {

        }

        public CreateKPPActionPageVM(CodedObjectVM codedObject)
        {
            CodedObject = codedObject;
        }
    }
}
