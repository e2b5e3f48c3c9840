/*
 * Date range with a start and an end; AuditTemplateSimpleRm holds a list of these as its audit
 * periods.
 */
using System;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    public class AuditPeriodRm
    {
        /// <summary>
        /// Schedule.start_day
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Schedule.end_day
        /// </summary>
        public DateTime EndDate { get; set; }
    }
}
