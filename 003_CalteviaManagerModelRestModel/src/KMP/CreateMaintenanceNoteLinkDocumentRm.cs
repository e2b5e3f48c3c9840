using System.ComponentModel.DataAnnotations;
using Caltevia.Manager.Model.RestModel.DHP;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    /// <summary>
    /// Link document fields come from the base class; MaintenanceNoteId picks the note.
    /// </summary>
    public class CreateMaintenanceNoteLinkDocumentRm : CreateLinkDocumentRm
    {
        /// <summary>
        /// The maintenance note id to which the link document is added to
        /// </summary>
        [Required]
        public long MaintenanceNoteId { get; set; }
    }
}
