using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Amount paired with a currency.
    /// </summary>
    public class MonetaryAmountRm
    {
        #region Properties

        /// <summary>
        /// Decimal keeps exact money values.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// This value must be an ISO-4217 standard three letter code.
        /// </summary>
        [StringLength(3, MinimumLength = 3)]
        public string Currency { get; set; }

        #endregion
    }
}
