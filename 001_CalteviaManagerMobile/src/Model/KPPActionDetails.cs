/*
 * Extends an action with its description, budget and budget season, reasons, class, approving
 * process, sub-actions, creator and an audit point reference taken from the REST model.
 */
using System;
using Caltevia.Manager.Model.RestModel.LAP;

namespace Caltevia.Manager.Mobile.Model
{
    public class KPPActionDetails : KPPAction
    {
        public string Description { get; set; }
        public KPPMoney CostBudget { get; set; }
        public DateTime? BudgetSeasonStartsAt { get; set; }
        public DateTime? BudgetSeasonEndsAt { get; set; }

        public KPPActionReason[] Reasons { get; set; }

        public KPPActionClass Class { get; set; }

        public long ApprovingProcessId { get; set; }

        public KPPAction[] SubActions { get; set; }

        public string CreatedBy { get; set; }
        public AuditPointIdentifierRm AuditPoint { get; set; }
    }
}
