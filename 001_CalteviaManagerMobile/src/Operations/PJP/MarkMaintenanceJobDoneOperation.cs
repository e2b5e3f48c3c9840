/*
 * Marks one maintenance job done. The base receives true as its status flag, while the API call
 * sends only the job id and the customer id.
 */
using System;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Operations.PJP
{
    public class MarkMaintenanceJobDoneOperation : MarkMaintenanceJobStatusOperation
    {
        public MarkMaintenanceJobDoneOperation(long maintenanceTaskId, long maintenanceJobId, long codedObjectId, Guid customerId)
            : base(maintenanceTaskId, maintenanceJobId, codedObjectId, customerId, true)
        {
        }

        protected override Task ExecuteApiOperation(ServerIntegration.GMApiClient api)
        {
            return api.MarkMaintenanceJobDone(MaintenanceJobId, CustomerId);
        }
    }
}
