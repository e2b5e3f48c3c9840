using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Status of ProcudureVersion.State
    /// </summary>
    public enum ApprovalProcedureStateRm
    {
        /// <summary>
        /// Version handling is not used
        /// </summary>
        ApprovalProcessNotStarted = 0,

        /// <summary>
        /// New version, not yet recommended
        /// </summary>
        New = 1,

        /// <summary>
        /// Version has been recommended
        /// </summary>
        Recommended = 2,

        /// <summary>
        /// Approved version
        /// </summary>
        Approved = 3,

        /// <summary>
        /// Version that has been recommended and then rejected
        /// </summary>
        Rejected = 4
    }
}
