/*
 * Contact person with an email flag and an optional cost center id.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class ServiceRequestCustomer : Person
    {
        public bool SendEmail { get; set; }
        public long? CostCenterId { get; set; }
    }
}
