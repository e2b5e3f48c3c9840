/*
 * Describes one task on a coded object, identified by customer, object and project ids, with
 * status, process kind, deadline and optional start and finish times. CodedObjectTaskList.FindTask
 * matches on those three ids.
 */
using System;
using System.Diagnostics;

namespace Caltevia.Manager.Mobile.Model
{
    [DebuggerDisplay("{CodedObject}({ObjectId}) -- ID: {ProjectId}")]
    public class CodedObjectTask
    {
        public string CodedObject { get; set; }
        public string Description { get; set; }
        public TaskStatus Status { get; set; }
        public TaskType Process { get; set; }
        public string ServiceArea { get; set; }
        public long ObjectId { get; set; }
        public long ProjectId { get; set; }
        public Guid CustomerId { get; set; }
        public DateTime Deadline { get; set; }
        public DateTime? EstimatedStartsAt { get; set; }
        public DateTime? FinishedAt { get; set; }
        public string AdditionalDescription { get; set; }
    }
}
