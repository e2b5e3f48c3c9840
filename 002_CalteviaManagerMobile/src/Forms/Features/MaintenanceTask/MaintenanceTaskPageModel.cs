/*
 * Loads one maintenance task from the local repository into bindable lists, and lets the user
 * toggle each object's done mark or move the task's status through an action sheet. Init stores
 * the navigated task and loads it. Every write goes to the repository inside a busy block, then
 * queues a refresh of the previous page and reloads through LoadTask. LoadTask rebuilds TaskItems
 * and Descriptions whole and raises one change for all bindings. Task must be set before any load
 * or command runs, since each reads its ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Extensions;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Forms.Features.MaintenanceTask
{
    /// <summary>
    /// Page model for one maintenance task: its objects, each marked done or not done, and its work
    /// descriptions. The status menu starts the task or finishes it, which finishes every object.
    /// </summary>
    public class MaintenanceTaskPageModel : ApplicationPageModel
    {
        public MaintenanceTaskPageModel(LocalRepository repo) : base(repo)
        {
        }

        public CodedObjectTaskVM Task { get; set; }

        public List<MaintenanceObjectVM> TaskItems { get; private set; } = new List<MaintenanceObjectVM>();

        public List<string> Descriptions { get; private set; } = new List<string>();

        public bool HasTaskItems => TaskItems.Any();

        public bool HasDescriptions => Descriptions.Any();

        /// <summary>
        /// An empty list counts as not all finished.
        /// </summary>
        public bool AllFinished => HasTaskItems && TaskItems.All(i => i.Finished);

        /// <summary>
        /// Also true while Task is null, since null differs from Finished.
        /// </summary>
        public bool IsNotFinished => Task?.Status != TaskStatus.Finished;

        /// <summary>
        /// Gates both the status menu and every object's toggle; false once finished or while Task
        /// is null.
        /// </summary>
        public bool CanChangeStatus => Task?.Status == TaskStatus.New || Task?.Status == TaskStatus.InProgress;

        /// <summary>
        /// A null task maps to the Unknown entry.
        /// </summary>
        public Color FabColor => TaskStatusColors[Task?.Status ?? TaskStatus.Unknown];

        public override async void Init(object initData)
        {
            base.Init(initData);
            // A navigation parameter of another type leaves Task null, and LoadTask reads Task.Id,
            // so the page expects a CodedObjectTaskVM.
            Task = initData as CodedObjectTaskVM;

            // The extension's result becomes forceRefresh, so only this first load can force one;
            // later reloads pass false.
            await LoadTask(initData.FromPushNotification());
        }

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);
            // Records the detail view each time the page appears, after the base handling has run.
            UsageLogging.LogDetailPage(Task, Process.MaintenancePlans, CurrentPage);
        }

        private async Task LoadTask(bool forceRefresh = false)
        {
            try
            {
                IsRefreshing = true;

                // A null result leaves the previous lists as they were; the finally block still
                // clears IsRefreshing.
                var task = await GetData(_ => repo.GetMaintenanceTask(Task.Id, Task.CodedObjectId, Task.CustomerId), null, "MaintenanceTaskPageModel_NoDataAvailable", forceRefresh);
                if (task == null)
                    return;

                // Each row's toggle sends the opposite of the model object's Finished flag, e.g. a
                // finished object is marked undone. The list is rebuilt after every change, so the
                // flags read here do not go stale.
                TaskItems = task.Objects.Select(o => new MaintenanceObjectVM
                {
                    Name = o.Name,
                    Finished = o.Finished,
                    SetDone = new GMAsyncCommand(_ => SetObjectDone(o, !o.Finished), _ => CanChangeStatus)
                }).ToList();
                // A null list from the repository becomes empty, so HasDescriptions and the
                // bindings see no items.
                Descriptions = task.Descriptions ?? new List<string>();

                // An empty name refreshes every binding of the page.
                RaisePropertyChanged(string.Empty);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private async Task SetObjectDone(MaintenanceObject maintenanceObject, bool done)
        {
            // The busy block covers only the repository write; the refresh and reload run after it
            // ends.
            using (BusyBlock())
            {
                if (done)
                    await repo.MarkMaintenanceObjectDone(Task.Id, maintenanceObject.Id, Task.CodedObjectId, Task.CustomerId);
                else
                    await repo.MarkMaintenanceObjectUnDone(Task.Id, maintenanceObject.Id, Task.CodedObjectId, Task.CustomerId);
            }

            // The previous page is told to refresh because this task changed; the reload itself
            // needs no forced fetch.
            QueueRefreshFromPreviousPage();
            await LoadTask();
        }

        /// <summary>
        /// A new task can be started or finished, a started one finished; finishing marks every
        /// object done.
        /// </summary>
        public Command OpenCheckJobsMenu => new GMAsyncCommand(async () =>
        {
            // The returned choice is compared with these two texts, so they also serve as the
            // options' identities.
            var start = R("MaintenanceTaskPage_ChangeStatus_MarkAsInProgress");
            var ready = R("MaintenanceTaskPage_ChangeStatus_MarkAsReady");
            // A new task offers both options; otherwise only finishing is offered, since the
            // command runs only for New or InProgress.
            var choice = await CoreMethods.DisplayActionSheet(R("MaintenanceTaskPage_TaskStatus"), R("MaintenanceTaskPage_ChangeStatus_Cancel"), null,
                Task.Status == TaskStatus.New ? new[] { start, ready } : new[] { ready });
            // Cancel, or dismissing the sheet, returns neither text, and nothing changes.
            if (choice != start && choice != ready)
                return;

            using (BusyBlock())
            {
                if (choice == start)
                    await repo.StartMaintenanceTaskProgress(Task.Id, Task.CodedObjectId, Task.CustomerId);
                else
                    await repo.FinishMaintenanceTaskProgress(Task.Id, Task.CodedObjectId, Task.CustomerId);

                // Set only after the repository call returns, so a failing call leaves the status
                // untouched; the new value is what CanChangeStatus and FabColor read.
                Task.Status = choice == start ? TaskStatus.InProgress : TaskStatus.Finished;
            }

            QueueRefreshFromPreviousPage();
            await LoadTask();
        }, () => CanChangeStatus);
    }

    /// <summary>
    /// One object of a maintenance task; SetDone turns its done mark over.
    /// </summary>
    public class MaintenanceObjectVM
    {
        public string Name { get; set; }

        /// <summary>
        /// A snapshot taken when the list was built; it is not updated in place.
        /// </summary>
        public bool Finished { get; set; }

        public ICommand SetDone { get; set; }
    }
}
