using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.KSP
{
    /// <summary>
    /// A monthly consumption reading for one object.
    /// </summary>
    [DataContract]
    public class ConsumptionReadingRm
    {
        /// <summary>
        /// Amount consumed. Unit for this is denoted by other field
        /// </summary>
        [DataMember]
        public double Value { get; set; }

        /// <summary>
        /// Unit for the consumed value
        /// </summary>
        [DataMember]
        public string Unit { get; set; }

        /// <summary>
        /// Month of the reading
        /// </summary>
        [DataMember]
        public int Month { get; set; }

        /// <summary>
        /// Year of the reading
        /// </summary>
        [DataMember]
        public int Year { get; set; }

        /// <summary>
        /// Consumption item type. This should be one of the known values but
        /// might be extended with more options so any string value is accpeted
        /// </summary>
        [DataMember]
        public ConsumptionItemTypeRm? Type { get; set; }

        /// <summary>
        /// Object associated to this meter reading
        /// </summary>
        [DataMember]
        public CodedObjectNameRm CodedObject { get; set; }
    }
}
