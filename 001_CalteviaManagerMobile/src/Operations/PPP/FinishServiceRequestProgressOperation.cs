/*
 * Moves a service request to Finished. The base receives the Finished status and the comment, and
 * the API call sends the id, the customer and the comment.
 */
namespace Caltevia.Manager.Mobile.Operations.PPP
{
    [OnlineActionMessage("ServiceRequestView_FinishedProgress", false)]
    public class FinishServiceRequestProgressOperation : UpdateServiceRequestStatusOperation
    {
        private readonly ObjectCache cache;

        public FinishServiceRequestProgressOperation(long id, string comment, long codedObjectId, System.Guid customerId, ICurrentUserProvider currentUserProvider, ObjectCache cache)
            : base(id, comment, codedObjectId, customerId, Model.TaskStatus.Finished, currentUserProvider)
        {
            this.cache = cache;
        }

        protected override async System.Threading.Tasks.Task ExecuteApiOperation(ServerIntegration.GMApiClient api)
        {
            var scrm = await api.FinishServiceRequestProgress(Id, CustomerId, Comment);
            // Only a non-null server reply updates the status in the cached coded-object task
            // list; a null reply leaves the cached status unchanged.
            if (scrm != null)
            {
                await SyncStatusChangeWithCache(Id, CustomerId, CodedObjectId, Model.TaskStatus.Finished, cache);
            }
        }
    }
}
