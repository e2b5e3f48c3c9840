using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// State of action version
    /// </summary>
    public enum ApprovalStateRm
    {
        /// <summary>
        /// Zero is the default for a version not yet approved or rejected; it does not mean
        /// rejected.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Action version approved
        /// </summary>
        Approved = 1,

        /// <summary>
        /// Action version has been recommended and then rejected
        /// </summary>
        Rejected = 2
    }
}
