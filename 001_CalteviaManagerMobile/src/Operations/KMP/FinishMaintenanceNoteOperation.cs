/*
 * Finishes a maintenance note. The base gets TaskStatus.Finished as the desired status, and the
 * server call sends the note id, the customer and the comment. The attribute names a localized
 * progress-message resource.
 */
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using System;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Operations.KMP
{
    [OnlineActionMessage("MaintenanceNoteView_FinishedProgress", false)]
    public class FinishMaintenanceNoteOperation : UpdateMaintenanceNoteStatusOperation
    {
        public FinishMaintenanceNoteOperation(long id, string comment,
            long codedObjectId, Guid customerId)
            : base(id, comment, codedObjectId, customerId, Model.TaskStatus.Finished)
        {
        }

        protected override Task ExecuteApiOperation(GMApiClient api)
        {
            return api.FinishMaintenanceNote(Id, CustomerId, Comment);
        }
    }
}
