using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.KSP
{
    /// <summary>
    /// Meter as exposed to clients. LatestReadings holds zero to two entries, so code must handle
    /// an empty or short collection; ConsumptionItemId is null when no coded object is linked, and
    /// Production may be null when not applicable.
    /// </summary>
    [DataContract]
    public class MeterRm
    {
        /// <summary>
        /// Meter id
        /// </summary>
        [DataMember]
        public long Id { set; get; }

        /// <summary>
        /// Coded object id which is associated with this meter
        /// </summary>
        [DataMember]
        public long? ConsumptionItemId { set; get; }

        /// <summary>
        /// Any other code for this meter
        /// </summary>
        [DataMember]
        public string Code { set; get; }

        /// <summary>
        /// Meter name asLongName
        /// </summary>
        [DataMember]
        public string LongName { set; get; }

        /// <summary>
        /// Meter number which appears in building database
        /// </summary>
        [DataMember]
        public string MeterNumber { set; get; }

        /// <summary>
        /// Meter name as short Name
        /// </summary>
        [DataMember]
        public string Name { set; get; }

        /// <summary>
        /// Meter position indicator which is used for sorting meters
        /// </summary>
        [DataMember]
        public string Position { set; get; }

        /// <summary>
        /// Reading time type
        /// </summary>
        [DataMember]
        public ReadingTimeTypeRm TimeType { set; get; }

        /// <summary>
        /// To check if the meter is a day-night meter
        /// </summary>
        [DataMember]
        public bool IsDualTime { set; get; }

        /// <summary>
        /// To check if the meter requires hourly readings
        /// </summary>
        [DataMember]
        public bool RequiresHourlyReadings { get; set; }

        /// <summary>
        /// Latest readings 0-2 for the meter.
        /// </summary>
        [DataMember]
        public ICollection<MeterReadingRm> LatestReadings { set; get; }

        /// <summary>
        /// Object under which the meter is attached with.
        /// </summary>
        [DataMember]
        public MeterCodedObjectRm CodedObject { set; get; }

        /// <summary>
        /// Production data if applicable
        /// </summary>
        [DataMember]
        public ProductionRm Production { get; set; }
    }
}
