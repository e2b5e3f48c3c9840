using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Maintenance task. Deadline and FinishedAt are null when unset or unfinished.
    /// </summary>
    public class TaskRm
    {
        #region Properties

        /// <summary>
        /// Task id.
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// Current state of the task.
        /// </summary>
        public TaskStatusRm Status { get; set; }

        /// <summary>
        /// Task description i.e. Name input.
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Additional task i.e. task description input
        /// </summary>
        public String AdditionalDescription { get; set; }

        /// <summary>
        /// Process and service area the task belongs to.
        /// </summary>
        public ProcessesRm Process { get; set; }

        public ServiceAreaSimpleRm ServiceArea { get; set; }
        /// <summary>
        /// target objects of current maintenance task
        /// </summary>
        public List<CodedObjectNameRm> Objects { get; set; }

        /// <summary>
        /// ObjectIds of planned objects related to this task.
        /// </summary>
        public List<Int64> PlannedObjectIds { get; set; }

        /// <summary>
        /// Deadline for the task complete
        /// </summary>
        public DateTime? Deadline { get; set; }

        /// <summary>
        /// Execusion date of the task. When the task has been set on finished state.
        /// </summary>
        public DateTime? FinishedAt { get; set; }

        /// <summary>
        /// Planned start of task.
        /// </summary>
        public DateTime EstimatedStartsAt { get; set; }
        #endregion

    }
}
