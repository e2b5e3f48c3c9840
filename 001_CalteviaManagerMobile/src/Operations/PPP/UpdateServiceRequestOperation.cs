/*
 * Changes a service request's service area, advice type, urgency and cost center. Each id is
 * resolved against the cached ServiceRequestSettings lists to the full entry, which is stored on
 * the cached request, and the task list entry's ServiceArea name is updated to match. Online, the
 * cache is changed and then the API is called, and the server's history entry is added as a
 * comment. Offline, the same cache changes are made and an UpdateServiceRequest delayed action is
 * returned. That action repeats the API call when the connection resumes, or writes the pre-change
 * request back on rollback.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Operations.PPP
{
    public class UpdateServiceRequestOperation : Operation
    {
        private readonly long id;
        private readonly long codedObjectId;
        private readonly Guid customerId;
        /// <summary>
        /// These ids may be null; on both paths, an id that matches no entry in the settings lists
        /// leaves the related field null.
        /// </summary>
        private readonly long? serviceAreaId;
        private readonly long? adviceTypeId;
        private readonly long? urgencyId;
        private readonly long? costCenterId;

        public UpdateServiceRequestOperation(long id, long codedObjectId, Guid customerId, long? serviceAreaId, long? adviceTypeId, long? urgencyId, long? costCenterId)
        {
            this.id = id;
            this.codedObjectId = codedObjectId;
            this.customerId = customerId;
            this.serviceAreaId = serviceAreaId;
            this.adviceTypeId = adviceTypeId;
            this.urgencyId = urgencyId;
            this.costCenterId = costCenterId;
        }

        /// <summary>
        /// The task list name is written before the API call, but the changed request is only put
        /// back into the cache after the call returns, so a throwing call skips that insert.
        /// </summary>
        public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
        {
            var cacheKey = cache.CreateKeyForServiceRequest(codedObjectId, customerId, id);

            var sr = await cache.GetObject<ServiceRequest>(cacheKey);
            var settings = await cache.GetObject<ServiceRequestSettings>(cache.CreateKeyForServiceRequestSettings(codedObjectId, customerId));

            var request = sr;
            request.ServiceArea = settings.ServiceAreas.FirstOrDefault(sa => sa.Id == serviceAreaId);
            request.AdviceType = settings.AdviceTypes.FirstOrDefault(sa => sa.Id == adviceTypeId);
            request.Urgency = settings.Urgencies.FirstOrDefault(sa => sa.Id == urgencyId);
            request.CostCenter = settings.CostCenters.FirstOrDefault(cc => cc.Id == costCenterId);
            // CreatorCostCenterId takes the raw id even when no cost center matched it.
            request.CreatorCostCenterId = costCenterId;

            await cache.UpdateTask(id, codedObjectId, customerId, t =>
            {
                // Only the name is copied, so a service area id with no match gives a null name.
                t.ServiceArea = request.ServiceArea?.Name;
            });

            var updatedRequest = await api.UpdateServiceRequest(id, customerId, serviceAreaId, adviceTypeId, urgencyId, costCenterId);

            // Adds the server's history entry as the newest comment unless a comment already has
            // its exact timestamp. For example, if the history date equals an existing comment's
            // WrittenAt, nothing is added.
            if (!request.Comments.Any(c => c.WrittenAt == updatedRequest.HistoryData.UpdatedDate))
            {
                request.Comments.Insert(0, new Comment { WrittenAt = updatedRequest.HistoryData.UpdatedDate, Author = updatedRequest.HistoryData.UpdatedByName, Text = updatedRequest.HistoryData.Value });
            }

            await cache.InsertObject(cacheKey, request);
        }

        /// <summary>
        /// Makes the same cache changes as the online path without calling the API, and returns the
        /// action that will send the update later.
        /// </summary>
        public override async Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            // Read before the cache updates and handed to the delayed action as Previous, which
            // RollbackOfflineAction writes back under this key.
            var originalRequest = await cache.GetObject<ServiceRequest>(cache.CreateKeyForServiceRequest(codedObjectId, customerId, id));
            var settings = await cache.GetObject<ServiceRequestSettings>(cache.CreateKeyForServiceRequestSettings(codedObjectId, customerId));

            var serviceArea = settings.ServiceAreas.FirstOrDefault(sa => sa.Id == serviceAreaId);

            await cache.UpdateServiceRequest(id, codedObjectId, customerId, t =>
            {
                t.ServiceArea = serviceArea;
                t.AdviceType = settings.AdviceTypes.FirstOrDefault(sa => sa.Id == adviceTypeId);
                t.Urgency = settings.Urgencies.FirstOrDefault(sa => sa.Id == urgencyId);
                t.CostCenter = settings.CostCenters.FirstOrDefault(cc => cc.Id == costCenterId);
                t.CreatorCostCenterId = costCenterId;
            });

            await cache.UpdateTask(id, codedObjectId, customerId, t =>
            {
                t.ServiceArea = serviceArea?.Name;
            });

            return new UpdateServiceRequest(id, codedObjectId, customerId, serviceAreaId, adviceTypeId, urgencyId, costCenterId, originalRequest);
        }

        /// <summary>
        /// Queued offline update; its public settable properties hold every value needed to send
        /// the update later.
        /// </summary>
        public class UpdateServiceRequest : DelayedOnlineAction
        {
            public long? ServiceAreaId { get; set; }
            public long? AdviceTypeId { get; set; }
            public long? UrgencyId { get; set; }
            public long? CostCenterId { get; set; }
            /// <summary>
            /// The request as cached before the offline change; only RollbackOfflineAction reads
            /// it.
            /// </summary>
            public ServiceRequest Previous { get; set; }
            public long Id { get; set; }
            public long CodedObjectId { get; set; }
            public Guid CustomerId { get; set; }
            public Model.TaskStatus PreviousStatus { get; set; }

            public UpdateServiceRequest()
            {
            }

            public UpdateServiceRequest(long id, long codedObjectId, Guid customerId, long? serviceAreaId, long? adviceTypeId, long? urgencyId, long? costCenterId, ServiceRequest previous)
            {
                ServiceAreaId = serviceAreaId;
                AdviceTypeId = adviceTypeId;
                UrgencyId = urgencyId;
                CostCenterId = costCenterId;
                Previous = previous;
                Id = id;
                CodedObjectId = codedObjectId;
                CustomerId = customerId;
            }

            /// <summary>
            /// Sends the stored ids to the API and adds the server's history entry as a comment,
            /// using the same timestamp check as the online path. A GMApiException marked retryable
            /// gives a retryable result; any other failure gives a fatal result whose notification
            /// points at this task.
            /// </summary>
            public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
            {
                try
                {
                    var cacheKey = cache.CreateKeyForServiceRequest(CodedObjectId, CustomerId, Id);
                    var request = await cache.GetObject<ServiceRequest>(cacheKey);

                    var updatedRequest = await api.UpdateServiceRequest(Id, CustomerId, ServiceAreaId, AdviceTypeId, UrgencyId, CostCenterId);

                    if (!request.Comments.Any(c => c.WrittenAt == updatedRequest.HistoryData.UpdatedDate))
                    {
                        request.Comments.Insert(0, new Comment { WrittenAt = updatedRequest.HistoryData.UpdatedDate, Author = updatedRequest.HistoryData.UpdatedByName, Text = updatedRequest.HistoryData.Value });
                    }

                    await cache.InsertObject(cacheKey, request);

                    return Success();
                }
                catch (GMApiException ex)
                {
                    if (ex.IsRetryable)
                    {
                        return RetryableError(ex);
                    }

                    return FatalError((notif, r) =>
                    {
                        notif.Message = string.Format(r.GetText("ServiceRequest_Offline_UpdateFailed"), Id);
                        notif.CodedObjectId = CodedObjectId;
                        notif.CustomerId = CustomerId;
                        notif.SourceObjectId = Id;
                        notif.SourceObjectType = SourceObjectType.Task;
                    }, ex);
                }
                catch (Exception ex)
                {
                    // Any exception that is not a GMApiException is treated as fatal and is never
                    // retried.
                    return FatalError((notif, r) =>
                    {
                        notif.Message = string.Format(r.GetText("ServiceRequest_Offline_UpdateFailed"), Id);
                        notif.CodedObjectId = CodedObjectId;
                        notif.CustomerId = CustomerId;
                        notif.SourceObjectId = Id;
                        notif.SourceObjectType = SourceObjectType.Task;
                    }, ex);
                }
            }

            /// <summary>
            /// Restores only the cached service request; the task list's ServiceArea name set
            /// offline is not changed here.
            /// </summary>
            public override async Task RollbackOfflineAction(ObjectCache cache)
            {
                var cacheKey = cache.CreateKeyForServiceRequest(CodedObjectId, CustomerId, Id);
                await cache.InsertObject(cacheKey, Previous);
            }
        }
    }
}
