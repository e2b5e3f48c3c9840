/*
 * Cached list of tasks that starts empty and is searched by three ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace Caltevia.Manager.Mobile.Model
{
    public class CodedObjectTaskList : Cacheable
    {
        public CodedObjectTaskList()
        {
            this.Tasks = new List<CodedObjectTask>();
        }

        public List<CodedObjectTask> Tasks { get; set; }

        /// <summary>
        /// Returns the first task matching customer, object id and ProjectId (passed as taskId), or
        /// null when none matches or Tasks is null.
        /// </summary>
        public CodedObjectTask FindTask(System.Guid customerId, long codedObjectId, long taskId)
        {
            return this.Tasks?.FirstOrDefault(t => t.CustomerId == customerId &&
                                                   t.ObjectId == codedObjectId &&
                                                   t.ProjectId == taskId);
        }
    }
}
