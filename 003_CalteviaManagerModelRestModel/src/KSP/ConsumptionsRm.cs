/*
 * Consumption values for one coded object, grouped under a single aggregation time period,
 * serialized as a data contract.
 */
using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel.Common;
using System.Runtime.Serialization;


namespace Caltevia.Manager.Model.RestModel.KSP
{
    [DataContract]
    public class ConsumptionsRm
    {
        [DataMember]
        public AggregateTimePeriodRm AggregateTimePeriod { get; set; }

        [DataMember]
        public CodedObjectNameRm CodedObject { get; set; }

        [DataMember]
        public List<ConsumptionRm> Consumptions { get; set; }
    }
}
