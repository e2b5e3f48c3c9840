/*
 * One consumption item, with its id, name and unit of measure.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KSP
{
    /// <summary>
    /// Under DataContract, only members marked DataMember are serialized.
    /// </summary>
    [DataContract]
    public class ConsumptionItemRm
    {
        [DataMember]
        public long ConsumptionItemId { get; set; }
        [DataMember]
        public string ConsumptionItemName { get; set; }
        [DataMember]
        public string Unit { get; set; }
    }
}
