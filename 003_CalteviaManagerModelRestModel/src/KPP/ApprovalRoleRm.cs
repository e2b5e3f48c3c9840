namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Roles used in version handling
    /// </summary>
    public enum ApprovalRoleRm
    {
        /// <summary>
        /// The person who creates the single action
        /// </summary>
        Creator = 0,

        /// <summary>
        /// A person who recommends the action
        /// </summary>
        Advocator = 1,

        /// <summary>
        /// Decides on single action impacts and approves it
        /// </summary>
        Approver = 2
    }
}
