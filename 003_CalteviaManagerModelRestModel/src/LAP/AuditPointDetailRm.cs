/*
 * Audit point extended for a detail view, adding its group, the answers offered for it, who last
 * updated it and when, and counts of related service requests and procedures.
 */
using System;
using System.Collections.Generic;

using Caltevia.Manager.Model.RestModel.OHP;
using Caltevia.Manager.Model.RestModel.PPP;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    public class AuditPointDetailRm : AuditPointRm
    {
        /// <summary>
        /// Grandparent of this measurement
        /// </summary>
        public AuditGroupSimpleRm AuditGroup { get; set; }

        /// <summary>
        /// Answers offered for this point, each with an id, text and grade.
        /// </summary>
        public IEnumerable<AuditAnswerRm> Answers { get; set; }

        /// <summary>
        /// Person who last updated this measurement
        /// </summary>
        public PersonSimpleRm UpdatedBy { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// Counts of related service requests and procedures.
        /// </summary>
        public ServiceRequestCountRm ServiceRequestCounts { get; set; }
        public ProcedureCountRm ProcedureCounts { get; set; }
    }
}
