/*
 * Data contract for one event within a mission, with nullable task, must-done, start, done and
 * reject dates and a state id.
 */
using System;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PJP
{
    [DataContract]
    public class EventRm
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public long MissionId { get; set; }
        /// <summary>
        /// All five dates are nullable, so an unset one stays null rather than DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? TaskDate { get; set; }
        [DataMember]
        public DateTime? MustDoneDate { get; set; }
        [DataMember]
        public DateTime? StartDate { get; set; }
        [DataMember]
        public DateTime? DoneDate { get; set; }
        [DataMember]
        public DateTime? RejectDate { get; set; }
        [DataMember]
        public long StateId { get; set; }
    }
}
