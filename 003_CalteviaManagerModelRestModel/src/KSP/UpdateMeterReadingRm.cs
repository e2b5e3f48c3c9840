/*
 * Carries only a new reading value, a double like MeterReadingRm.Value.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KSP
{
    [DataContract]
    public class UpdateMeterReadingRm
    {
        [DataMember]
        public double ReadingValue { get; set; }
    }
}
