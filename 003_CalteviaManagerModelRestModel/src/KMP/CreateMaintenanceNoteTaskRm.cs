using System;
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    
    /// <summary>
    /// Task object for maintenance note
    /// </summary>
    public class CreateMaintenanceNoteTaskRm
    {
        /// <summary>
        /// Id of the object task will be created for
        /// </summary>
        [Required]
        public long ObjectId { get; set; }

        /// <summary>
        /// Id of the category that the task will be associated
        /// </summary>
        public long? CategoryId { get; set; }

        /// <summary>
        /// Id of the service area. Default to first available if no id is given
        /// </summary>
        public long? ServiceAreaId { get; set; }

        /// <summary>
        /// Free text description
        /// </summary>
        [Required]
        public string Description { get; set; }

        /// <summary>
        /// The date when the task occurrence happend
        /// </summary>
        [Required]
        public DateTime OccurrenceDate { get; set; }
    }
}
