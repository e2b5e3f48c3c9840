/*
 * Queued replay of an action creation made offline. When the connection returns, it sends the
 * stored create model to the API and reports success, a retryable error or a fatal error with a
 * localized notification. Rollback removes the placeholder entry that the offline path put into
 * the cached action collection.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Operations.KPP
{
    public class DelayedKPPActionCreation : DelayedOnlineAction
    {
        /// <summary>
        /// Private, but marked [JsonProperty], so Newtonsoft.Json includes it when the delayed
        /// action is serialized.
        /// </summary>
        [JsonProperty] readonly LongTermPlanActionCreateModel newAction;
       
        public DelayedKPPActionCreation(LongTermPlanActionCreateModel newAction)
        {
            this.newAction = newAction;
        }

        public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
        {
            try
            {
                await api.CreateLongTermPlanAction(newAction);
            }
            catch (Exception error)
            {
                // Only a GMApiException flagged IsRetryable is retried; every other failure is
                // fatal and produces a notification naming the action.
                if (error is GMApiException apiException && apiException.IsRetryable)
                    return RetryableError(error);

                return FatalError ((notif, r) =>
                {
                    notif.Message = string.Format (r.GetText ("KPPAction_Offline_CreateFailed"), newAction.Name);
                    notif.CodedObjectId = newAction.ObjectId;
                    notif.CustomerId = newAction.CustomerId;
                    notif.SourceObjectType = SourceObjectType.LongTermPlanningAction;
                }, error);
            }

            // On success the cache is left as it is; the local placeholder stays in the
            // collection.
            return Success();
        }       

        /// <summary>
        /// Undos the offline action by removing item from actioncollection caches.
        /// </summary>
        /// <returns>The offline action.</returns>
        /// <param name="cache">Cache.</param>
        public override async Task RollbackOfflineAction(ObjectCache cache)
        {
            string cacheKey = cache.CreateKeyForActionCollection(newAction.ObjectId, newAction.CustomerId);

            ActionCollection actionCache  = await cache.GetObject<ActionCollection>(cacheKey);
            // Matches on the fields the offline entry was built from, since it has no server Id;
            // only the first match is removed, so of two identical offline entries one remains.
            KPPAction cachedItemToRollback = actionCache.Actions.FirstOrDefault (a => a.Name == newAction.Name && a.CostEstimate == newAction.CostEstimate && a.Status == LongTermPlanningStatus.ExecutionConsidered && a.StartDate.Year == newAction.ScheduledYear);
            if(cachedItemToRollback != null)
            {
                actionCache.Actions.Remove (cachedItemToRollback);
                await cache.InsertStaleObject (cacheKey, actionCache);
            }
        }
    
       

    }
}
#pragma warning restore 1591
