/*
 * Service details for a new service request: the object id, request text and notification flag,
 * plus optional ids for area, parent, advice type, urgency and audit point, and extra info text.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class CreateServiceRm
    {
        /// <summary>
        /// Required on a non-nullable long cannot fail, so an omitted object id arrives as 0.
        /// </summary>
        [Required]
        public long ObjectId { get; set; }
        
        [Required]
        public string Request { get; set; }
        
        [Required]
        public bool NotifyCreatorOnStateChange { get; set; }
        
        public long? ServiceAreaId { get; set; }

        public long? ParentId { get; set; }

        public long? AdviceTypeId { get; set; }

        public long? UrgencyId { get; set; }

        public long? AuditPointId { get; set; }
        
        public string AdditionalInfo { get; set; }
    }
}
