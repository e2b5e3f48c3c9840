/*
 * Plain data holder for one audit: its coded object, name, task status and point groups, with no
 * change notification.
 */
using System.Collections.Generic;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public class AuditVM
    {
        public string CodedObjectName { get; set; }
        public long CodedObjectId { get; set; }

        public string AuditName { get; set; }

        public TaskStatus Status { get; set; }

        public List<AuditGroupVM> Groups { get; set; }
    }
}
