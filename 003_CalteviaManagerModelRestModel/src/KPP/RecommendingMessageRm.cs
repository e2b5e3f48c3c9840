using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// A recommend state change message.
    /// </summary>
    public class RecommendingMessageRm
    {
        #region Properties

        /// <summary>
        /// Id of the action which this recommendation is regarding
        /// </summary>
        public Int64 ActionId { get; set; }

        /// <summary>
        /// Reasoning of the recommendation. 500 chars is the maximum size
        /// </summary>
        public String Reasoning { get; set; }

        /// <summary>
        /// State of this recommendation.
        /// </summary>
        public RecommendingStateRm State { get; set; }

        #endregion
    }
}
