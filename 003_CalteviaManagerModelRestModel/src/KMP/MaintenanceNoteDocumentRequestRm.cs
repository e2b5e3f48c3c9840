using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    /// <summary>
    /// Picks one document of one maintenance note.
    /// </summary>
    public class MaintenanceNoteDocumentRequestRm
    {
        /// <summary>
        /// Id of the Maintenance Note Id that we are interested in
        /// </summary>
        [Required]
        public long MaintenanceNoteId { get; set; }

        /// <summary>
        /// Id of the File/Document
        /// </summary>
        [Required]
        [Range(typeof(long), "1", "9223372036854775807")]
        public long DocumentId { get; set; }
    }
}
