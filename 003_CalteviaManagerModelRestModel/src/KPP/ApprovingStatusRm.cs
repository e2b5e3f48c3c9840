/*
 * Pairs an approving process id with a current approval role and the expected role action.
 */
using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    public class ApprovingStatusRm
    {
        #region Properties

        /// <summary>
        /// Approving process id
        /// </summary>
        public Int64 Id { get; set; }

        public ApprovalRoleRm CurrentRole { get; set; }

        public ApprovingRoleActionRm ExcpectedAction { get; set; }

        #endregion
    }
}
