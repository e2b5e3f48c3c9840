using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Basic values for representing a hierarchie with multiple levels 
    /// of action reasons.
    /// </summary>
    public class ActionReasonSimpleRm
    {
        /// <summary>
        /// The id of the reason.
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// The id of the parent or null if the reason has no parent.
        /// </summary>
        public Int64? ParentId { get; set; }

        /// <summary>
        /// The code of the reason.
        /// </summary>
        public String Code { get; set; }

        /// <summary>
        /// The name of the reason.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Indicates whether the reason is set as active.
        /// </summary>
        public Boolean IsActive { get; set; }
    }

    /// <summary>
    /// This class represents a hierarchie of action reasons with multiple of levels.
    /// This means that a reason can have multiple children and subchildren.
    /// </summary>
    public class ActionReasonRm : ActionReasonSimpleRm, IHierarchy<ActionReasonRm>
    {
        /// <summary>
        /// An action reason's children
        /// </summary>
        public System.Collections.Generic.ICollection<ActionReasonRm> Children { get; set; }
    }
}
