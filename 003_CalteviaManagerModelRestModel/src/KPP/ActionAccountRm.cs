using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Basic values for representing a hierarchie with multiple levels 
    /// of action accounts.
    /// </summary>
    public class ActionAccountSimpleRm
    {
        /// <summary>
        /// The id of the account.
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// The id of the parent or null if the account has no parent.
        /// </summary>
        public Int64? ParentId { get; set; }

        /// <summary>
        /// The abbreviation of the account.
        /// </summary>
        public String Abbreviation { get; set; }

        /// <summary>
        /// The name of the account.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Whether the account is set as default.
        /// </summary>
        public Boolean IsDefault { get; set; }

        /// <summary>
        /// Whether the account is set as active.
        /// </summary>
        public Boolean IsActive { get; set; }
    }

    /// <summary>
    /// This class represents a hierarchie of action accounts with multiple of levels.
    /// This means that a account can have multiple children and subchildren.
    /// </summary>
    public class ActionAccountRm : ActionAccountSimpleRm, IHierarchy<ActionAccountRm>
    {
        /// <summary>
        /// An action class's children
        /// </summary>
        public System.Collections.Generic.ICollection<ActionAccountRm> Children { get; set; }
    }
}
