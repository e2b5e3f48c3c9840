/*
 * Marks one maintenance job as not finished: the base class clears the cached Finished flag, and
 * ExecuteApiOperation sends the undone request with the job and customer ids.
 */
using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Operations.PJP
{
    public class MarkMaintenanceJobUnDoneOperation : MarkMaintenanceJobStatusOperation
    {
        public MarkMaintenanceJobUnDoneOperation(long maintenanceTaskId, long maintenanceJobId, long codedObjectId, Guid customerId) :
            base(maintenanceTaskId, maintenanceJobId, codedObjectId, customerId, false)
        {}

        protected override Task ExecuteApiOperation(GMApiClient api)
        {
            return api.MarkMaintenanceJobUnDone(MaintenanceJobId, CustomerId);
        }
    }
}
