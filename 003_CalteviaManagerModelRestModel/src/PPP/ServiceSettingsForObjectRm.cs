/*
 * Per-object settings for service requests. It holds Enabled and Required flags for advice type,
 * service area, urgency and cost center, and the choice lists for each. It also holds commenting
 * and reopen flags, default reporter contacts, buildings and additional-info texts.
 * ServiceSettingsForNewServiceRequestObjectRm copies every member of this type in its constructor,
 * so a member added here stays at its default there unless it is copied too.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    [DataContract]
    public class ServiceSettingsForObjectRm
    {
        /// <summary>
        /// Each feature has its own Enabled and Required pair, and this type does not stop Required
        /// from being true while Enabled is false.
        /// </summary>
        [DataMember]
        public bool AdviceTypeRequired { get; set; }

        [DataMember]
        public bool AdviceTypeEnabled { get; set; }

        [DataMember]
        public bool ServiceAreaRequired { get; set; }

        [DataMember]
        public bool ServiceAreaEnabled { get; set; }
        
        [DataMember]
        public bool UrgencyRequired { get; set; }

        [DataMember]
        public bool UrgencyEnabled { get; set; }
        
        /// <summary>
        /// These choice lists are lists of long-to-string pairs rather than dictionaries, so they
        /// keep the order in which they were filled and allow repeated keys.
        /// </summary>
        [DataMember]
        public List<KeyValuePair<long, string>> ServiceAreas { get; set; }
        
        [DataMember]
        public List<KeyValuePair<long, string>> AdviceTypes { get; set; }
        
        [DataMember]
        public List<KeyValuePair<long, string>> Urgencies { get; set; }
        
        [DataMember]
        public bool IsCommentingMandatory { get; set; }
        
        [DataMember]
        public AllowedForObjectTypeRm AllowedForObjectType { get; set; }

        [DataMember]
        public bool CanFinishedServiceRequestBeReturnedToNew { get; set; }

        [DataMember]
        public string DefaultReporterName { get; set; }
        
        [DataMember]
        public string DefaultReporterEmail { get; set; }
        
        [DataMember]
        public string DefaultReporterPhone { get; set; }

        /// <summary>
        /// Buildings use the coded object name contract instead of long-to-string pairs.
        /// </summary>
        [DataMember]
        public List<CodedObjectNameRm> Buildings { get; set; }

        [DataMember]
        public bool CostCenterEnabled { get; set; }

        [DataMember]
        public bool CostCenterRequired { get; set; }

        [DataMember]
        public List<KeyValuePair<long,string>> CostCenters { get; set; }
        
        /// <summary>
        /// A flag with no text of its own here; the derived form type adds
        /// IncompleteDefinitionsText to go with it.
        /// </summary>
        [DataMember]
        public bool IsIncompleteDefinitions { get; set; }
        
        [DataMember]
        public bool IsAdditionalInfoVisible { get; set; }
        
        [DataMember]
        public string AdditionalInfoHeader { get; set; }
        
        [DataMember]
        public string AdditionalInfoHelp { get; set; }


    }

}
