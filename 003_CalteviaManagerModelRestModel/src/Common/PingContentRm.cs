using System;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Ping response body used as a reachability check.
    /// </summary>
    public class PingContentRm
    {

        #region Properties

        /// <summary>
        /// Ping content to be sent to front end by default.
        /// </summary>
        public String Content { get; set; }

        #endregion

    }
}
