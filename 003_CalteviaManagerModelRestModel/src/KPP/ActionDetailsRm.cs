using System;
using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Model.RestModel.LAP;
using Caltevia.Manager.Model.RestModel.OHP;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Detailed information about an action.
    /// </summary>
    public class ActionDetailsRm : ActionRm
    {
        /// <summary>
        /// Description of action
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Budgeted cost of action.
        /// </summary>
        [Obsolete("Use BudgetCost instead.")]
        public Decimal? CostBudget { get; set; }

        /// <summary>
        /// Budgeted cost of action.
        /// </summary>
        public MonetaryAmountRm BudgetCost { get; set; }

        /// <summary>
        /// Budget start date of the money spending season, which the action has been planned for.
        /// </summary>
        public DateTime? BudgetSeasonStartsAt { get; set; }

        /// <summary>
        /// Budget end date of the money spending season, which the action has been planned for.
        /// </summary>
        public DateTime? BudgetSeasonEndsAt { get; set; }

        /// <summary>
        /// Information about the action's action class.
        /// </summary>
        public ActionClassSimpleRm Class { get; set; }

        /// <summary>
        /// Information about the action's action account.
        /// </summary>
        public ActionAccountSimpleRm Account { get; set; }

        /// <summary>
        /// Information about the action's action reasons.
        /// </summary>
        public ICollection<ActionReasonSimpleRm> Reasons { get; set; }

        /// <summary>
        /// Sub Actions of actions.
        /// </summary>
        public ICollection<ActionRm> SubActions { get; set; }

        /// <summary>
        /// The execution manager or null if none has been assigned.
        /// </summary>
        public ExecutionManagerRm ExecutionManager { get; set; }

        /// <summary>
        /// DateTime when these actions have been created
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Reference to the person who has created these values.
        /// </summary>
        public PersonSimpleRm CreatedBy { get; set; }

        /// <summary>
        /// DateTime when these actions have been modified
        /// </summary>
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// Reference to the person who has updated these values.
        /// </summary>
        public PersonSimpleRm UpdatedBy { get; set; }

        /// <summary>
        /// AuditPoint point which the action is related to.
        /// </summary>
        public AuditPointIdentifierRm AuditPoint { get; set; }
    }
}
