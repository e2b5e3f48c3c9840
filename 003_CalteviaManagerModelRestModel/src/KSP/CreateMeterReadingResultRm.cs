/*
 * Result of a meter reading creation: whether a reading was created, the reading itself and any
 * warning that came with it.
 */
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.MET;

namespace Caltevia.Manager.Model.RestModel.KSP
{
    [DataContract]
    public class CreateMeterReadingResultRm
    {
        [DataMember]
        public bool WasCreated { get; set; }

        [DataMember]
        public MeterReadingRm Reading { get; set; }

        [DataMember]
        public MeterReadingWarningRm Warning { get; set; }
    }
}
