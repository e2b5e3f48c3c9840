/*
 * Input for a new meter reading, holding a time, a value, a night-time flag and a flag that
 * ignores warnings.
 */
using System;
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KSP
{
    [DataContract]
    public class CreateMeterReadingRm
    {
        [DataMember]
        public DateTime ReadingDateTime { get; set; }

        [DataMember]
        public bool IsNightTimeReading { get; set; }

        /// <summary>
        /// A double, the same type as MeterReadingRm.Value.
        /// </summary>
        [DataMember]
        public double ReadingValue { get; set; }

        [DataMember]
        public bool IgnoreWarnings { get; set; }
    }
}
