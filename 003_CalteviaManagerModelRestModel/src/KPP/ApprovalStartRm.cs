using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Information about a certain approving process.
    /// </summary>
    public class ApprovalStartRm
    {
        /// <summary>
        /// Reason for approval, must be at least 20 and at most 500 characters.
        /// </summary>
        [Required]
        public String ApprovalReason { get; set; }

        /// <summary>
        /// Guid of the approval user. In fall of recommender scenario: instead of the recommender.
        /// </summary>
        [Required]
        public Guid ApprovalUser { get; set; }

        /// <summary>
        /// Cost selected by the approval user.
        /// </summary>
        [Required]
        public Decimal Cost { get; set; }

        /// <summary>
        /// Currency selected by the approval user.
        /// </summary>
        [Required]
        public String Currency { get; set; }

        /// <summary>
        /// List of guids of the recommender users.
        /// </summary>
        public List<Guid> Recommenders { get; set; }

        /// <summary>
        /// Send email to creator on approval message
        /// </summary>
        public bool NotifyCreatorOnStateChange { get; set; }
    }
}
