using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    /// <summary>
    /// A template together with its scheduled periods.
    /// </summary>
    public class AuditTemplateSimpleRm
    {
        /// <summary>
        /// TechAudit.Dyn_id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// TechAudit.Title
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Schedule.start_day and end_day for each
        /// </summary>
        public List<AuditPeriodRm> AuditPeriods { get; set; }

    }
}
