/*
 * Base for operations that change a task's status through an API call that subclasses define, then
 * apply DesiredStatus to every cached copy of the task. Online, the API call runs first, and the
 * cache changes only if the task is found; subclasses may swallow API failures through
 * OnApiOperationFailed. Offline, the cached status changes at once, and a
 * DelayedCodedObjectTaskStatusChangeAction is returned that replays the API call later or restores
 * the earlier status on rollback. Virtual hooks let subclasses add cache work around the status
 * change.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Newtonsoft.Json;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Operations
{
    public abstract class UpdateCodedObjectTaskStatusOperation : Operation
    {
        public long Id { get; set; }

        public string Comment { get; set; }

        public long CodedObjectId { get; set; }

        public Guid CustomerId { get; set; }

        public TaskStatus DesiredStatus { get; set; }

        protected UpdateCodedObjectTaskStatusOperation(long id, string comment, long codedObjectId, Guid customerId, TaskStatus desiredStatus)
        {
            Id = id;
            Comment = comment;
            CodedObjectId = codedObjectId;
            CustomerId = customerId;
            DesiredStatus = desiredStatus;
        }

        public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
        {
            try
            {
                await ExecuteApiOperation(api);
                var task = await FindTask(cache);
                if (task != null)
                {
                    // Hooks run in the order OnTaskUpdating, status update, OnOnlineExecuted. None
                    // of them run when the task is not cached.
                    await OnTaskUpdating(task, cache);
                    await cache.UpdateTask(Id, CodedObjectId, CustomerId, t => t.Status = DesiredStatus);
                    await OnOnlineExecuted(cache);
                }
            }
            catch (GMApiException e)
            {
                // The subclass decides whether the failure can be ignored. The default returns
                // false, so the exception is rethrown with its original stack. Exceptions of other
                // types are not caught here.
                var wasTaskAlreadyProcessedInFuture = await OnApiOperationFailed(cache, api, e);

                if (!wasTaskAlreadyProcessedInFuture)
                {
                    throw;
                }
            }
        }

        protected abstract Task ExecuteApiOperation(GMApiClient api);

        protected virtual Task OnOnlineExecuted(ObjectCache cache)
        {
            return Task.FromResult(true);
        }

        protected virtual Task OnDelayedActionCreated(ObjectCache cache)
        {
            return Task.FromResult(true);
        }

        protected virtual Task OnTaskUpdating(CodedObjectTask task, ObjectCache cache)
        {
            return Task.FromResult(true);
        }

        protected virtual Task<bool> OnApiOperationFailed(ObjectCache cache, GMApiClient api, Exception e)
        {
            return Task.FromResult(false);
        }

        public override async Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            var task = await FindTask(cache);
            // Stays Unknown when the task is not cached. The delayed action is still returned, so
            // the API call is replayed later.
            var previousStatus = TaskStatus.Unknown;
            if (task != null)
            {
                previousStatus = task.Status;
                await OnTaskUpdating(task, cache);
                await cache.UpdateTask(Id, CodedObjectId, CustomerId, t => t.Status = DesiredStatus);
                await OnDelayedActionCreated(cache);
            }

            return new DelayedCodedObjectTaskStatusChangeAction(this, previousStatus);
        }

        /// <summary>
        /// Appends the task to the own-tasks list only when that list is already cached, without
        /// checking for an existing entry.
        /// </summary>
        protected static async Task AddTaskToOwnTasks(CodedObjectTask task, ObjectCache cache)
        {
            var cacheKey = cache.CreateKeyForOwnTasks();
            var tasks = await cache.GetObjectOrDefault<CodedObjectTaskList>(cacheKey);

            if (tasks != null)
            {
                tasks.Tasks.Add(task);
                await cache.InsertObject(cacheKey, tasks);
            }
        }

        protected async Task<CodedObjectTask> FindTask(ObjectCache cache)
        {
            var tasks = await cache.GetObjectOrDefault<CodedObjectTaskList>(cache.CreateKeyForCodedObjectTaskList(CodedObjectId, CustomerId));
            // The associated object's list is searched by ProjectId alone. The own-tasks fallback
            // instead matches customer, coded object and id through FindTask.
            var task = tasks?.Tasks.FirstOrDefault(t => t.ProjectId == Id);

            // If task was not found in associated object task list, check own tasks
            return task ?? await GetTaskFromOwnTasks(cache);
        }

        private async Task<CodedObjectTask> GetTaskFromOwnTasks(ObjectCache cache)
        {
            return (await cache.GetObjectOrDefault<CodedObjectTaskList>(cache.CreateKeyForOwnTasks()))?.FindTask(CustomerId, CodedObjectId, Id);
        }

        public class DelayedCodedObjectTaskStatusChangeAction : DelayedOnlineAction
        {
            /// <summary>
            /// Serialized with the action so rollback can restore the status the task had before
            /// the offline change.
            /// </summary>
            [JsonProperty]
            private readonly TaskStatus previousStatus;
            public UpdateCodedObjectTaskStatusOperation Operation { get; set; }

            public DelayedCodedObjectTaskStatusChangeAction(UpdateCodedObjectTaskStatusOperation operation, TaskStatus previousStatus)
            {
                this.previousStatus = previousStatus;
                Operation = operation;
            }

            public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
            {
                try
                {
                    // Only the API call is replayed. The cache already holds the desired status
                    // from the offline pass.
                    await Operation.ExecuteApiOperation(api);

                    return Success();
                }
                catch (Exception e)
                {
                    // Retryable GMApiExceptions are reported as retryable. Every other exception,
                    // including non-retryable API errors, produces a fatal error whose
                    // notification names the task id.
                    return e is GMApiException apiException && apiException.IsRetryable ?
                        RetryableError(e) :
                        FatalError(
                            (notif, r) => {
                                notif.Message = string.Format(r.GetText("ServiceRequest_Offline_UpdateStatusFailed"), Operation.Id);
                                notif.CodedObjectId = Operation.CodedObjectId;
                                notif.CustomerId = Operation.CustomerId;
                                notif.SourceObjectId = Operation.Id;
                                notif.SourceObjectType = SourceObjectType.Task;
                            },
                            e);
                }
            }

            public override async Task RollbackOfflineAction(ObjectCache cache)
            {
                // Writes the saved status back to every cached copy through UpdateTask. When the
                // task was not cached offline, the saved value is TaskStatus.Unknown.
                await cache.UpdateTask(Operation.Id, Operation.CodedObjectId, Operation.CustomerId, task => task.Status = previousStatus);
            }
        }
    }
}
