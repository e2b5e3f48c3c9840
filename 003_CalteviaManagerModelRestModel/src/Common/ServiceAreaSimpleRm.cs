/*
 * Minimal id-and-name view of a service area; DataContractSerializer writes only the
 * DataMember-marked properties.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.Common
{
    [DataContract]
    public class ServiceAreaSimpleRm
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public string Name { get; set; }
    }
}
