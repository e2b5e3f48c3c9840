/*
 * Base for long-term planning action operations that change the local cache before the server
 * call. Online, ExecuteOnline updates the cache and then calls the API at once. Offline,
 * ExecuteOffline updates the cache and returns a delayed action that holds this operation. When
 * the connection resumes, the delayed action replays only the API call and reports a retryable or
 * fatal result, and it can undo the cache change through RollbackCachedCopy. Subclasses supply the
 * three hooks: cache update, cache rollback and API call.
 */
using System;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.ServerIntegration;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Subjects;
using System.Net.Http;
using Polly;
using Xamarin.Essentials;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Api;

namespace Caltevia.Manager.Mobile.Operations.KPP
{
    public abstract class LongTermPlanningActionOperation : Operation
    {
        /// <summary>
        /// Argument order matters: reason comes before userAction, and objectId is stored as
        /// CodedObjectId.
        /// </summary>
        public LongTermPlanningActionOperation(long objectId, long actionId, long approvingProcessId,
            Guid customerId, string reason, bool userAction)
        {
            CodedObjectId = objectId;
            ActionId = actionId;
            ApprovingProcessId = approvingProcessId;
            CustomerId = customerId;
            UserAction = userAction;
            Reason = reason;
        }

        public long ActionId { get; set; }

        public Guid CustomerId { get; set; }

        public bool UserAction { get; set; }

        public string Reason { get; set; }

        public long CodedObjectId { get; set; }

        public long ApprovingProcessId { get; set; }

        public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
        {
            // The cache is changed before the server call. If ExecuteApiOperation throws, the
            // exception goes to the caller and this method does not call RollbackCachedCopy.
            await UpdateCachedCopy(cache);
            await ExecuteApiOperation(api);
        }
       
        public override async Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            await UpdateCachedCopy(cache);
            // The delayed action keeps a reference to this operation, so the property values at
            // replay time are the ones sent to the server.
            return new LongTermPlanningActionDelayedAction(this);
        }

        protected abstract Task UpdateCachedCopy(ObjectCache cache);
        protected abstract Task RollbackCachedCopy(ObjectCache cache);
        protected abstract Task ExecuteApiOperation(GMApiClient api);

        public class LongTermPlanningActionDelayedAction : DelayedOnlineAction
        {
            public LongTermPlanningActionDelayedAction(LongTermPlanningActionOperation operation)
            {
                Operation = operation;
            }

            public LongTermPlanningActionOperation Operation { get; private set; }

            public async override Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
            {
                try
                {
                    // Only the API call is replayed, because the cache was already updated when
                    // the operation ran offline.
                    await Operation.ExecuteApiOperation(api);
                    return Success();
                }
                catch (GMApiException apiEx)
                {
                    // Errors the API marks as retryable are returned as retryable, with no
                    // notification built.
                    if (apiEx.IsRetryable)
                        return RetryableError(apiEx);

                    // Non-retryable API errors become fatal. The notification puts ActionId into
                    // the localized "change failed" text and links the notification to the coded
                    // object, the customer and the action.
                    return FatalError(
                        (notif, r) => {
                            notif.Message = string.Format(r.GetText("LongTermPlanning_Offline_ChangeFailed"), this.Operation.ActionId);
                            notif.CodedObjectId = this.Operation.CodedObjectId;
                            notif.CustomerId = this.Operation.CustomerId;
                            notif.SourceObjectId = this.Operation.ActionId;
                            notif.SourceObjectType = SourceObjectType.LongTermPlanningAction;
                        },
                        apiEx);
                }
                catch (Exception ex)
                {
                    // Any other exception gets the same fatal notification as a non-retryable API
                    // error.
                    return FatalError(
                        (notif, r) => {
                            notif.Message = string.Format(r.GetText("LongTermPlanning_Offline_ChangeFailed"), this.Operation.ActionId);
                            notif.CodedObjectId = this.Operation.CodedObjectId;
                            notif.CustomerId = this.Operation.CustomerId;
                            notif.SourceObjectId = this.Operation.ActionId;
                            notif.SourceObjectType = SourceObjectType.LongTermPlanningAction;
                        },
                        ex);
                }
            }

            public async override Task RollbackOfflineAction(ObjectCache cache)
            {
                // Undoes the offline cache change through the subclass hook, using the same
                // ActionId and CustomerId that built the cache key.
                await Operation.RollbackCachedCopy(cache);
            }
        }
    }
}
