/*
 * Data contract for one link between a task and an object. It carries the link's service-done flag
 * and state id, its nullable start, done and reject dates, an optional handler id and the coded
 * object it points at.
 */
using System;
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PJP
{
    [DataContract]
    public class EventObjectLinkRm
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public long TaskId { get; set; }
        [DataMember]
        public long ObjectId { get; set; }
        [DataMember]
        public bool ServiceDone { get; set; }
        /// <summary>
        /// The three dates are nullable, so an unset date stays null instead of falling back to
        /// DateTime.MinValue.
        /// </summary>
        [DataMember]
        public DateTime? StartDate { get; set; }
        [DataMember]
        public DateTime? DoneDate { get; set; }
        [DataMember]
        public DateTime? RejectDate { get; set; }
        [DataMember]
        public long StateId { get; set; }
        [DataMember]
        public Guid? RequestHandler { get; set; }
        [DataMember]
        public CodedObjectRm CodedObject { get; set; }
    }
}
