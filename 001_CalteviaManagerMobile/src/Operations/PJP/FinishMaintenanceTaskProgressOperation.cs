/*
 * Finishes a maintenance task's progress. The API call sends the task, customer and coded object
 * ids, and the base constructor receives the Finished status. After the online run, every object
 * on the cached maintenance task is flagged finished, and then the base class's own post-online
 * step runs.
 */
using System;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Operations.PJP
{
    [OnlineActionMessage("MaintenanceTaskPage_FinishedProgress", false)]
    public class FinishMaintenanceTaskProgressOperation : UpdateMaintenanceTaskStatusOperation
    {
        public FinishMaintenanceTaskProgressOperation(long id, long codedObjectId, Guid customerId)
            : base(id, codedObjectId, customerId, Caltevia.Manager.Mobile.Model.TaskStatus.Finished)
        {
        }

        protected override async Task OnOnlineExecuted(ObjectCache cache)
        {
            var maintenanceTaskCacheKey = cache.CreateKeyForMaintenanceTask(CodedObjectId, CustomerId, Id);

            var task = await cache.GetObject<Caltevia.Manager.Mobile.Model.MaintenanceTask>(maintenanceTaskCacheKey);

            foreach (var o in task.Objects)
            {
                o.Finished = true;
            }

            // The task is written back under the same key so later reads of it see the flags.
            await cache.InsertObject(maintenanceTaskCacheKey, task);

            await base.OnOnlineExecuted(cache);
        }

        protected override Task ExecuteApiOperation(ServerIntegration.GMApiClient api)
        {
            return api.FinishMaintenanceTaskProgress(Id, CustomerId, CodedObjectId);
        }
    }
}
