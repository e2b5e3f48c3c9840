using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Basic values for representing a hierarchie with multiple levels 
    /// of action classes.
    /// </summary>
    public class ActionClassSimpleRm
    {
        /// <summary>
        /// The id of the class.
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// The id of the parent or null if the class has no parent.
        /// </summary>
        public Int64? ParentId { get; set; }

        /// <summary>
        /// The abbreviation of the class.
        /// </summary>
        public String Abbreviation { get; set; }

        /// <summary>
        /// The name of the class.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Indicated whether the class is set as default.
        /// </summary>
        public Boolean IsDefault { get; set; }

        /// <summary>
        /// Indicates whether the class is set as active.
        /// </summary>
        public Boolean IsActive { get; set; }
    }

    /// <summary>
    /// This class represents a hierarchie of action classes with multiple of levels.
    /// This means that a class can have multiple children and subchildren.
    /// </summary>
    public class ActionClassRm : ActionClassSimpleRm, IHierarchy<ActionClassRm>
    {
        /// <summary>
        /// An action class's children
        /// </summary>
        public System.Collections.Generic.ICollection<ActionClassRm> Children { get; set; }
    }
}
