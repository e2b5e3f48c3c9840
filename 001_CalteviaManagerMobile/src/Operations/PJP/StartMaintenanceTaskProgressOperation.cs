/*
 * Moves a maintenance task to InProgress through the base status-update flow. ExecuteApiOperation
 * calls the server's start-progress endpoint with the task, customer and coded-object ids.
 * OnTaskUpdating passes the task and cache to AddTaskToOwnTasks while the task is being updated.
 */
using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Model;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Operations.PJP
{
    [OnlineActionMessage("MaintenanceTaskPage_StartProgress", false)]
    public class StartMaintenanceTaskProgressOperation : UpdateMaintenanceTaskStatusOperation
    {
        public StartMaintenanceTaskProgressOperation(long id, long codedObjectId, Guid customerId) :
            base(id, codedObjectId, customerId, TaskStatus.InProgress)
        { }

        protected override Task ExecuteApiOperation(GMApiClient api)
        {
            return api.StartMaintenanceTaskProgress(Id, CustomerId, CodedObjectId);
        }

        protected override async Task OnTaskUpdating(CodedObjectTask task, ObjectCache cache)
        {
            await AddTaskToOwnTasks(task, cache);
        }
    }
}
