using System;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    /// <summary>
    /// A maintenance note as listed, with parent, phase and handler.
    /// </summary>
    public class MaintenanceNoteRm
    {
        /// <summary>
        /// Id of the maintenance note
        /// </summary>
        public long MaintenanceNoteId { get; set; }

        public CodedObjectNameRm Object { get; set; }

        /// <summary>
        /// Category id of the maintenance note
        /// </summary>
        public long? CategoryId { get; set; }

        /// <summary>
        /// Boolean flag that describes if the note is an authority created note
        /// </summary>
        public bool IsAuthority { get; set; }

        public ServiceAreaSimpleRm ServiceArea { get; set; }
        public long? ParentId { get; set; }
        public string Description { get; set; }
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Date of the note occurrence
        /// </summary>
        public DateTime OccurrenceDate { get; set; }

        public Guid RequestHandler { get; set; }
        public PhaseRm Phase { get; set; }
    }
}
