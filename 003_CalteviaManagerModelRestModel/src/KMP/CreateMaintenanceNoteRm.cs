using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    /// <summary>
    /// Request to create a maintenance note. Required on a long or DateTime does not catch a
    /// missing value, because the value type defaults to zero or MinValue.
    /// </summary>
    public class CreateMaintenanceNoteRm
    {
        /// <summary>
        /// The id of the object that the note will be created for
        /// </summary>
        [Required]
        public long ObjectId { get; set; }

        /// <summary>
        /// Array of category ids
        /// </summary>
        public long[] CategoryIds { get; set; }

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
        /// The date when the maintenance note occurrence happend
        /// </summary>
        [Required]
        public DateTime OccurrenceDate { get; set; }

        /// <summary>
        /// Bool flag to signifcy if the maintenance note is regarding an authority. Default is false
        /// </summary>
        public bool IsAuthority { get; set; }

        /// <summary>
        /// Bool flag to define if the maintenance note should be done imediately.
        /// When this flag true then the maintenance note will be automatically done once it is created. Default is false
        /// </summary>
        public bool IsDone { get; set; }

        /// <summary>
        /// Collection of tasks to be created
        /// </summary>
        public ICollection<CreateMaintenanceNoteTaskRm> Tasks { get; set; }

        /// <summary>
        /// Collection of classifications selected for this note
        /// </summary>
        public ICollection<GenericClassificationValueRm> SelectedClassifications { get; set; }
    }
}
