/*
 * Cached details of a service request: object, service area, advice type, urgency and cost center,
 * with visibility flags for four of them, plus the reporter, audit references, comments, images
 * and the asset trail.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class ServiceRequest : Cacheable
    {
        public string ServiceObject { get; set; }

        public NameIdObject ServiceArea { get; set; }

        public NameIdObject AdviceType { get; set; }

        public string LastChangeBy { get; set; }

        public NameIdObject Urgency { get; set; }

        public bool ServiceAreaVisible { get; set; }

        public bool AdviceTypeVisible { get; set; }

        public bool UrgencyVisible { get; set; }
        public bool CostCenterVisible { get; set; }

        public ServiceRequestCustomer Reporter { get; set; }

        public NameIdObject CostCenter { get; set; }
        public long? CreatorCostCenterId { get; set; }
        public long? AuditPointId { get; set; }
        public long? AuditId { get; set; }
        public long? AuditGroupId { get; set; }
        public string AuditPointName { get; set; }

        /// <summary>
        /// Comments and Images start as empty lists, so a new instance has no null collections
        /// here.
        /// </summary>
        public List<Comment> Comments { get; set; } = new List<Comment>();
        public List<Attachment> Images { get; set; } = new List<Attachment>();
        /// <summary>
        /// Trail.GetEnumerable lists this asset first, then its ancestors.
        /// </summary>
        public AssetTrail Trail { get; set; }
    }
}
