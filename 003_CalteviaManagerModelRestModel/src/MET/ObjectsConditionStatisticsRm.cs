/*
 * Coded object extended with its numeric id and its list of condition statistics, serialized as a
 * data contract.
 */
using Caltevia.Manager.Model.RestModel.KHP;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.MET
{
    [DataContract]
    public class ObjectsConditionStatisticsRm: CodedObjectRm
    {
        [DataMember]
        public long ObjectId { get; set; }
        [DataMember]
        public List<ConditionStatisticsRm> ConditionStatistics { get; set; }
    }
}
