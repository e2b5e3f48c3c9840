/*
 * Link-document creation body, extended with the required id of the service request that the link
 * belongs to.
 */
using System.ComponentModel.DataAnnotations;
using Caltevia.Manager.Model.RestModel.DHP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class CreateServiceRequestLinkDocumentRm : CreateLinkDocumentRm
    {
        [Required]
        public long ServiceRequestId { get; set; }
    }
}
