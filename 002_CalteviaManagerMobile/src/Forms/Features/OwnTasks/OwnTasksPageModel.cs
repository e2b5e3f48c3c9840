/*
 * A page model for the user's own tasks. LoadTasks fills Tasks from the local repository, and
 * FilteredTasks then shows only the tasks with the active status, adding 20 at a time as the list
 * scrolls. The filter starts at New and can be changed from a menu. Each change recolours the
 * floating button, resets paging, refills the first page on the main thread, updates the
 * empty-list label and logs usage. ItemTreshold drives the list's incremental loading: it returns
 * to 10 on every filter change and drops to -1 once a page adds nothing.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using CodedObjectTaskItem = Caltevia.Manager.Mobile.Model.CodedObjectTask;

namespace Caltevia.Manager.Mobile.Forms.Features.OwnTasks
{
    public class OwnTasksPageModel : TasksPageModel
    {
        /// <summary>
        /// This is the default remaining-items threshold at which the list asks for the next page.
        /// </summary>
        const int TRESHOLDDEFAULT = 10;
        /// <summary>
        /// This value marks that every matching task is already shown, so no further page requests
        /// are wanted.
        /// </summary>
        const int NOTRESHOLD = -1;

        public OwnTasksPageModel(Mobile.Services.LocalRepository repo) : base(repo)
        {
            itemTreshold = TRESHOLDDEFAULT;
            activeFilter = Model.TaskStatus.New;
            FabColor = ApplicationPageModel.TaskStatusColors[Model.TaskStatus.New];
        }

        public BindableCollection<CodedObjectTaskVM> FilteredTasks
        {
            get { return filteredTasks; }
            set
            {
                filteredTasks = value;
                RaisePropertyChanged(nameof(FilteredTasks));
            }
        }
        BindableCollection<CodedObjectTaskVM> filteredTasks = new BindableCollection<CodedObjectTaskVM>();

        /// <summary>
        /// IsRefreshing is cleared in finally, so the pull-to-refresh spinner stops even if loading
        /// throws.
        /// </summary>
        public ICommand Refresh => new GMAsyncCommand(async () =>
        {
            try
            {
                await LoadTasks(forceRefresh: true);
            }
            finally
            {
                IsRefreshing = false;
            }
        });

        protected override async Task LoadTasks(bool forceRefresh = false)
        {
            // A null result means no data could be obtained. In that case only NoTasksFound is
            // set, and the previously loaded Tasks and FilteredTasks stay as they were.
            var tasks = await GetData(force => repo.GetOwnTasks(force),
                "OwnTasksPageModel_CouldNotRefresh",
                "OwnTasksPageModel_NoDataAvailable",
                forceRefresh);

            if (tasks == null)
            {
                NoTasksFound = true;
                return;
            }

            Tasks.Clear();
            Tasks.AddRange(tasks.Tasks.Select(CodedObjectTaskVM.CreateFromTaskItem));
            // Reapplying the current filter rebuilds FilteredTasks from scratch, so the view
            // reflects the freshly loaded tasks.
            SetFilter(this.activeFilter);
            SetTasksMissingLabel();
        }

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);
            UsageLogging.LogTask(SelectedTask, CurrentPage, this.activeFilter);
        }

        /// <summary>
        /// This is true only when no load or refresh is running and the last load returned data.
        /// </summary>
        public bool CanShowData => !IsBusy && !IsRefreshing && !NoTasksFound;

        public Color FabColor
        {
            get { return fabColor; }
            set
            {
                fabColor = value;
                RaisePropertyChanged(nameof(FabColor));
            }
        }
        Color fabColor;

        public Command OpenFilterMenu => new GMAsyncCommand(async () =>
        {
            var result = await this.GetStatusFilter(false);
            //Task always set filter even when chosen the same filter. So no need to do LoadData here when filter is same.
            if (result != Model.TaskStatus.Unknown && result != activeFilter)
            {
                await SetFilter(result);                
            }
        });

        async Task SetFilter(Model.TaskStatus newFilter)
        {
            this.activeFilter = newFilter;
            this.FabColor = ApplicationPageModel.TaskStatusColors[this.activeFilter];
            this.ItemTreshold = TRESHOLDDEFAULT;
            // Clearing is required because FilterTasks skips as many tasks as FilteredTasks
            // already holds. Without it, the new filter's first tasks would be skipped.
            FilteredTasks.Clear();

            await Device.InvokeOnMainThreadAsync(() =>
            {
                FilterTasks();
            });

            SetTasksMissingLabel();
            UsageLogging.LogTask(SelectedTask, CurrentPage, newFilter);
        }

        void FilterTasks()
        {
            // Each call appends the next page of up to 20 matching tasks. For example, with 45
            // tasks of the active status, successive calls add 20, 20 and 5, and a fourth call
            // finds none and sets the threshold to -1.
            var newTasks = this.Tasks
                .Where(t => t.Status == this.activeFilter)
                .Skip(this.FilteredTasks.Count)
                .Take(20)
                .ToList();


            if (newTasks == null || newTasks.Count == 0)
            {
                // Setting -1 stops the list from requesting more pages until SetFilter restores
                // the default.
                ItemTreshold = NOTRESHOLD;
                return;
            }
            FilteredTasks.AddRange(newTasks);
        }

        public bool ShowNoTasksLabel
        {
            get { return showNoTasksLabel; }
            set
            {
                showNoTasksLabel = value;
                RaisePropertyChanged(nameof(ShowNoTasksLabel));
            }
        }
        bool showNoTasksLabel;

        public string NoTaskString
        {
            get { return noTaskString; }
            set
            {
                noTaskString = value;
                RaisePropertyChanged(nameof(NoTaskString));
            }
        }
        string noTaskString;

        public void SetTasksMissingLabel()
        {
            // The label is reset first so it hides again when tasks appear, and it is shown only
            // when the filtered view is empty.
            ShowNoTasksLabel = false;
            if (FilteredTasks.Count == 0)
            {
                NoTaskString = GetItemsMissingLabel();
                ShowNoTasksLabel = true;
            }
        }

        public string GetItemsMissingLabel()
        {
            // Finished has its own empty-list text, and every other status shares the generic one.
            if (activeFilter == Model.TaskStatus.Finished)
            {
                return resources.GetText("TaskListView_NoDoneTasks");                
            }

            return resources.GetText("CodedObjectTasksView_NoTasks");
        }

        /// <summary>
        /// Worksround for infinite scroll in listview. Max number of items is show count + treshold.
        /// </summary>
        public int ItemTreshold
        {
            get { return itemTreshold; }
            set
            {
                itemTreshold = value;
                RaisePropertyChanged(nameof(ItemTreshold));
            }
        }
        int itemTreshold;

        public ICommand ItemTresholdReachedCommand => new GMAsyncCommand(ItemTresholdReached);

        Task ItemTresholdReached()
        {
            // Scroll triggers that arrive while the page model is busy are dropped, which keeps
            // overlapping calls from appending the same page twice.
            if (this.IsBusy)
                return Task.CompletedTask;

            using (BusyBlock())
            {
                return Device.InvokeOnMainThreadAsync(() =>
                {
                    FilterTasks();
                });
            }
        }
    }
}
