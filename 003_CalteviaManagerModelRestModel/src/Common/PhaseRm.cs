/*
 * Pairs a numeric phase with its name for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.Common
{
    [DataContract]
    public class PhaseRm
    {
        [DataMember]
        public long Phase { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
