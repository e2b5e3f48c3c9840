using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Information about a certain action's current approving process.
    /// </summary>
    public class CurrentApprovingProcessRm
    {
        /// <summary>
        /// Id of the approving process.
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// Current state of the approving process.
        /// </summary>
        public ApprovalProcedureStateRm ApprovalState { get; set; }

        /// <summary>
        /// Whether there are missing answers from one or more approvers.
        /// </summary>
        public Boolean WaitingForResponse { get; set; }
    }
}
