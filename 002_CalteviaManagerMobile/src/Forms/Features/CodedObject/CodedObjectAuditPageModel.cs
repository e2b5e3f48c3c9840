/*
 * Backs a page that lists audits for one coded object, filtered by a task status the user picks.
 * Audits come from the repository through the base GetData helper, or from its cache. They are
 * turned into list items stamped with the coded object's name, customer and id, and they replace
 * the contents of AuditData. After each load NoTasksFound is recomputed from AuditData's count,
 * and LoadedAndNoAuditsFound pairs it with IsRefreshing, so it stays false while a refresh runs.
 * Changing the filter recolours the action button before reloading.
 */
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    public class CodedObjectAuditPageModel : CodedObjectPageModel
    {
        public BindableCollection<AuditListItemVM> AuditData { get; } = new BindableCollection<AuditListItemVM>();

        private Color fabColor;
        /// <summary>
        /// Starts as InProgress and is passed both to the repository query and to GetAudits on the
        /// result, so it must hold the wanted status before any load.
        /// </summary>
        private TaskStatus activeFilter;

        public CodedObjectAuditPageModel(LocalRepository repo) : base(repo)
        {
            // Set through the property so bindings see the starting filter, and set before
            // UpdateFabColor, which reads it.
            ActiveFilter = TaskStatus.InProgress;
            UpdateFabColor();
        }

        private bool noTasksFound;
        public bool NoTasksFound
        {
            get { return noTasksFound; }
            set
            {
                noTasksFound = value;
                RaisePropertyChanged(nameof(NoTasksFound));
                // LoadedAndNoAuditsFound is computed from this flag and IsRefreshing, so its
                // change has to be raised here and wherever IsRefreshing changes.
                RaisePropertyChanged(nameof(LoadedAndNoAuditsFound));
            }
        }

        public TaskStatus ActiveFilter
        {
            get { return activeFilter; }
            set
            {
                activeFilter = value;
                RaisePropertyChanged(nameof(ActiveFilter));
            }
        }

        /// <summary>
        /// The ActiveFilter setter does not recolour, so this must be called after every filter
        /// change.
        /// </summary>
        private void UpdateFabColor()
        {
            switch (ActiveFilter)
            {
                case TaskStatus.Finished:
                case TaskStatus.Approved:
                case TaskStatus.InProgress:
                    // These statuses take their colour from the shared status map; Draft uses a
                    // theme colour instead, and any other status falls back to the Unknown entry.
                    FabColor = ApplicationPageModel.TaskStatusColors[ActiveFilter];
                    break;
                case TaskStatus.Draft:
                    FabColor = CalteviaMobileTheme.DraftStatusFabColor;
                    break;
                default:
                    FabColor = ApplicationPageModel.TaskStatusColors[TaskStatus.Unknown];
                    break;
            }
        }

        /// <summary>
        /// Each get builds a new command. A null status means the sheet was cancelled, and the
        /// filter and list stay as they were.
        /// </summary>
        public Command OpenFilterMenu
        {
            get
            {
                return new GMAsyncCommand(async () =>
                {
                    var status = await this.GetAuditStatusFilter();
                    if (status == null)
                    {
                        return;
                    }
                    this.ActiveFilter = status.Value;
                    UpdateFabColor();
                    this.IsRefreshing = true;
                    await LoadAudits();
                    this.IsRefreshing = false;
                    // Setting NoTasksFound again raises LoadedAndNoAuditsFound now that
                    // IsRefreshing is false; the call inside SetAudits ran while it was still
                    // true.
                    RefreshNoTasksFound();
                });
            }
        }

        public Color FabColor
        {
            get { return fabColor; }
            set
            {
                fabColor = value;
                RaisePropertyChanged(nameof(FabColor));
            }
        }

        public bool LoadedAndNoAuditsFound => !IsRefreshing && NoTasksFound;

        public override void Init(object initData)
        {
            base.Init(initData);
        }

        public Command<CodedObjectVM> ShowCreateActions
        {
            get
            {
                return new Command<CodedObjectVM>(async (codedObject) =>
                {
                    await this.ShowCreateActions(codedObject, Process.Audits);
                });
            }
        }

        public ICommand Refresh
        {
            get
            {
                // Forces a repository fetch. The finally clears IsRefreshing even when loading
                // throws, and it re-raises the computed flag that depends on it.
                return new GMAsyncCommand(async (o) =>
                {
                    try
                    {
                        await LoadAudits(forceRefresh: true);
                    }
                    finally
                    {
                        IsRefreshing = false;
                        RaisePropertyChanged(nameof(LoadedAndNoAuditsFound));
                    }
                });
            }
        }

        protected async Task LoadAudits(bool forceRefresh = false)
        {
            // GetData gets a fetch delegate that takes the force flag, plus two message keys; the
            // result may be null.
            var audits = await GetData(force =>
                repo.GetAudits(CodedObject.Id, CodedObject.CustomerId, ActiveFilter, force),
                "CodedObjectAuditPageModel_CouldNotRefresh",
                "CodedObjectAuditPageModel_NoDataAvailable", forceRefresh);
            // The fetched audits are filtered again by the active status before display.
            var auditList = audits?.GetAudits(this.ActiveFilter);
            SetAudits(auditList);
        }

        void RefreshNoTasksFound()
        {
            NoTasksFound = AuditData.Count == 0;
        }

        void SetAudits(System.Collections.Generic.List<Model.Audit> auditModels)
        {
            // Clearing first means a null result shows an empty list rather than the previous
            // filter's audits: Count becomes 0, so NoTasksFound becomes true.
            AuditData.Clear();

            var listItems = auditModels?.Select(CreateAuditListItemVM);
            if (listItems != null)
            {
                AuditData.AddRange(listItems);
            }
            RefreshNoTasksFound();
        }

        /// <summary>
        /// Works like LoadAudits but reads only the repository cache, without GetData and its
        /// messages.
        /// </summary>
        protected async Task LoadAuditsFromCache()
        {
            var audits = await repo.GetAuditsFromCache(CodedObject.Id, CodedObject.CustomerId, ActiveFilter);
            var auditList = audits?.GetAudits(this.ActiveFilter);
            SetAudits(auditList);
        }

        /// <summary>
        /// Name, customer and id come from the page's CodedObject, not from the audit; only Note is
        /// copied from the audit here.
        /// </summary>
        AuditListItemVM CreateAuditListItemVM(Model.Audit audit)
        {
            var vm = AuditListItemVM.CreateFromAudit(audit);
            vm.CodedObjectName = this.CodedObject.Name;
            vm.CustomerId = this.CodedObject.CustomerId;
            vm.CodedObjectId = this.CodedObject.Id;
            vm.Note = audit.Note;
            return vm;
        }

        protected override async Task ViewIsAppearingAsync(object sender, System.EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            using (BusyBlock())
            {
                // Reloads only when the data is marked dirty, then clears the mark so the next
                // appearance keeps the current list.
                if (IsDataDirty)
                {
                    await this.LoadAudits();
                    ResetDataDirtyBit();
                }
                // IsRefreshing is cleared and NoTasksFound recomputed even when nothing reloads,
                // so LoadedAndNoAuditsFound matches the list now shown.
                IsRefreshing = false;
                RefreshNoTasksFound();
            }

            UsageLogging.LogCodedObjectPage(Process.Audits, CodedObject, CurrentPage);
        }

        public async Task<TaskStatus?> GetAuditStatusFilter()
        {
            var draft = R("AuditStatusMenu_Drafts");
            var inprogress = R("AuditStatusMenu_InProgress");
            var completed = R("AuditStatusMenu_Finished");
            var approved = R("AuditStatusMenu_Approved");

            // The sheet returns the chosen button's text, which is compared below with the same
            // localized strings; cancel or any text that matches none of them yields null.
            var target = await this.CoreMethods.DisplayActionSheet(R("AuditStatusMenu_Title"), R("AuditStatusMenu_Cancel"), null, draft, inprogress, completed);

            if (target == draft)
            {
                return TaskStatus.Draft;
            }
            if (target == inprogress)
            {
                return TaskStatus.InProgress;
            }
            if (target == completed)
            {
                return TaskStatus.Finished;
            }
            if (target == approved)
            {
                return TaskStatus.Approved;
            }
            return null;
        }
    }
}
