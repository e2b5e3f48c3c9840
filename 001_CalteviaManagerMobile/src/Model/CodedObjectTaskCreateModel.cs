/*
 * Abstract base for task-creation input: target object and customer, optional service area, a
 * description and the status the new task starts in.
 */
using System;

namespace Caltevia.Manager.Mobile.Model
{
    public abstract class CodedObjectTaskCreateModel
    {
        public long ObjectId { get; set; }
        public Guid CustomerId { get; set; }
        public string CodedObjectName { get; set; }
        public long? ServiceAreaId { get; set; }
        public string Description { get; set; }
        public TaskStatus StatusForNewTask { get; set; }
    }
}
