using System;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.OHP;

namespace Caltevia.Manager.Model.RestModel.KSP
{
    /// <summary>
    /// Reading sent back by the meter endpoints. Value is stored as a double, so fractional
    /// readings survive the round trip. UpdatedBy is a nested person record and is null-able like
    /// any reference member.
    /// </summary>
    [DataContract]
    public class MeterReadingRm
    {
        /// <summary>
        /// Read date time.
        /// </summary>
        [DataMember]
        public DateTime ReadingDate { set; get; }

        /// <summary>
        /// Meter reading id.
        /// </summary>
        [DataMember]
        public long Id { set; get; }

        /// <summary>
        /// Meter reference id.
        /// </summary>
        [DataMember]
        public long MeterId { set; get; }

        /// <summary>
        /// Actual meter reading value.
        /// </summary>
        [DataMember]
        public double Value { set; get; }

        /// <summary>
        /// Reading updated time.
        /// </summary>
        [DataMember]
        public DateTime UpdatedAt { set; get; }

        /// <summary>
        /// Reading updater.
        /// </summary>
        [DataMember]
        public PersonSimpleRm UpdatedBy { set; get; }
    }
}
