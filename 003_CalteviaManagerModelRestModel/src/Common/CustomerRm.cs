using System;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Information about a customer.
    /// </summary>
    public class CustomerRm
    {
        /// <summary>
        /// Id of the customer.
        /// </summary>
        public Guid CustomerId { get; set; }

        /// <summary>
        /// Name of the customer.
        /// </summary>
        public String CustomerName { get; set; }
    }
}
