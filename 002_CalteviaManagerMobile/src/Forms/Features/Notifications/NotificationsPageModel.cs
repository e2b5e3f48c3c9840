/*
 * Shows the stored notifications from the last thirty days, newest first, and opens the item each
 * one points to. The list is reloaded whenever the page appears, after the "NEW-NOTIFICATION"
 * message while the page is shown, and after a clear. After each appearing reload, a notification
 * id passed in through Init is opened automatically if that notification is still unread. Opening
 * a notification marks it read and then dispatches on its SourceObjectType string to a handler for
 * a meter, coded object, planning action, audit, audit point or task. Each handler loads the
 * target, sets its FromNotification flag where it has one, and pushes the matching page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning;
using Caltevia.Manager.Mobile.Forms.Features.MaintenanceNote;
using Caltevia.Manager.Mobile.Forms.Features.MaintenanceTask;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Features.ServiceRequest;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Repository;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Notifications
{
    public class NotificationsPageModel : ApplicationPageModel
    {
        private readonly IAuditRepository _auditRepository;
        /// <summary>
        /// Set only in Init. It stays null when initData is not a StartupSettings, and then nothing
        /// is opened automatically.
        /// </summary>
        private StartupSettings startupSettings;

        /// <summary>
        /// Computed from the collection and has no setter, so its change is raised from the
        /// CollectionChanged handler instead.
        /// </summary>
        public bool NoNotifications
        {
            get { return this.Notifications.Count == 0; }
        }

        public BindableCollection<GMNotificationVM> Notifications { get; } = new BindableCollection<GMNotificationVM>();

        public NotificationsPageModel(LocalRepository repo, IAuditRepository auditRepository) : base(repo)
        {
            this._auditRepository = auditRepository;
            this.Notifications.CollectionChanged += Notifications_CollectionChanged;
        }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ICommand MarkAllAsRead
        {
            get
            {
                return new GMAsyncCommand(async () =>
                {
                    // The store is updated first; the loop then brings the loaded view models in
                    // line without reloading the list.
                    await repo.MarkAllNotificationsAsRead();

                    foreach (var notification in this.Notifications)
                    {
                        if (!notification.IsRead)
                        {
                            notification.MarkAsRead();
                        }
                    }

                    // Raises a change for the whole collection so that bindings on it read it
                    // again after the items were flipped.
                    this.RaisePropertyChanged(nameof(this.Notifications));
                });
            }
        }

        public ICommand ClearNotifications
        {
            get
            {
                return new GMAsyncCommand(async () =>
                {
                    // The confirmation needs a page to show on; with no current page nothing is
                    // deleted.
                    if (CurrentPage == null)
                    {
                        return;
                    }

                    if (!await CurrentPage.DisplayAlert(resources.GetText("ApplicationTitle"),
                        resources.GetText("Notifications_ClearAllQuestion"),
                        resources.GetText("AlertAnswer_Continue"),
                        resources.GetText("AlertAnswer_Cancel")))
                    {
                        return;
                    }

                    await repo.DeleteAllNotifications();
                    // Reloads from the repository so the now empty list and NoNotifications follow
                    // the store.
                    await RefreshNotifications();
                });
            }
        }

        public ICommand OpenNotification
        {
            get
            {
                // The parameter is cast to GMNotificationVM; any other type becomes null and
                // OpenNotificationSource ignores it. The command cannot run while IsBusy is true.
                return new GMAsyncCommand(async p => { await OpenNotificationSource(p as GMNotificationVM); }, _ => !IsBusy);
            }
        }

        private void Notifications_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.NoNotifications));
        }

        public override async void Init(object initData)
        {
            this.startupSettings = initData as StartupSettings;
            base.Init(initData);
        }


        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            // Paired with the Unsubscribe in ViewIsDisappearing, so new-notification messages
            // refresh the list only while this page is showing.
            MessagingCenter.Subscribe<LocalNotificationService>(this, "NEW-NOTIFICATION", OnNewNotification);

            // Must finish before OpenNotificationIfRequested, which looks the requested id up in
            // the freshly loaded Notifications.
            await RefreshNotifications();
            await OpenNotificationIfRequested();

            UsageLogging.LogNotification(CurrentPage);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            MessagingCenter.Unsubscribe<LocalNotificationService>(this, "NEW-NOTIFICATION");
        }

        private async void OnNewNotification(LocalNotificationService notificationService)
        {
            await RefreshNotifications();
        }

        private async Task RefreshNotifications()
        {
            using (BusyBlock())
            {
                // The list is emptied before the query, so it stays empty if the repository
                // returns null.
                Notifications.Clear();

                // The cutoff uses a strict greater-than. For example, a run at noon UTC on day 31
                // keeps items received after noon on day 1 and drops one received exactly at noon.
                var thirtyDaysAgo = DateTime.UtcNow.AddDays(-30);

                var notifications = await repo.GetNotifications((gmn) => gmn.ReceivedAt > thirtyDaysAgo);
                if (notifications != null)
                {
                    notifications = notifications.OrderByDescending(notification => notification.ReceivedAt).ToList();
                    Notifications.AddRange(notifications.Select(n => new GMNotificationVM(n)));
                }
            }
        }

        private async Task OpenNotificationIfRequested()
        {
            // The view model is already marked read once it has been opened. Because of that,
            // appearing again later does not open the same notification a second time.
            if (startupSettings?.NotificationId != null)
            {
                var notifictionId = this.startupSettings.NotificationId.Value;
                // SingleOrDefault throws if two loaded items share the id and gives null if the
                // item is older than thirty days or gone.
                var notification = this.Notifications.SingleOrDefault(n => n.Id == notifictionId);

                if (notification != null)
                {
                    if (notification.IsRead)
                    {
                        return;
                    }

                    await OpenNotificationSource(notification);
                }
            }
        }

        public async Task OpenNotificationSource(GMNotificationVM selectedNotification)
        {
            if (selectedNotification == null)
            {
                return;
            }

            try
            {
                // IsOpening is reset in the finally block, so it is cleared on every exit: early
                // returns, normal completion and exceptions.
                selectedNotification.IsOpening = true;

                var selectedNotifictionId = selectedNotification.Id;

                // Only the view model is flipped here. The stored notification is marked at the
                // end, after the handler returns, so the CodedObjectId -1 return and any exception
                // skip that store update.
                selectedNotification.MarkAsRead();

                if (selectedNotification.CodedObjectId == -1)
                {
                    return;
                }

                if (selectedNotification.SourceObjectType == SourceObjectTypeHelper.MakeString(SourceObjectType.Meter))
                {
                    await OpenMeterNotificationSource(selectedNotification);
                }
                else if (selectedNotification.SourceObjectType == SourceObjectTypeHelper.MakeString(SourceObjectType.CodedObject))
                {
                    await OpenCodedObjectNotificationSource(selectedNotification);
                }
                else if (selectedNotification.SourceObjectType == SourceObjectTypeHelper.MakeString(SourceObjectType.LongTermPlanningAction) || selectedNotification.SourceObjectType == "KPPAction")
                {
                    await OpenLongTermPlanningNotificationSource(selectedNotification);
                }
                else if (selectedNotification.SourceObjectType == SourceObjectTypeHelper.MakeString(SourceObjectType.Audit))
                {
                    await OpenAuditNotificationSource(selectedNotification);
                }
                else if (selectedNotification.SourceObjectType == SourceObjectTypeHelper.MakeString(SourceObjectType.AuditPoint))
                {
                    await OpenAuditPointNotificationSource(selectedNotification);
                }
                else
                {
                    // Any SourceObjectType string not matched above is treated as a task.
                    await OpenTaskNotificationSource(selectedNotification);
                }

                await repo.MarkNotificationAsRead(selectedNotifictionId);
            }
            finally
            {
                selectedNotification.IsOpening = false;
            }
        }

        private async Task OpenLongTermPlanningNotificationSource(GMNotificationVM selectedNotification)
        {
            LongTermPlanningVM vm;

            using (BusyBlock())
            {
                // Without a customer id there is nothing to look up, and the action is not found.
                var action = selectedNotification.CustomerId == null ? null : await GetData(force => repo.GetActionDetails(selectedNotification.SourceObjectId, selectedNotification.CustomerId.Value, force), "NotificationsPageModel_CouldNotRefresh", "NotificationsPageModel_NoDataAvailable", true);
                if (action == null)
                {
                    await ShowNotFoundDialog();
                    return;
                }

                // CustomerId.Value is safe here because a null id made action null and returned
                // above.
                vm = new LongTermPlanningVM(selectedNotification.CodedObjectId, 
                    selectedNotification.CustomerId.Value, 
                    selectedNotification.CodedObjectName, 
                    action,
                    R);

                ((INotificationTarget)vm).FromNotification = true;
            }

            // The push happens after the using block, so the busy block has already been disposed
            // when navigation starts.
            await App.CurrentApp.CoreMethods.PushPageModel<LongTermPlanningActionPageModel>(vm, isModal: false, animate: true);
        }

        private async Task OpenMeterNotificationSource(GMNotificationVM notif)
        {
            // The type argument picks the destination: meter notifications open the energy page of
            // the coded object, and coded-object notifications open its tasks page.
            await OpenCodedObjectPage<CodedObjectEnergyPageModel>(notif);
        }

        private async Task OpenCodedObjectNotificationSource(GMNotificationVM notif)
        {
            await OpenCodedObjectPage<CodedObjectTasksPageModel>(notif);
        }

        private async Task OpenCodedObjectPage<T>(GMNotificationVM notif) where T : CodedObjectPageModel
        {
            var codedObject = await GetCodedObject(notif.CustomerId, notif.CodedObjectId);
            // The not-found dialog, if any, was already shown by GetCodedObject.
            if (codedObject == null)
            {
                return;
            }

            await this.CoreMethods.PushPageModel<T>(codedObject, false);
        }

        private async Task<CodedObjectVM> GetCodedObject(Guid? customerId, long codedObjectId)
        {
            var customer = customerId == null ? null : await this.repo.FindFirstCodedObject(customerId.Value, codedObjectId);
            
            if (customer == null)
            {
                // With no page to show a dialog on, the lookup failure is silent and the caller
                // just gets null.
                if (CurrentPage != null)
                {
                    await ShowNotFoundDialog();
                }
                return null;
            }

            var codedObject = new CodedObjectVM
            {
                Id = customer.ObjectId,
                Name = customer.Name,
                CoreMethods = this.CoreMethods,
                CustomerId = customer.CustomerId,
                Latitude = customer.Latitude,
                Longitude = customer.Longitude,
            };

            // Only the Building type maps to a building view; every other type opens as a facility.
            codedObject.Type = customer.Type == CodedObjectTypes.Building
                ? CodedObjectVMType.Building
                : CodedObjectVMType.Facility;
            ((INotificationTarget)codedObject).FromNotification = true;
            
            return codedObject;
        }

        private Task ShowNotFoundDialog()
        {
            // Uses CurrentPage without a null check, so a page must be set when this is called.
            return CurrentPage.DisplayAlert(R("NotificationsView_NotFoundDialog_Title"), R("NotificationsView_NotFoundDialog_Text"), R("NotificationsView_NotFoundDialog_Button"));
        }

        private async Task OpenAuditNotificationSource(GMNotificationVM notification)
        {
            // Without a customer id the method returns without navigating or showing a dialog.
            if (!notification.CustomerId.HasValue)
            {
                return;
            }

            var customerId = notification.CustomerId.Value;
            var codedObjectId = notification.CodedObjectId;
            var codedObjectName = notification.CodedObjectName;

            var auditId = notification.SourceObjectId;

            // The cache is tried first. Awaiting the observable from LoadAudit in the fallback
            // gives its last value, whose Status selects which audit list is fetched.
            var audits = await repo.GetAuditsFromCache(codedObjectId, customerId, null);
            // Not cached (e.g. after a fresh sign-in): the audit's list of its status is fetched.
            var audit = audits.FindAudit(auditId)
                ?? (await repo.GetAudits(codedObjectId, customerId, (await _auditRepository.LoadAudit(customerId, codedObjectId, auditId)).Status, true)).FindAudit(auditId);
            var model = new AuditIdentifier
            {
                CustomerId = customerId,
                CodedObjectId = codedObjectId,
                CodedObjectName = codedObjectName,
                Id = auditId,
                AuditName = audit.Name
            };

            await App.CurrentApp.CoreMethods.PushPageModel<AuditPageModel>(model, false, true);
        }

        private async Task OpenAuditPointNotificationSource(GMNotificationVM notification)
        {
            // Both the customer and the audit set id (SourceObjectOwnerId) are needed to load the
            // audit, from the cache or else the server. If either is missing, the method returns
            // without navigating or showing any dialog.
            if(notification.CustomerId is not {} custId || notification.SourceObjectOwnerId is not {} setId) return;
            
            // Select projects the loaded audit into the page's init model. Awaiting the awaiter
            // yields the last projected value, or throws if the observable completes empty.
            var model = await _auditRepository.LoadAudit(custId, notification.CodedObjectId, setId)
                .Select(audit =>
                {
                    var point = audit.FindPoint(notification.SourceObjectId);
                    // The group is the first one holding a point with the notification's id. Null
                    // Groups or a group with null Points count as no match.
                    var group = audit.Groups?.FirstOrDefault(g => g.Points?.Any(p => p.Id == notification.SourceObjectId) ?? false);
                    var ident = new AuditIdentifier
                    {
                        CustomerId = custId,
                        CodedObjectId = notification.CodedObjectId,
                        CodedObjectName = notification.CodedObjectName,
                        Id = setId
                    };
                    var vm = AuditGroupVM.From(ident, group);
                    vm.Audit = ident;

                    // Both the point and its group view model are built from the same loaded
                    // audit. ParentGroup links the point back to the group passed alongside it.
                    var pointVm = AuditPointVM.From(point);
                    pointVm.ParentGroup = vm;

                    return new InitAuditPointPageModel
                    {
                        Audit = ident,
                        AuditPoint = pointVm,
                        AuditGroup = vm,
                    };
                })
                .GetAwaiter();

            await App.CurrentApp.CoreMethods.PushPageModel<AuditPointPageModel>(model, false, true);
        }

        private async Task OpenTaskNotificationSource(GMNotificationVM notification)
        {
            var task = await FindTask(notification);

            // A null task covers a missing customer id, a failed load and an id absent from the
            // list.
            if (task == null)
            {
                if (CurrentPage != null)
                {
                    await ShowNotFoundDialog();
                }
                return;
            }

            // A task type other than these three opens nothing and shows no dialog.
            switch (task.Type)
            {
                case TaskType.ServiceRequest:
                    await this.CoreMethods.PushPageModel<ServiceRequestPageModel>(task, isModal: false, animate: true);
                    break;
                case TaskType.MaintenanceTask:
                    await this.CoreMethods.PushPageModel<MaintenanceTaskPageModel>(task, isModal: false, animate: true);
                    break;
                case TaskType.MaintenanceNote:
                    await this.CoreMethods.PushPageModel<MaintenanceNotePageModel>(task, isModal: false, animate: true);
                    break;
            }
        }

        private async Task<CodedObjectTaskVM> FindTask(GMNotificationVM notification)
        {
            if (notification == null)
            {
                return null;
            }

            using (BusyBlock())
            {
                var customerId = notification.CustomerId;
                var codedObjectId = notification.CodedObjectId;
                var taskId = notification.SourceObjectId;

                CodedObjectTask taskItem = null;
                if (customerId.HasValue)
                {
                    // The lambda ignores its forceRefresh argument and always passes true to the
                    // repository. The empty message keys and false are passed to GetData
                    // unchanged.
                    var result = await GetData<Mobile.Model.CodedObjectTaskList>(forceRefresh => repo.GetCodedObjectTasks(customerId.Value, codedObjectId, true), string.Empty, string.Empty, false);
                    // The null-conditional covers GetData returning null, which leaves taskItem
                    // null and the method returning null.
                    taskItem = result?.FindTask(customerId.Value, codedObjectId, taskId);
                }
                var task = taskItem == null ? null : CodedObjectTaskVM.CreateFromTaskItem(taskItem);

                if (task != null)
                {
                    ((INotificationTarget)task).FromNotification = true;
                }

                // Returning inside using disposes the busy block after the value is produced, so
                // the caller's navigation runs outside it.
                return task;
            }
        }

        public ICommand ShowMenuActionsheet
        {
            get
            {
                // The sheet reuses the MarkAllAsRead and ClearNotifications commands, so picking
                // those items runs the same logic as calling the commands directly.
                return new CommandMenuCommand(
                    R("NotificationsView_Menu_Title"),
                    R("NotificationsView_Menu_Cancel"),
                    new CommandMenuCommandItem(R("NotificationsView_ReadAll"), MarkAllAsRead),
                    new CommandMenuCommandItem(R("NotificationsView_ClearAll"), ClearNotifications),
                    new CommandMenuCommandItem(R("PageNames_Settings"), NavigateToSettings)
                    );
            }
        }
    }
}
