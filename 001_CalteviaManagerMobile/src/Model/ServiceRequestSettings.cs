/*
 * Holds service request settings as Cacheable data: enabled and required flag pairs, option lists,
 * default reporter contact strings and a few behavior flags, with no logic tying them together.
 */
namespace Caltevia.Manager.Mobile.Model
{
    using System.Collections.Generic;

    public class ServiceRequestSettings : Cacheable
    {
        public bool ServiceAreaEnabled { get; set; }

        public bool ServiceAreaRequired { get; set; }

        public bool AdviceTypeEnabled { get; set; }

        public bool AdviceTypeRequired { get; set; }

        public bool UrgencyRequired { get; set; }

        public bool UrgencyEnabled { get; set; }

        /// <summary>
        /// List properties stay null after construction until assigned, so callers must handle a
        /// missing list.
        /// </summary>
        public IList<NameIdObject> ServiceAreas { get; set; }

        public IList<NameIdObject> AdviceTypes { get; set; }

        public IList<NameIdObject> Urgencies { get; set; }

        public string DefaultReporterName { get; set; }

        public string DefaultReporterEmail { get; set; }

        public string DefaultReporterPhone { get; set; }

        public bool CanFinishedServiceRequestBeReturnedToNew { get; set; }

        public bool IsCommentingMandatory { get; set; }

        public AllowedObjectTypesForServiceRequest RequestsAllowedForObjectType { get; set; }

        public IList<NameIdObject> Buildings { get; set; }

        /// <summary>
        /// Cost center uses the same enabled and required pair as service area, advice type and
        /// urgency, with its options in CostCenters.
        /// </summary>
        public bool CostCenterRequired { get; set; }
        public bool CostCenterEnabled { get; set; }
        public IList<NameIdObject> CostCenters { get; set; }

        public ServiceRequestSettings()
        {
        }
    }
}
