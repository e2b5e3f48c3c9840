using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    /// <summary>
    /// Choices offered before an audit is created.
    /// </summary>
    public class AuditSettingsRm
    {
        public AuditSettingsRm()
        {
            // Templates start as an empty list, so adding needs no null check; ServiceAreas stays
            // null until it is set.
            AuditTemplates = new List<AuditTemplateSimpleRm>();
        }

        public List<AuditTemplateSimpleRm> AuditTemplates { get; set; }
        public List<ServiceAreaSimpleRm> ServiceAreas { get; set; }
    }
}
