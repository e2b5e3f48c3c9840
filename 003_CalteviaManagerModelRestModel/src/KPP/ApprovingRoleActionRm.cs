using System.Threading.Tasks;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Task status of user in investment plan.
    /// </summary>
    public enum ApprovingRoleActionRm
    {
        /// <summary>
        /// The user needs no action with the task.
        /// </summary>
        Nothing = 0,

        /// <summary>
        /// The user has task that needs to be preformed.
        /// </summary>
        UserActionNeeded = 1,

        /// <summary>
        /// The user has completed the task. Waiting for others to complete the task.
        /// </summary>
        Waiting = 2,

        /// <summary>
        /// The last user has completed all the tasks and the version has been approved
        /// </summary>
        Complete = 3
    }
}
