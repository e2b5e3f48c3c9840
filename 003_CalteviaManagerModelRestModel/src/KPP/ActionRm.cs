using System;
using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Minimal information about an action.
    /// </summary>
    public class ActionRm
    {
        #region Properties

        /// <summary>
        /// Action id, used by ActionId members of the approval and document classes to reference
        /// this action.
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// Identifier of the object associated with action.
        /// </summary>
        public CodedObjectNameRm Object { get; set; }

        /// <summary>
        /// Type of action.
        /// </summary>
        public ActionTypeRm Type { get; set; }

        /// <summary>
        /// Phase of action.
        /// </summary>
        public ActionPhaseRm Phase { get; set; }

        /// <summary>
        /// Name of the action.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Short code of the action.
        /// </summary>
        public String Code { get; set; }

        /// <summary>
        /// Estimated cost of action.
        /// </summary>
        [Obsolete("Use EstimatedCost instead.")]
        public Decimal CostEstimate { get; set; }

        /// <summary>
        /// Estimated cost of action.
        /// </summary>
        public MonetaryAmountRm EstimatedCost { get; set; }

        /// <summary>
        /// Estimated start date of action. If not specified will show time 12:00:00.
        /// </summary>
        public DateTime StartsAt { get; set; }

        /// <summary>
        /// Estimated end date of action. If not specified will show time 12:00:00.
        /// </summary>
        public DateTime EndsAt { get; set; }

        /// <summary>
        /// Current approving process including information on approval status. The current approving process is a process that is running
        /// high probability latest at the time this resource was called. If there are several approval processes running at the same time, 
        /// it is not defined, which one of them will be returned as the current process.
        /// </summary>
        public CurrentApprovingProcessRm ApprovingProcess { get; set; }

        /// <summary>
        /// Type of procedure defined.
        /// </summary>
        public ProcedureTypeRm ProcedureType { get; set; }

        /// <summary>
        /// Procedure template defined for action.
        /// </summary>
        public StandardActionTemplateRm StandardActionTemplate { get; set; }

        /// <summary>
        /// Value of actual costs of action.
        /// </summary>
        public MonetaryAmountRm ActualCosts { get; set; }

        /// <summary>
        /// Save effects of action.
        /// </summary>
        public ICollection<SaveEffectRm> SaveEffects { get; set; }

        /// <summary>
        /// Extra information fields related to this action.
        /// </summary>
        public ICollection<ExtraInformationValueRm> ExtraInformationFields { get; set; }

        #endregion
    }


}
