/*
 * Shows the tasks of one coded object, reloading them through the repository whenever the user
 * refreshes or picks a status filter. The chosen filter drives whether the empty-list state is
 * shown, and for some statuses it also sets the floating button's colour. On init, the coded
 * object is added to the most-recently-used list held in the object cache. Page appearance is
 * logged together with the current filter.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    public class CodedObjectTasksPageModel : TasksPageModel
    {
        /// <summary>
        /// Used only to read and write the most-recently-used list.
        /// </summary>
        private readonly ObjectCache cache;
        private bool isFabVisible = true;
        private Color fabColor;
        public bool IsFabVisible
        {
            set
            {
                if (value != isFabVisible)
                {
                    isFabVisible = value;
                    RaisePropertyChanged(nameof(IsFabVisible));
                }
            }
            get
            {
                return isFabVisible;
            }
        }

        private TaskStatus activeFilter = TaskStatus.New;

        public CodedObjectTasksPageModel(LocalRepository repo, ObjectCache cache) : base(repo)
        {
            this.cache = cache;
            // Starts with the New colour so the button matches the default filter before any menu
            // choice.
            FabColor = TaskStatusColors[TaskStatus.New];
            activeFilter = TaskStatus.New;
        }

        public Command<CodedObjectVM> ShowCreateActions
        {
            get
            {
                // A new command is built on every read, and each one offers service requests and
                // maintenance notes as the create actions.
                return new Command<CodedObjectVM>(async (codedObject) =>
                {
                    await ShowCreateActions(codedObject,
                        new[] { Model.Process.ServiceRequests, Model.Process.MaintenanceNotes });
                });
            }
        }

        public ICommand Refresh
        {
            get
            {
                return new GMAsyncCommand(async () =>
                {
                    try
                    {
                        await LoadTasks(true);
                    } finally
                    {
                        IsRefreshing = false;
                    }
                });
            }
        }

        protected override async Task LoadTasks(bool forceRefresh = false)
        {
            var response = await GetData(force => repo.GetCodedObjectTasks(CodedObject.CustomerId, CodedObject.Id, force),
                "CodedObjectTasksPageModel_CouldNotRefresh", "CodedObjectTasksPageModel_NoDataAvailable", forceRefresh);

            // The button is shown only when the object has at least one task of any status, so it
            // stays visible when the active filter matches nothing.
            IsFabVisible = response?.Tasks?.Any() ?? false;

            // A null response, a null task list or no task with the active status sets
            // NoTasksFound and returns before Tasks is touched.
            if (response == null || response.Tasks == null || !response.Tasks.Any(x => x.Status == activeFilter))
            {
                NoTasksFound = true;
                return;
            }

            NoTasksFound = false;

            Tasks.Clear();
            // When at least one task has the active status, every returned task replaces the list,
            // not only the matching ones.
            Tasks.AddRange(response.Tasks.Select(CodedObjectTaskVM.CreateFromTaskItem));
        }

        public TaskStatus ActiveFilter
        {
            get => this.activeFilter;
            set
            {
                this.activeFilter = value;
                RaisePropertyChanged(nameof(ActiveFilter));
            }
        }

        public Command OpenFilterMenu
        {
            get => new Command(async () =>
            {
                var newFilter = await this.GetStatusFilter(true);
                // An Unknown result leaves the filter, colour and list unchanged.
                if (newFilter == TaskStatus.Unknown)
                    return;

                ActiveFilter = newFilter;

                // Only New, Finished and All change the button colour; any other status keeps the
                // previous colour.
                switch (ActiveFilter)
                {
                    case TaskStatus.New:
                    case TaskStatus.Finished:
                    case TaskStatus.All:
                        FabColor = TaskStatusColors[ActiveFilter];
                        break;
                }
                try
                {
                    IsRefreshing = true;
                    // Forcing the reload makes the repository fetch again rather than reuse
                    // earlier data.
                    await LoadTasks(true);
                } finally
                {
                    IsRefreshing = false;
                }
            });
        }

        public Color FabColor
        {
            get => this.fabColor;
            set
            {
                fabColor = value;
                RaisePropertyChanged(nameof(FabColor));
            }
        }

        public override async void Init(object initData)
        {
            base.Init(initData);
            // Runs after base.Init, and the Unknown fallback below is applied only once this await
            // completes.
            await UpdateMRUList();

            if(this.activeFilter == TaskStatus.Unknown)
            {
                //Fallback to opened tasks by default
                this.activeFilter = TaskStatus.New;
            }
        }

        async Task UpdateMRUList()
        {
            // A read-modify-write under the same cache key: a fresh MostRecentlyUsed is created
            // when none is stored yet, the object is added, and the whole list is written back.
            var mru = await GetMostRecentlyUsedLists();
            mru.AddCodedObject(CodedObject);
            await UpdateMostRecentlyUsedLists(mru);
        }

        public async Task<MostRecentlyUsed> GetMostRecentlyUsedLists()
        {
            return await cache.GetOrCreateObject(cache.CreateKeyForMostRecentlyUsed(), () => new MostRecentlyUsed());
        }

        public async Task UpdateMostRecentlyUsedLists(MostRecentlyUsed mru)
        {
            // Stored permanently under the same key that GetMostRecentlyUsedLists reads.
            await cache.InsertObjectPermanently(cache.CreateKeyForMostRecentlyUsed(), mru);
        }

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);
            // Logs the filter in effect at appearance, which is New unless a menu choice changed
            // it.
            UsageLogging.LogObjectTask(CodedObject, CurrentPage, activeFilter);
        }
    }
}
