/*
 * Customer contact details given when a service request is created. Phone number, email and name
 * are required, and the cost center is optional.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class CreateServiceCustomerRm
    {
        [Required]
        public string PhoneNumber { get; set; }
        
        [Required]
        public string Email { get; set; }
        
        [Required]
        public string Name { get; set; }

        public long? CostCenterId { get; set; }
    }
}
