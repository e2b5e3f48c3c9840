/*
 * Adds no behaviour. It forwards every argument, including the desired status, unchanged to
 * UpdateCodedObjectTaskStatusOperation.
 */
using System;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Operations.KMP
{
    public abstract class UpdateMaintenanceNoteStatusOperation : UpdateCodedObjectTaskStatusOperation
    {
        protected UpdateMaintenanceNoteStatusOperation(long id, string comment,
            long codedObjectId, Guid customerId, TaskStatus desiredStatus)
            : base(id, comment, codedObjectId, customerId, desiredStatus)
        {
        }
    }
}
