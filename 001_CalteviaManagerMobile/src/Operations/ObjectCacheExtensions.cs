/*
 * Extension methods that apply an in-place change to a cached task or service request. UpdateTask
 * sends the change to every task list key that may hold a copy of the task. UpdateServiceRequest
 * reads, modifies and writes back a single cached entry.
 */
using System.Linq;
using System.Threading.Tasks;
using System;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Operations
{
    public static class ObjectCacheExtensions
    {
        public static async Task UpdateTask(this ObjectCache cache, long id, long codedObjectId, Guid customerId, Action<CodedObjectTask> modification)
        {
            var favoritePortfolios = await cache.GetObject<FavoritePortfolios>(cache.CreateKeyForFavoritePortfolios());
            // Builds one task-list key per object in the coded object's favorites hierarchy, so
            // every cached list that may contain the task gets the change.
            var relatedObjects = favoritePortfolios.GetObjectHierarchy(codedObjectId, customerId).Select(related => cache.CreateKeyForCodedObjectTaskList(related.ObjectId, customerId)).ToList();
            // Include own tasks, for the case that the associated object is no longer favorited
            relatedObjects.Add(cache.CreateKeyForOwnTasks());


            foreach (var cacheKeyForTasks in relatedObjects)
            {
                await cache.UpdateCachedObject<CodedObjectTaskList>(cacheKeyForTasks, tl => UpdateTaskFromTaskList(id, codedObjectId, customerId, modification, tl));
            }
        }

        private static bool UpdateTaskFromTaskList(long id, long codedObjectId, Guid customerId, Action<CodedObjectTask> modification, CodedObjectTaskList tl)
        {
            var taskToUpdate = tl?.FindTask(customerId, codedObjectId, id);
            // A missing list or a list without the task yields false without calling the
            // modification, so only lists holding the task are changed.
            if (taskToUpdate == null)
            {
                return false;
            }

            modification(taskToUpdate);
            return true;
        }

        /// <summary>
        /// Applies the change to the cached service request; the returned task completes once the
        /// write has finished and carries any exception to the caller.
        /// </summary>
        public static async Task UpdateServiceRequest(this ObjectCache cache, long serviceRequestId, long codedObjectId, Guid customerId, Action<ServiceRequest> modification)
        {
            var cacheKey = cache.CreateKeyForServiceRequest(codedObjectId, customerId, serviceRequestId);

            var sr = await cache.GetObject<ServiceRequest>(cacheKey);

            // A service request that is not cached is left alone, and the modification is never
            // called.
            if (sr != null)
            {
                modification(sr);
                await cache.InsertObject(cacheKey, sr);
            }
        }
    }
}
