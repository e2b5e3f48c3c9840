/*
 * Sets the Finished flag of one job inside a cached maintenance task and reports the change to the
 * server through the subclass's ExecuteApiOperation. Online, the cache is written first and the
 * API call follows, so an API failure reaches the caller with the cache already changed. Offline,
 * the same cache update is made, and a nested delayed action is returned. That action replays the
 * API call when the connection resumes, and on rollback it writes the opposite flag back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Operations.PJP
{
    public abstract class MarkMaintenanceJobStatusOperation : Operation
    {
        /// <summary>
        /// finished is the value written into the cached job; each subclass fixes it, for example
        /// false for undone.
        /// </summary>
        protected MarkMaintenanceJobStatusOperation(long maintenanceTaskId, long maintenanceJobId, long codedObjectId, Guid customerId, bool finished)
        {
            MaintenanceTaskId = maintenanceTaskId;
            MaintenanceJobId = maintenanceJobId;
            CodedObjectId = codedObjectId;
            CustomerId = customerId;
            Finished = finished;
        }

        protected abstract Task ExecuteApiOperation(GMApiClient api);
        
        public long MaintenanceTaskId { get; set; }
        public long MaintenanceJobId { get; set; }
        public long CodedObjectId { get; set; }
        public Guid CustomerId { get; set; }
        public bool Finished { get; set; }

        public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
        {
            var maintenanceTaskCacheKey = cache.CreateKeyForMaintenanceTask(CodedObjectId, CustomerId, MaintenanceTaskId);

            var maintenanceTask = await cache.GetObject<MaintenanceTask>(maintenanceTaskCacheKey);

            // SingleOrDefault yields null when no job has the id, so the assignment then throws
            // NullReferenceException; two matching jobs throw InvalidOperationException.
            maintenanceTask.Objects.SingleOrDefault(o => o.Id == MaintenanceJobId).Finished = Finished;
            
            await cache.InsertObject<MaintenanceTask>(maintenanceTaskCacheKey, maintenanceTask);

            // The server is told only after the cached task has been saved.
            await ExecuteApiOperation(api);
        }

        public override async Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            var maintenanceTaskCacheKey = cache.CreateKeyForMaintenanceTask(CodedObjectId, CustomerId, MaintenanceTaskId);

            MaintenanceTask maintenanceTask = await cache.GetObject<MaintenanceTask>(maintenanceTaskCacheKey);

            maintenanceTask.Objects.SingleOrDefault(o => o.Id == MaintenanceJobId).Finished = Finished;

            await cache.InsertObject<MaintenanceTask>(maintenanceTaskCacheKey, maintenanceTask);

            return new DelayedMarkMaintenanceJobDoneChangeAction(this);
        }

        /// <summary>
        /// Keeps the original operation so the delayed replay reuses its ids, Finished value and
        /// API call.
        /// </summary>
        public class DelayedMarkMaintenanceJobDoneChangeAction : DelayedOnlineAction
        {
            private readonly MarkMaintenanceJobStatusOperation operation;
            
            public DelayedMarkMaintenanceJobDoneChangeAction(MarkMaintenanceJobStatusOperation operation)
            {
                this.operation = operation;
            }

            public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
            {
                try
                {
                    await operation.ExecuteApiOperation(api);

                    return Success();
                }
                catch (GMApiException ex)
                {
                    // Retryable API errors leave the action to be tried again later; any other API
                    // error becomes fatal and produces a notification.
                    if (ex.IsRetryable)
                        return RetryableError(ex);
                    else
                        return FatalError((notif, res) =>
                        {
                            // The localized text gets three format arguments in this order: job
                            // id, coded object id, then job id again.
                            notif.Message = string.Format(res.GetText("MaintenanceJob_Offline_StatusFailed"), operation.MaintenanceJobId, operation.CodedObjectId, operation.MaintenanceJobId);
                            notif.CodedObjectId = operation.CodedObjectId;
                            notif.CustomerId = operation.CustomerId;
                            notif.SourceObjectId = operation.MaintenanceTaskId;
                            // The notification points back to the maintenance task, using
                            // MaintenanceTaskId as the source object.
                            notif.SourceObjectType = SourceObjectType.Task;
                            notif.IconType = TaskType.MaintenanceTask;
                        }, ex);
                }
                catch (Exception ex)
                {
                    // Exceptions that are not GMApiException are always treated as fatal, with the
                    // same notification as above.
                    return FatalError((notif, res) =>
                    {
                        notif.Message = string.Format(res.GetText("MaintenanceJob_Offline_StatusFailed"), operation.MaintenanceJobId, operation.CodedObjectId, operation.MaintenanceJobId);
                        notif.CodedObjectId = operation.CodedObjectId;
                        notif.CustomerId = operation.CustomerId;
                        notif.SourceObjectId = operation.MaintenanceTaskId;
                        notif.SourceObjectType = SourceObjectType.Task;
                        notif.IconType = TaskType.MaintenanceTask;
                    }, ex);
                }
            }
            
            public override async Task RollbackOfflineAction(ObjectCache cache)
            {
                var maintenanceTaskCacheKey = cache.CreateKeyForMaintenanceTask(operation.CodedObjectId, operation.CustomerId, operation.MaintenanceTaskId);

                var maintenanceTask = await cache.GetObject<MaintenanceTask>(maintenanceTaskCacheKey);

                // Restores the flag by negating Finished. For example, if the job was marked
                // finished offline (true), rollback writes false. If the flag already had that
                // value before the offline change, rollback flips it rather than restoring it.
                maintenanceTask.Objects.SingleOrDefault(o => o.Id == operation.MaintenanceJobId).Finished = !operation.Finished;

                await cache.InsertObject<MaintenanceTask>(maintenanceTaskCacheKey, maintenanceTask);
            }
        }
    }
}
