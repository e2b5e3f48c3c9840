/*
 * Request body for editing a service request. The request text is required; the area, advice type,
 * urgency, actual work time and creator cost center are optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class UpdateServiceRequestRm
    {        
        [Required]
        public string Request { get; set; }

        public long? ServiceAreaId { get; set; }
        
        public long? AdviceTypeId { get; set; }
        
        public long? UrgencyId { get; set; }

        public long? WorkTimeActual { get; set; }

        public long? CreatorCostCenterID { get; set; }
    }
}
