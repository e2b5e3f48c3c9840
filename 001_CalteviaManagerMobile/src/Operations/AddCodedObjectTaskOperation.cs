/*
 * Creates a task on a coded object, either right away through the API or, while offline, as a
 * placeholder task written into cached task lists together with a queued action that calls the API
 * later. Subclasses supply the API call and the service-area lookup, and they may add more cached
 * lists to update. The same set of lists is worked out again for the first insert, for swapping
 * the placeholder for the real task, and for rollback. A placeholder is recognised by ProjectId 0
 * together with the operation's task type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Operations
{
    public abstract class AddCodedObjectTaskOperation : Operation
    {
        /// <summary>
        /// JsonProperty makes Newtonsoft.Json serialize this private readonly field, so a stored
        /// operation keeps its model.
        /// </summary>
        [JsonProperty]
        private readonly CodedObjectTaskCreateModel model;

        [JsonProperty]
        protected TaskType taskType;
        
        protected abstract Task<long> ExecuteApiOperation(GMApiClient api, CodedObjectTaskCreateModel createModel);
        protected abstract Task<IList<NameIdObject>> GetServiceAreas(ObjectCache cache, CodedObjectTaskCreateModel model);

        protected AddCodedObjectTaskOperation(CodedObjectTaskCreateModel model, TaskType taskType)
        {
            this.model = model;
            this.taskType = taskType;
        }

        public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
        {
            // The id returned by the API becomes the ProjectId of the task inserted into the
            // cache.
            var id = await ExecuteApiOperation(api, model);
            await UpdateTaskLists(cache, model, id);
            OnTaskAdded(cache, model);
        }

        public override async Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            // taskId keeps its default of 0 here, which marks the inserted task as a placeholder
            // for later replacement or rollback.
            await UpdateTaskLists(cache, model);
            OnTaskAdded(cache, model);
            // The action keeps a reference to this operation so that it can reuse
            // ExecuteApiOperation, the model and taskType when the connection comes back.
            return new DelayedCodedObjectTaskCreationAction(model, this);
        }

        protected virtual Task<Dictionary<string, CodedObjectTaskList>> GetAdditionalTaskListsToUpdate(ObjectCache cache, CodedObjectTaskCreateModel model)
        {
            // GetTaskListsToUpdate adds keys to the dictionary returned here, so an override that
            // already holds the object's own key makes that Add throw.
            return Task.FromResult<Dictionary<string, CodedObjectTaskList>> (new Dictionary<string, CodedObjectTaskList> ());
        }

        protected virtual async Task<Dictionary<string, CodedObjectTaskList>> GetTaskListsToUpdate(ObjectCache cache)
        {
            var taskLists = await GetAdditionalTaskListsToUpdate(cache, model);
            var codedObject = await cache.GetObjectOrDefault<CodedObjectTaskList> (cache.CreateKeyForCodedObjectTaskList (model.ObjectId, model.CustomerId));
            // A list missing from the cache is replaced by an empty one, so the task is still
            // recorded for the object.
            taskLists.Add (cache.CreateKeyForCodedObjectTaskList (model.ObjectId, model.CustomerId), codedObject ?? new CodedObjectTaskList ());
            var portfolios = await cache.GetObjectOrDefault<FavoritePortfolios> (cache.CreateKeyForFavoritePortfolios ());
            // Null when no favorite portfolios are cached; in that case only the object's own list
            // and any additional lists are updated.
            var parents = portfolios?.GetObjectHierarchy(model.ObjectId, model.CustomerId).ToList();
            // Single throws when the hierarchy holds none or several entries with the object's id.
            if (parents != null && parents.Single(o => o.ObjectId == model.ObjectId).ObjectType == CodedObjectTypes.Facility)
            {
                // Holds every other Facility entry in the hierarchy; for example, hierarchy
                // [facility 7 (the object), facility 3, building 2] adds the list for 3 next to
                // the list for 7.
                var unrelatedFacilityParentObjects = parents
                    .Where(o => o.ObjectId != model.ObjectId && o.ObjectType == CodedObjectTypes.Facility);
                foreach (var facilityParent in unrelatedFacilityParentObjects)
                {
                    var facilityTaskList =
                        await cache.GetObjectOrDefault<CodedObjectTaskList>(
                            cache.CreateKeyForCodedObjectTaskList(facilityParent.ObjectId,
                                model.CustomerId)) ?? new CodedObjectTaskList();
                    taskLists.Add (cache.CreateKeyForCodedObjectTaskList (facilityParent.ObjectId, model.CustomerId), facilityTaskList);
                }
            }
            return taskLists;
        }

        public async Task UpdateTaskLists(ObjectCache cache, CodedObjectTaskCreateModel codedObjectTaskCreateModel, long taskId = 0, bool removePlaceholderTask = false)
        {
            // The service area name is looked up by ServiceAreaId and stays null when no area
            // matches.
            var serviceAreas = await GetServiceAreas(cache, model);
            var listsToUpdate = await GetTaskListsToUpdate (cache);
            foreach (var key in listsToUpdate.Keys)
            {
                var taskList = listsToUpdate[key];
                if (removePlaceholderTask)
                {
                    // Only the first matching placeholder in each list is removed.
                    var originalPlaceholder = taskList.Tasks.FirstOrDefault(t => t.ProjectId == 0 && t.Process == taskType);
                    if (originalPlaceholder != null)
                    {
                        taskList.Tasks.Remove(originalPlaceholder);
                    }
                }
                var newTask = new CodedObjectTask()
                {
                    CodedObject = model.CodedObjectName,
                    ObjectId = model.ObjectId,
                    CustomerId = model.CustomerId,
                    Status = model.StatusForNewTask,
                    Description = model.Description,
                    Process = taskType,
                    ProjectId = taskId,
                    ServiceArea = serviceAreas.FirstOrDefault(s => s.Id == model.ServiceAreaId)?.Name
                };
                // Inserting at index 0 puts the newest task first, and each list is then written
                // back to the cache under its key.
                taskList.Tasks.Insert(0, newTask);
                await cache.InsertObject(key, taskList);
            }
        }

        /// <summary>
        /// Hook called after the cache update on both the online and offline paths, but not when a
        /// delayed action is resumed.
        /// </summary>
        protected virtual void OnTaskAdded(ObjectCache cache, CodedObjectTaskCreateModel model) {}

        public class DelayedCodedObjectTaskCreationAction : DelayedOnlineAction
        {
            public AddCodedObjectTaskOperation Operation { get; set; }
            public CodedObjectTaskCreateModel Model { get; set; }

            public DelayedCodedObjectTaskCreationAction(CodedObjectTaskCreateModel model, AddCodedObjectTaskOperation operation)
            {
                Operation = operation;
                Model = model;
            }

            public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
            {
                try
                {
                    var id = await Operation.ExecuteApiOperation(api, Operation.model);
                    // true removes the placeholder before the task with the real id is inserted,
                    // so the list does not end up holding both.
                    await Operation.UpdateTaskLists(cache, Operation.model, id, true);
                    return Success();
                }
                catch (GMApiException e)
                {
                    // Retryable API errors return without a notification; every other failure
                    // becomes fatal with a notification that points at the coded object.
                    if (e.IsRetryable)
                    {
                        return RetryableError(e);
                    }
                    return FatalError(
                        (notif, r) => {
                            notif.Message = string.Format(r.GetText("CodedObjectTask_Offline_AddFailed"), Model.ObjectId);
                            notif.CodedObjectId = Model.ObjectId;
                            notif.CustomerId = Model.CustomerId;
                            notif.SourceObjectId = Model.ObjectId;
                            notif.SourceObjectType = SourceObjectType.CodedObject;
                            notif.IconType = Operation.taskType;
                        }, e);
                }
                catch(System.Exception e)
                {
                    return FatalError(
                        (notif, r) => {
                            notif.Message = string.Format(r.GetText("CodedObjectTask_Offline_AddFailed"), Model.ObjectId);
                            notif.CodedObjectId = Model.ObjectId;
                            notif.CustomerId = Model.CustomerId;
                            notif.SourceObjectId = Model.ObjectId;
                            notif.SourceObjectType = SourceObjectType.CodedObject;
                            notif.IconType = Operation.taskType;
                        }, e);
                }
            }

            public override async Task RollbackOfflineAction (ObjectCache cache)
            {
                // Only lists that still contain a placeholder are changed and written back.
                var listsToUpdate = await Operation.GetTaskListsToUpdate(cache);
                foreach (var cacheKey in listsToUpdate.Keys)
                {
                    var taskList = listsToUpdate[cacheKey];
                    var originalPlaceholder = taskList?.Tasks.FirstOrDefault(t => t.ProjectId == 0 && t.Process == Operation.taskType);
                    if (originalPlaceholder != null)
                    {
                        taskList.Tasks.Remove(originalPlaceholder);
                        await cache.InsertObject(cacheKey, taskList);
                    }
                }
            }
        }
    }
}
