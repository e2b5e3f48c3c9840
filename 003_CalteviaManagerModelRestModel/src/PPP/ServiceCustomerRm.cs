/*
 * Customer contact details stored for a service, keyed by the service id, with an optional cost
 * center.
 */
namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class ServiceCustomerRm
    {
        public long ServiceId { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public long? CostCenterId { get; set; }
    }
}
