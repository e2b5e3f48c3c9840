using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Threading.Tasks;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
    /// <summary>
    /// Tasks Page model base class for My tasks and Assignment tasks.
    /// </summary>
    public abstract class TasksPageModel : CodedObjectPageModel
    {
        public TaskStatus activeFilter;

        public BindableCollection<CodedObjectTaskVM> Tasks { get; } = new BindableCollection<CodedObjectTaskVM>();

        private bool noTasksFound = false;
        private CodedObjectTaskVM selectedTask = default;

        protected TasksPageModel(LocalRepository repo) : base(repo)
        { }

        public CodedObjectTaskVM SelectedTask
        {
            get => selectedTask;
            // Every assignment, including one made by the list binding, navigates with the new
            // value.
            set
            {
                selectedTask = value;
                this.NavigateToTask(selectedTask);
            }
        }

        public bool NoTasksFound
        {
            get => noTasksFound;
            // The two Loaded properties are derived from this one, so their change notifications
            // are raised here too; without them, bound views would not update.
            set
            {
                noTasksFound = value;
                RaisePropertyChanged(nameof(NoTasksFound));
                RaisePropertyChanged(nameof(LoadedAndNoTasksFound));
                RaisePropertyChanged(nameof(LoadedAndTasksFound));
            }
        }

        private bool loadingComplete = false;

        public bool LoadingComplete
        {
            get => loadingComplete;
            set
            {
                loadingComplete = value;
                RaisePropertyChanged(nameof(LoadingComplete));
                RaisePropertyChanged(nameof(LoadedAndNoTasksFound));
                RaisePropertyChanged(nameof(LoadedAndTasksFound));
            }
        }

        /// <summary>
        /// Both derived flags stay false until LoadingComplete is set, so neither the empty message
        /// nor the list shows while loading.
        /// </summary>
        public bool LoadedAndNoTasksFound => LoadingComplete && NoTasksFound;

        public bool LoadedAndTasksFound => LoadingComplete && !NoTasksFound;

		protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
		{
            // Passing false means the list reloads on appearance only when IsDataDirty is set.
            await Refresh(false);
            await base.ViewIsAppearingAsync(sender, e);

            // Runs after Refresh, so on the first appearance Refresh still sees TaskStatus.Unknown
            // and decides NoTasksFound from the task count alone; the filter applies from the next
            // reload.
            if(activeFilter == TaskStatus.Unknown)
            {
                activeFilter = TaskStatus.All;
            }
		}
        
        private async Task Refresh(bool forceRefresh = false)
        {
            // Don't load data if we don't have to 
            if (!forceRefresh && !IsDataDirty)
                return;

            ResetDataDirtyBit();

            using (BusyBlock())
            {
                // Clear and redownload our list of tasks
                Tasks.Clear();

                await LoadTasks(forceRefresh);
                LoadingComplete = true;
            }

            // With a filter, only a task whose status equals activeFilter clears NoTasksFound;
            // otherwise the previous value is kept.
            if(activeFilter != TaskStatus.Unknown)
            {
                foreach (CodedObjectTaskVM task in Tasks)
                {
                    if(task.Status == activeFilter)
                    {
                        // If we find one task with an active status, we show the list
                        NoTasksFound = false;
                    }
                }
            }
            else
            {
                // If any task is loaded, we show the list
                NoTasksFound = Tasks.Count == 0;
            }
        }

        /// <summary>
        /// This method should load the tasks to the associated tasks list.\
        /// It should also make sure to clear the list during ViewIsAppearing.\
        /// It should also set and call the NoTasksFound property.
        /// </summary>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        protected abstract Task LoadTasks(bool forceRefresh = false);
    }
}
