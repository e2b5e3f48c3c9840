using System;
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// A recommend state change message.
    /// </summary>
    public class RecommendingStateChangeRm
    {
        /// <summary>
        /// The identifier of the approving process which this change is regarding.
        /// </summary>
        [Required]
        public Int64 ApprovingProcessId { get; set; }

        /// <summary>
        /// Reasoning provided by the person making the recommendation. This reasoning will be passed forwards in the approval process. MaxLength 500 chars.
        /// </summary>
        [Required]
        public String Reasoning { get; set; }

        /// <summary>
        /// State of this recommendation.
        /// </summary>
        [Required]
        public RecommendingStateRm State { get; set; }
    }
}
