/*
 * Extends the service request contract with the members a detail view needs: advice type, urgency,
 * customer, document count, audit point and navigation path.
 */
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Model.RestModel.LAP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    [DataContract]
    public class ServiceRequestDetailsRm : ServiceRequestRm
    {
        /// <summary>
        /// DataContractSerializer writes base-class members before derived ones, so these Order
        /// values sort members only within this class and never place them among the base members.
        /// </summary>
        [DataMember(Order = 50)]
        public AdviceTypeRm AdviceType { get; set; }

        [DataMember(Order = 51)]
        public UrgencyRm Urgency { get; set; }

        [DataMember(Order = 105)]
        public ServiceCustomerRm Customer { get; set; }

        [DataMember(Order = 120)]
        public int DocumentCount { get; set; }

        [DataMember(Order = 140)]
        public AuditPointIdentifierRm AuditPoint { get; set; }

        [DataMember(Order = 160)]
        public NavigationPathRm Path { get; set; }
    }
}
