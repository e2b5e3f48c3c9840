using System;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    /// <summary>
    /// Obsolete. Use AllowedForObjectType enum
    /// </summary>
    [Obsolete("Use AllowedForObjectType enum")]
    public enum RequestAllowedForObjectType
    {
        /// <summary>
        /// Same numbers as AllowedForObjectTypeRm, so values convert between the two enums by cast.
        /// </summary>
        All = 0,   // servicearea available to all coded objects
        Facility = 1, // servicearea available only for Facilities
        Building = 2 // servicearea available only for Buildings
    }
}
