/*
 * Reopens a service request by moving it back to the New status. It uses the same flow as
 * finishing: an API call with the id, customer and comment, then a status sync in the cache.
 */
namespace Caltevia.Manager.Mobile.Operations.PPP
{
    public class ReopenServiceRequestProgressOperation : UpdateServiceRequestStatusOperation
    {
        private readonly ObjectCache cache;

        public ReopenServiceRequestProgressOperation(long id, string comment, long codedObjectId, System.Guid customerId, ICurrentUserProvider currentUserProvider, ObjectCache cache)
            : base(id, comment, codedObjectId, customerId, Model.TaskStatus.New, currentUserProvider)
        {
            this.cache = cache;
        }

        protected override async System.Threading.Tasks.Task ExecuteApiOperation(ServerIntegration.GMApiClient api)
        {
            var scrm = await api.ReopenServiceRequest(Id, CustomerId, Comment);
            // A null reply skips the cache sync, so the cached task list keeps its old status.
            if (scrm != null)
            {
                await SyncStatusChangeWithCache(Id, CustomerId, CodedObjectId, Model.TaskStatus.New, cache);
            }
        }
    }
}
