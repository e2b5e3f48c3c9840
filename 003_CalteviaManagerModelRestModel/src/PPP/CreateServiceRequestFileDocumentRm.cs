/*
 * File-document creation body, extended with the required id of the service request that the
 * document belongs to.
 */
using System.ComponentModel.DataAnnotations;
using Caltevia.Manager.Model.RestModel.DHP;
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class CreateServiceRequestFileDocumentRm : CreateFileDocumentRm
    {
        [Required]
        public long ServiceRequestId { get; set; }
    }
}
