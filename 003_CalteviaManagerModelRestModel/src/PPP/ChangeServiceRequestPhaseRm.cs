/*
 * Request body that moves a service request to a required phase, with an optional comment.
 */
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class ChangeServiceRequestPhaseRm
    {
        [Required]
        public ServiceRequestPhaseRm Phase { get; set; }
        public string Comment { get; set; }
    }
}
