/*
 * Coded object extended with its numeric id and a list of statistics records, serialized as a data
 * contract.
 */
using Caltevia.Manager.Model.RestModel.KHP;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.MET
{
    [DataContract]
    public class CodedObjectWithStatisticsRm: CodedObjectRm
    {
        [DataMember]
        public long ObjectId { get; set; }
        [DataMember]
        public List<StatisticsRm> Statistics { get; set; }
    }
}
