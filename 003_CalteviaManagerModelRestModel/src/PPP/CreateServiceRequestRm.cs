/*
 * Top-level body for creating a service request. It combines the required service details with the
 * required customer contact details.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class CreateServiceRequestRm
    {
        [Required]
        public CreateServiceRm Service { get; set; }
        
        [Required]
        public CreateServiceCustomerRm Customer { get; set; }
    }
}
