using System;
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Class used for creating an action.
    /// </summary>
    public class CreateActionRm
    {

        #region Properties
        /// <summary>
        /// Type of action
        /// </summary>
        [Required]
        public ActionTypeRm ActionType { get; set; }

        /// <summary>
        /// Name of action.
        /// </summary>
        [Required]
        public String Name { get; set; }

        /// <summary>
        /// Short description of action.
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Identifier of action class selected.
        /// </summary>
        [Required]
        public Int64 ActionClassId { get; set; }

        /// <summary>
        /// Estimated cost of action.
        /// </summary>
        [Required]
        public Decimal CostEstimate { get; set; }

        /// <summary>
        /// Identifier of action account selected.
        /// </summary>
        public Int64? AccountId { get; set; }

        /// <summary>
        /// Action reasons selected of action.
        /// </summary>
        public Int64[] ReasonIds { get; set; }

        /// <summary>
        /// Year for which the action has been scheduled.
        /// </summary>
        [Required]
        public Int32 ScheduledForYear { get; set; }

        /// <summary>
        /// Identifier of object.
        /// </summary>
        [Required]
        public Int64 ObjectId { get; set; }

        /// <summary>
        /// Identifier of audit point.
        /// </summary>
        public Int64? AuditPointId { get; set; }

        #endregion

    }
}
