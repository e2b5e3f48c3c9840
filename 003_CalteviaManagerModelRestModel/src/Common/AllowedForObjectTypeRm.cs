namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Type of object which contain or can be linked to the object. E.g. used in pp_servicearea
    /// </summary>
    public enum AllowedForObjectTypeRm
    {
        /// <summary>
        /// Zero means All, so an unset value allows every object type.
        /// </summary>
        All = 0,
        Facility = 1,
        Building = 2
    }
}
