using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Information about the current approving process for a certain action.
    /// </summary>
    public class ApprovalProcessRm
    {
        /// <summary>
        /// Id of the approving process.
        /// </summary>
        public Int64 ApprovingProcessId { get; set; }

        /// <summary>
        /// Identifies the action which is related to this process.
        /// </summary>
        public Int64 ActionID { get; set; }

        /// <summary>
        /// Reasoning provided (during approval start or recommending start).
        /// </summary>
        public String ApprovalReason { get; set; }

        /// <summary>
        /// State of this approving process.
        /// </summary>
        public Int32 State { get; set; }

        /// <summary>
        /// Cost approved by the approving user (or the recommender).
        /// </summary>
        public Decimal Cost { get; set; }

        /// <summary>
        /// Creator is to be notified when approving process state changes
        /// </summary>
        public Boolean NotifyCreatorOnStateChange { get; set; }


        #region Properties

        /// <summary>
        /// Guid of the person that created an approval process.
        /// </summary>
        public Guid CreatedBy { get; set; }

        #endregion
    }
}
