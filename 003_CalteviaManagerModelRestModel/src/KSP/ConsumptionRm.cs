/*
 * One consumption value for an item at a point in time; Year is always present, while Month, Day
 * and Hour may be null.
 */
using System.Runtime.Serialization;


namespace Caltevia.Manager.Model.RestModel.KSP
{
    [DataContract]
    public class ConsumptionRm
    {
        [DataMember]
        public double Value { get; set; }
        [DataMember]
        public int? Month { get; set; }
        [DataMember]
        public int Year { get; set; }
        [DataMember]
        public int? Day { get; set; }
        [DataMember]
        public int? Hour { get; set; }
        /// <summary>
        /// Refers to an item by the same id that ConsumptionItemRm exposes.
        /// </summary>
        [DataMember]
        public long ConsumptionItemId { get; set; }
    }
}
