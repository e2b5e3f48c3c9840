/*
 * A minimal coded object attached to a meter, holding only its id, full name and type hierarchy
 * id.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KHP
{
    [DataContract]
    public class MeterCodedObjectRm
    {
        [DataMember]
        public long Id { set; get; }

        [DataMember]
        public string FullName { set; get; }

        [DataMember]
        public long TypeHierarchyId { set; get; }
    }
}
