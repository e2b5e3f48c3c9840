/*
 * Locates an audit point by giving the id and display text of the point, of its audit group and of
 * its audit, serialized as a data contract.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    [DataContract]
    public class AuditPointIdentifierRm
    {
        [DataMember]
        public long AuditGroupId { get; set; }
        [DataMember]
        public string AuditGroupCode { get; set; }
        [DataMember]
        public long AuditPointId { get; set; }
        [DataMember]
        public string AuditPointName { get; set; }
        [DataMember]
        public long AuditId { get; set; }
        [DataMember]
        public string AuditName { get; set; }
    }
}
