/*
 * Base for service request status changes, built on the coded-object task status flow. Whether the
 * change runs online or is queued as a delayed action, the comment is first appended to the cached
 * service request and then the base hook runs. A 400 reply saying the request is already in that
 * state refreshes the cache from the server and is rethrown as a 409 conflict. Subclasses call
 * SyncStatusChangeWithCache after a successful API call.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Operations.PPP
{
    public abstract class UpdateServiceRequestStatusOperation : UpdateCodedObjectTaskStatusOperation
    {
        private readonly ICurrentUserProvider currentUserProvider;
        
        protected UpdateServiceRequestStatusOperation(long id, string comment, long codedObjectId, Guid customerId, Model.TaskStatus desiredStatus, ICurrentUserProvider currentUserProvider)
            : base(id, comment, codedObjectId, customerId, desiredStatus)
        {
            this.currentUserProvider = currentUserProvider;
        }

        protected override async Task OnOnlineExecuted(ObjectCache cache)
        {
            await SaveCommentToCache(cache);

            await base.OnOnlineExecuted(cache);
        }

        protected override async Task OnDelayedActionCreated(ObjectCache cache)
        {
            await SaveCommentToCache(cache);

            await base.OnDelayedActionCreated(cache);
        }

        /// <summary>
        /// Only a GMApiException with status 400 gets the special handling; every other failure,
        /// including other API status codes, goes to the base class.
        /// </summary>
        protected override async Task<bool> OnApiOperationFailed(ObjectCache cache, GMApiClient api, Exception e)
        {
            var ex = e as GMApiException;
            if (ex != null && ex.StatusCode == HttpStatusCode.BadRequest)
            {
                return await HandleBadRequest(cache, api, ex);
            }

            return await base.OnApiOperationFailed(cache, api, e);
        }

        private async Task<bool> HandleBadRequest(ObjectCache cache, GMApiClient api, GMApiException ex)
        {
            // Check for specific pattern in exception; Handle conflicted changes
            if (!ex.Message.Contains("already in state"))
            {
                return false;
            }

            if (!await RefreshServiceRequest(cache, api))
            {
                return false;
            }

            // Once the cache matches the server, the error is raised as a 409 that wraps the
            // original error and exception.
            throw new GMApiException(HttpStatusCode.Conflict,
                new GMApiErrorAM { InnerError = ex.Error, Error = "Conflicted, state already in same state." }, ex);
        }

        /// <summary>
        /// Fetches the current request from the server and replaces the cached copy. It then sets
        /// DesiredStatus on the matching entries in the own-task list and the coded-object list; a
        /// missing list or entry is skipped.
        /// </summary>
        private async Task<bool> RefreshServiceRequest(ObjectCache cache, GMApiClient api)
        {
            var sr = await api.GetServiceRequest(Id, CustomerId);

            var cacheKey = cache.CreateKeyForServiceRequest(CodedObjectId, CustomerId, Id);
            await cache.InsertObject(cacheKey, sr);

            var ownTasks = await cache.GetObjectOrDefault<CodedObjectTaskList>(cache.CreateKeyForOwnTasks());
            var codedObjectTasks = await cache.GetObjectOrDefault<CodedObjectTaskList>(cache.CreateKeyForCodedObjectTaskList(CodedObjectId, CustomerId));

            var ownTask = ownTasks?.FindTask(CustomerId, CodedObjectId, Id);
            var codedObjectTask = codedObjectTasks?.FindTask(CustomerId, CodedObjectId, Id);

            if (ownTask != null)
            {
                ownTask.Status = DesiredStatus;
                await cache.InsertObject(cache.CreateKeyForOwnTasks(), ownTasks);
            }

            if (codedObjectTask != null)
            {
                codedObjectTask.Status = DesiredStatus;
                await cache.InsertObject(cache.CreateKeyForCodedObjectTaskList(CodedObjectId, CustomerId), codedObjectTasks);
            }

            return true;
        }

        private async Task SaveCommentToCache(ObjectCache cache)
        {
            var key = cache.CreateKeyForServiceRequest(CodedObjectId, CustomerId, Id);
            await cache.UpdateCachedObject<ServiceRequest>(key, t =>
            {
                // The timestamp is the device's local time, and the author is the current user's
                // display name.
                t.Comments.Add(new Comment { Text = Comment, WrittenAt = DateTime.Now, Author = currentUserProvider.DisplayName });
                return true;
            });
        }

        protected async Task SyncStatusChangeWithCache(long Id, Guid customerId, long codedObjectId, Model.TaskStatus newStatus, ObjectCache cache)
        {
            var cacheKey = cache.CreateKeyForCodedObjectTaskList(codedObjectId, customerId);
            var codedObjCache = await cache.GetObjectOrDefault<CodedObjectTaskList>(cacheKey);
            // Matches the task by comparing ProjectId with the passed id. Only the coded-object
            // task list is updated, not the own-task list, and nothing is written when the list or
            // the task is absent.
            var task = codedObjCache?.Tasks.Find(x => x.ProjectId == Id);
            if (task != null)
            {
                task.Status = newStatus;
                await cache.InsertObject(cacheKey, codedObjCache);
            }
        }
    }
}
