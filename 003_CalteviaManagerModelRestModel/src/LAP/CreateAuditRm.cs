using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    /// <summary>
    /// Request to create an audit from a template. The end date comes from the template, not from
    /// the caller.
    /// </summary>
    public class CreateAuditRm
    {
        /// <summary>
        /// Id of the template to base the audit on
        /// </summary>
        public long AuditTemplateId { get; set; }

        /// <summary>
        /// Guid of the user performing the audit
        /// </summary>
        public Guid AuditorGuid { get; set; }

        /// <summary>
        /// Id of the object the audit is performed
        /// </summary>
        public long ObjectId { get; set; }
        
        /// <summary>
        /// Optional service area id's to include only a subset of audit points for the audit
        /// Area IDs can be fetched from the Audit Settings
        /// </summary>
        public List<long> ServiceAreaIds { get; set; }

        /// <summary>
        /// Start date of the audit, end date is determined by the audit template
        /// </summary>
        public DateTime StartDate { get; set; }
    }
}
