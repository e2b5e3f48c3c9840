/*
 * Base for maintenance task status changes; it passes the id, null as the second argument, the
 * coded object, the customer and the target status to the coded-object task status operation.
 */
using System;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Operations.PJP
{
    public abstract class UpdateMaintenanceTaskStatusOperation : UpdateCodedObjectTaskStatusOperation
    {
        protected UpdateMaintenanceTaskStatusOperation(long id, long codedObjectId, Guid customerId, TaskStatus desiredStatus) :
            base(id, null, codedObjectId, customerId, desiredStatus)
        {
        }
    }
}
