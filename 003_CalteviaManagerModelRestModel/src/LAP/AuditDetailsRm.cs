/*
 * Full view of an audit: everything in AuditRm, plus its groups with their audit points, the
 * auditor's Guid and a numeric phase.
 */
using System;
using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel.OHP;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    public class AuditDetailsRm : AuditRm
    {
        /// <summary>
        /// Each entry is a group together with its own audit points.
        /// </summary>
        public List<AuditDataRm> AuditGroups { get; set; }
        public Guid? AuditorGuid { get; set; }

        /// <summary>
        /// 1 = in progress
        /// 2 = finished(only one)
        /// 3 = opted out
        /// </summary>
        public int Phase { get; set; }
    }
}
