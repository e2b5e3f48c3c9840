/*
 * Summary of one audit: id, title, memo, optional start and end dates, the auditor, the service
 * areas it covers and its task status. AuditDetailsRm inherits all of these and adds groups and a
 * phase.
 */
using System;
using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Model.RestModel.OHP;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    public class AuditRm
    {
        /// <summary>
        /// TechAudit.TechAudit_id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// TechAudit.Title
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// AuditData.MemoText
        /// </summary>
        public string Memo { get; set; }

        /// <summary>
        /// AuditData.TechAudit_start_day
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// AuditData.TechAudit_end_day
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Contact details of the person doing the audit.
        /// </summary>
        public PersonSimpleRm Auditor { get; set; }

        /// <summary>
        /// Service areas included in this audit.
        /// </summary>
        public IEnumerable<ServiceAreaSimpleRm> ServiceAreas { get; set; }

        public TaskStatusRm Status { get; set; }
    }
}
