using System;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Backend address string returned to the front end.
    /// </summary>
    public class BackendAddressStringRm
    {
        #region Properties

        /// <summary>
        /// String to be sent to front end by default.
        /// </summary>
        public String AddressString { get; set; }

        #endregion

    }
}
