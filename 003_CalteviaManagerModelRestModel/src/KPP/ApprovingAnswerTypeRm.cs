using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Answer types for version recommending or approval
    /// </summary>
    public enum ApprovingAnswerTypeRm
    {
        /// <summary>
        /// New version, no answer yet
        /// </summary>
        New = 0,

        /// <summary>
        /// No answer
        /// </summary>
        NotAnswered = 1,

        /// <summary>
        /// Advocator has recommended the version
        /// </summary>
        Recommend = 2,

        /// <summary>
        /// Approver has approved the version
        /// </summary>
        Approve = 3,

        /// <summary>
        /// Version has been rejected
        /// </summary>
        Rejected = 4,

        /// <summary>
        /// Advocator has not recommended the version
        /// </summary>
        NotRecommend = 5
    }
}
