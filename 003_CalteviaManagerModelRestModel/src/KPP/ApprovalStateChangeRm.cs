using System;
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Information about a certain approving process.
    /// </summary>
    public class ApprovalStateChangeRm
    {
        /// <summary>
        /// Id of the approving process.
        /// </summary>
        [Required]
        public Int64 ApprovingProcessId { get; set; }

        /// <summary>
        /// Reasoning provided by the approver. MaxLength 500 chars.
        /// </summary>
        [Required]
        public String Reasoning { get; set; }

        /// <summary>
        /// State of this approving process. Default is "Unknown".
        /// <ul>
        ///     <li>"Unknown".</li>
        ///     <li>"Accepted".</li>
        ///     <li>"Recommended".</li>
        ///     <li>"Rejected".</li>
        /// </ul>
        /// </summary>
        [Required]
        public ApprovalStateRm State { get; set; }
    }
}
