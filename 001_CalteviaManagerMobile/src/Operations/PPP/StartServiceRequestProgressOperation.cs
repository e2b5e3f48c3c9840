using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Operations.PPP
{
    public class StartServiceRequestProgressOperation : UpdateServiceRequestStatusOperation
    {
        private readonly ObjectCache cache;

        public StartServiceRequestProgressOperation(long id, string comment, long codedObjectId, Guid customerId, ICurrentUserProvider currentUserProvider, ObjectCache cache)
            : base(id, comment, codedObjectId, customerId, Model.TaskStatus.InProgress, currentUserProvider)
        {
            this.cache = cache;
        }

        protected override async Task ExecuteApiOperation(GMApiClient api)
        {
            // The task list in the cache is updated only when the server returns a result, so a
            // null response keeps the old status.
            var scrm = await api.StartServiceRequestProgress(Id, CustomerId, Comment);
            if (scrm != null)
            {
                await SyncStatusChangeWithCache(Id, CustomerId, CodedObjectId, Model.TaskStatus.InProgress, cache);
            }
        }

        protected override Task OnTaskUpdating(CodedObjectTask task, ObjectCache cache)
        {
            // Add the task to own task's list since it's safe to assume that if the user is starting a progress,
            // it will then also be assigned to that same person
            return AddTaskToOwnTasks(task, cache);
        }
    }
}
