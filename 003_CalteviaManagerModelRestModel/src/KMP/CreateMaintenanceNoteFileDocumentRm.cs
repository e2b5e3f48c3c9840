using System.ComponentModel.DataAnnotations;
using Caltevia.Manager.Model.RestModel.DHP;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    /// <summary>
    /// File document fields come from the base class; MaintenanceNoteId picks the note.
    /// </summary>
    public class CreateMaintenanceNoteFileDocumentRm : CreateFileDocumentRm
    {
        /// <summary>
        /// The maintenance note id to which the file document is added to
        /// </summary>
        [Required]
        public long MaintenanceNoteId { get; set; }
    }
}
