/*
 * Input for creating a service request, with optional advice type, urgency and audit ids, the
 * reporting customer and attached files.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class ServiceRequestCreateModel : CodedObjectTaskCreateModel
    {
        /// <summary>
        /// Service requests always start with status New.
        /// </summary>
        public ServiceRequestCreateModel()
        {
            this.StatusForNewTask = Model.TaskStatus.New;
        }

        public long? AdviceTypeId { get; set; }
        public long? UrgencyId { get; set; }

        public long? AuditPointId { get; set; }
        public long? AuditId { get; set; }

        public ServiceRequestCustomer Customer { get; set; }

        public ICollection<DocumentFile> Files { get; set; }
    }
}
