using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Approval answer sent for an action. Reasoning is limited to 500 characters per the
    /// documented contract; State takes one of the four listed values.
    /// </summary>
    public class ApprovalMessageRm
    {
        #region Properties

        /// <summary>
        /// Id of the action which this approval message is regarding
        /// </summary>
        public Int64 ActionId { get; set; }

        /// <summary>
        /// Reasoning of the approval message. 500 chars is the maximum size
        /// </summary>
        public String Reasoning { get; set; }

        /// <summary>
        /// State of this approval message. Should be one of the four defined Dto values.
        /// <ul>
        ///     <li>"Unknown".</li>
        ///     <li>"Accepted".</li>
        ///     <li>"Recommended".</li>
        ///     <li>"Rejected".</li>
        /// </ul>
        /// </summary>
        public ApprovalStateRm State { get; set; }

        #endregion
    }
}
