namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Status of the maintenance, service and md:task
    /// </summary>
    public enum TaskStatusRm
    {
        /// <summary>
        /// Unknown is zero, so a default-initialized task status reads as Unknown.
        /// </summary>
        Unknown = 0,

        New = 1,

        InProgress = 2,

        Finished = 3,

        Approved = 4,

        Draft = 5
    }
}
