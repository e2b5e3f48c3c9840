/*
 * Data contract for a service request as listed. It holds the request text and phase, creator
 * details, street address, actual work time, handler, time span text, coded object, latest history
 * item, service area, urgency and advice type.
 */
using System;
using Caltevia.Manager.Model.RestModel.KHP;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    [DataContract]
    public class ServiceRequestRm
    {
        [DataMember]
        public long Id { get; set; }
        
        [DataMember]
        public string Request { get; set; }

        [DataMember]
        public ServiceRequestPhaseRm Phase { get; set; }

        [DataMember]
        public bool IsCreatedByGeneralUser { get; set; }

        [DataMember]
        public long? ParentId { get; set; }

        [DataMember]
        public bool NotifyCreatorOnStateChange { get; set; }

        [DataMember]
        public string CreatorName { get; set; }

        [DataMember]
        public bool IsReOpen { get; set; }

        [DataMember]
        public long? CreatorCostCenterId { get; set; }

        [DataMember]
        public string StreetAddress { get; set; }

        /// <summary>
        /// This is sent alongside Phase, and nothing in this type keeps the two consistent.
        /// </summary>
        [DataMember]
        public long PhaseValue { get; set; }

        [DataMember]
        public long? WorkTimeActual { get; set; }

        [DataMember]
        public Guid? RequestHandler { get; set; }

        [DataMember]
        public string RequestTimeSpan { get; set; }

        /// <summary>
        /// DataContractSerializer writes members without Order first in alphabetical order. Orders
        /// 100 and 110 therefore place CodedObject and the history item after all of them.
        /// </summary>
        [DataMember(Order = 100)]
        public CodedObjectRm CodedObject { get; set; }
        
        /// <summary>
        /// This is serialized under the name LatestHistoryItem, so renaming the property does not
        /// change the name clients see.
        /// </summary>
        [DataMember(Name = "LatestHistoryItem", Order = 110)]
        public ServiceRequestHistoryRm HistoryData { get; set; }

        [DataMember]
        public ServiceAreaSimpleRm ServiceArea { get; set; }

        [DataMember]
        public UrgencyRm Urgency { get; set; }

        [DataMember]
        public AdviceTypeRm AdviceType { get; set; }
    }
}
