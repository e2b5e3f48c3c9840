/*
 * Drives a page for creating an audit on a coded object. Init takes the coded object from the
 * navigation data, and ViewIsAppearingAsync reads it to load audit settings that fill the template
 * list, the available service areas, the auditor and the default period dates. The user picks a
 * template, which resets the dates, and moves service areas from the available list into removable
 * selected entries and back. Save validates the inputs, sends an AuditCreateModel through the
 * repository, shows a toast, queues a refresh of the previous page and pops this page. Init has to
 * run before the view appears, because the settings query reads CodedObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public class CreatePageModel : ApplicationPageModel
    {
        protected readonly ICurrentUserProvider currentUserProvider;

        public GMAsyncCommand Close { get; set; }
        public GMAsyncCommand Save { get; set; }
        public CodedObjectVM CodedObject { get; set; }
        public BindableCollection<AuditTemplateSimple> AuditTemplates { get; set; } = new BindableCollection<AuditTemplateSimple>();
        public BindableCollection<ServiceAreaSimple> ServiceAreas { get; set; } = new BindableCollection<ServiceAreaSimple>();
        /// <summary>
        /// Set only from the loaded settings, and only when they carry an auditor; CreateNewAudit
        /// reads its UserGuid for the new audit.
        /// </summary>
        public Auditor auditor;

        /// <summary>
        /// Getter-only, so bindings keep the same instance, while ServiceAreas is replaced on every
        /// change. Each entry carries RemoveServiceArea as its callback.
        /// </summary>
        public BindableCollection<ClickableNameIdObject> SelectedServiceAreas { get; } = new BindableCollection<ClickableNameIdObject>();

        #region properties

        bool isSettingsAvailable;
        public bool IsSettingsAvailable
        {
            get => isSettingsAvailable;
            set
            {
                isSettingsAvailable = value;
                RaisePropertyChanged();
            }
        }

        public AuditTemplateSimple selectedAuditTemplate;
        public AuditTemplateSimple SelectedAuditTemplate 
        {
            get => selectedAuditTemplate;
            set
            {
                selectedAuditTemplate = value;
                // When the binding sets null, the dates stay as they are and only the name is
                // refreshed.
                if (selectedAuditTemplate == null)
                {
                    RaisePropertyChanged(nameof(SelectedAuditTemplateName));
                    return;
                }
                // A template with periods takes the first period's dates. Without periods, the
                // start is now and the end comes from the period type. For example, Monthly
                // started on January 31 ends on the last day of February, because AddMonths clamps
                // to the month's length.
                if (selectedAuditTemplate.AuditPeriods.Count > 0)
                {
                    StartDate = selectedAuditTemplate.AuditPeriods[0].StartDate;
                    EndDate = selectedAuditTemplate.AuditPeriods[0].EndDate;
                }
                else
                {
                    StartDate = DateTime.Now;
                    EndDate = GenerateAuditPeriodEndDate(selectedAuditTemplate.AuditPeriodType);
                }
                RaisePropertyChanged(nameof(SelectedAuditTemplateName));
            }
        }

        private DateTime GenerateAuditPeriodEndDate(AuditPeriodType selectedAuditPeriodType)
        {
            switch (selectedAuditPeriodType)
            {
                case AuditPeriodType.Weekly:
                    return DateTime.Now.AddDays(7);
                case AuditPeriodType.Monthly:
                    return DateTime.Now.AddMonths(1);
                case AuditPeriodType.Yearly:
                    return DateTime.Now.AddYears(1);
                // Any other period type gets the same one-week span as Weekly.
                default: 
                    return DateTime.Now.AddDays(7);
            }
        }

        public string SelectedAuditTemplateName
        {
            get => SelectedAuditTemplate?.Name;
        }


        public ServiceAreaSimple selectedServiceArea;
        public ServiceAreaSimple SelectedServiceArea
        {
            get => selectedServiceArea;
            set {
                selectedServiceArea = value;
                RaisePropertyChanged(nameof(SelectedServiceAreaName));
            }
        }

        public string SelectedServiceAreaName => SelectedServiceArea?.Name;
        /// <summary>
        /// Expects a ServiceAreaSimple. The local SelectedServiceArea shadows the property and
        /// leaves it untouched. An area whose Id is already selected is ignored, so each Id appears
        /// at most once.
        /// </summary>
        public void OnServiceAreaSelected(object selectedItem)
        {
            var selectedObject = ((ServiceAreaSimple)selectedItem);
            var SelectedServiceArea = new NameIdObject { Id = selectedObject.Id, Name = selectedObject.Name };
            if (SelectedServiceAreas.Any(sa => sa.Id == SelectedServiceArea.Id))
            {
                return;
            }
            
            // Passing RemoveServiceArea lets the entry send itself back to the available list when
            // it is clicked.
            SelectedServiceAreas.Add(new ClickableNameIdObject(SelectedServiceArea, RemoveServiceArea));
            RemoveAvailableServiceArea(SelectedServiceArea);
        }

        private void RemoveServiceArea(ClickableNameIdObject objectToRemove)
        {
            SelectedServiceAreas.Remove(objectToRemove);
            AddAvailableServiceArea(objectToRemove);
        }

        private void RemoveAvailableServiceArea(NameIdObject itemToRemove)
        {
            // Builds a filtered copy sorted by name. For example, available B(2), A(1), C(3) with
            // Id 2 picked becomes A, C.
            var newServiceAreaCollection = ServiceAreas.Where(nio => nio.Id != itemToRemove.Id).OrderBy(nio => nio.Name).ToList();
            // The ServiceAreas setter raises nothing, so the explicit RaisePropertyChanged below
            // is what makes the UI pick up the new collection.
            ServiceAreas = new BindableCollection<ServiceAreaSimple>();
            foreach (var serviceArea in newServiceAreaCollection)
            {
                ServiceAreas.Add(new ServiceAreaSimple { Id = serviceArea.Id, Name = serviceArea.Name });
            }
            RaisePropertyChanged(nameof(ServiceAreas));
        }

        private void AddAvailableServiceArea(ClickableNameIdObject itemToAdd)
        {
            // The returned area is appended and then the whole list is re-sorted by name, so it
            // lands back in alphabetical position.
            ServiceAreas.Add(new ServiceAreaSimple { Name = itemToAdd.Name, Id = itemToAdd.Id });
            var sortedServiceAreas = ServiceAreas.OrderBy(sa => sa.Name).ToList();
            ServiceAreas = new BindableCollection<ServiceAreaSimple>();
            ServiceAreas.AddRange(sortedServiceAreas);
            RaisePropertyChanged(nameof(ServiceAreas));
        }

        public DateTime startDate;
        public DateTime StartDate
        {
            get => startDate;
            set
            {
                startDate = value;
                RaisePropertyChanged();
            }
        }

        public DateTime endDate;
        public DateTime EndDate
        {
            get => endDate;
            set
            {
                endDate = value;
                RaisePropertyChanged();
            }
        }

        public Auditor Auditor
        {
            get => auditor;
            set
            {
                auditor = value;
                RaisePropertyChanged(nameof(AuditorDisplayName));
            }
        }

        public string AuditorDisplayName
        {
            get
            {
                // Without an auditor the display is empty; otherwise it is first and last name
                // joined by one space.
                if (Auditor == null) return string.Empty;
                return Auditor.FirstName + " " + Auditor.LastName;
            }
        }

        #endregion

        public CreatePageModel(LocalRepository repo, ICurrentUserProvider currentUserProvider) : base(repo)
        {
            // Close pops without saving, with the same PopPageModel arguments that a successful
            // save uses.
            Close = new GMAsyncCommand(async () => { await CoreMethods.PopPageModel(false, true); });
            Save = new GMAsyncCommand(async () => { await CreateNewAudit(); });

            this.currentUserProvider = currentUserProvider;
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            // Expects initData to be a CreateAuditActionPageVM and keeps only its CodedObject.
            var createAuditPageModel = initData as CreateAuditActionPageVM;
            CodedObject = createAuditPageModel.CodedObject;
        }

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            // A null result means the settings could not be loaded. The page then stays without
            // templates or service areas and shows the same resource text as a toast.
            var settings = await GetData(_ => repo.GetAuditSettings(CodedObject.Id, CodedObject.CustomerId), getFailedResourceKey: "Audit_Create_SettingsNotAvailable");
            IsSettingsAvailable = settings != null;
            if (IsSettingsAvailable)
            {
                InitializeSettings(settings);
            }
            else
            {
                toaster.ShowToast(R("Audit_Create_SettingsNotAvailable"));
            }
            // Usage is logged whether or not settings were found.
            UsageLogging.LogDetailPage(CodedObject, Process.Audits, CurrentPage);
        }

        private void InitializeSettings(AuditSettings settings)
        {
            UpdateSettings(settings);
        }

        private void UpdateSettings(AuditSettings settings)
        {
            // Default dates come from the first template's first period. Without such a period
            // they span the current calendar year, from January 1 of year Y to January 1 of Y+1.
            // No template is preselected here, so the user still has to pick one.
            if (settings.AuditTemplates.Any()) {
                AuditTemplates.AddRange(settings.AuditTemplates);
                var yearStart = new DateTime(DateTime.Now.Year, 1, 1);
                var yearEnd = yearStart.AddYears(1);
                if (settings.AuditTemplates.FirstOrDefault().AuditPeriods.Any())
                {
                    var newStart = settings.AuditTemplates.FirstOrDefault().AuditPeriods.FirstOrDefault().StartDate;
                    var newEnd = settings.AuditTemplates.FirstOrDefault().AuditPeriods.FirstOrDefault().EndDate;
                    StartDate = newStart;
                    EndDate = newEnd;
                    
                }
                else
                {
                    StartDate = yearStart;
                    EndDate = yearEnd;
                }
                
            }
            // The service areas and the auditor are loaded only when the settings carry an
            // auditor.
            if (settings.Auditor != null)
            {
				ServiceAreas.AddRange(settings.ServiceAreas);
                Auditor = settings.Auditor;
			}
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, so only one toast is shown per
		/// attempt.
		/// </summary>
		public bool ValidateInputs()
		{
			if (SelectedAuditTemplate == null)
			{
				toaster.ShowToast(R("Audit_Create_AuditTemplateRequired"));
				return false;
			}

            if (SelectedServiceAreas.Count <= 0)
            {
                toaster.ShowToast(R("Audit_Create_ServiceAreaRequired"));
				return false;
			}
            return true;
		}

		private async Task CreateNewAudit()
		{
			if (ValidateInputs())
			{
				// The busy block covers the repository call, the toast and the pop. It is released
				// when the using scope exits, including when the call throws.
				using (BusyBlock())
				{
                    // Ids are sent in the order the areas were selected.
                    List<long> selectedServiceAreaIds = new List<long>(); 
                    foreach (var sa in SelectedServiceAreas)
                    {
                        selectedServiceAreaIds.Add(sa.Id);
                    }

                    await repo.CreateAudit(new AuditCreateModel { ObjectId = CodedObject.Id, AuditTemplateId = SelectedAuditTemplate.Id, 
                        AuditorGuid = Auditor.UserGuid, AuditPeriod = new AuditPeriod{StartDate = StartDate, EndDate = EndDate}, 
                        SelectedServiceAreaIds = selectedServiceAreaIds, CustomerId = CodedObject.CustomerId});
                    toaster.ShowToast(R("Audit_Create_AuditCreated"));
                    // Queued before popping, so the previous page reloads and shows the new audit
                    // when it reappears.
                    QueueRefreshFromPreviousPage();

                    await CoreMethods.PopPageModel(false, true);
				}
			}
		}
	}
}
