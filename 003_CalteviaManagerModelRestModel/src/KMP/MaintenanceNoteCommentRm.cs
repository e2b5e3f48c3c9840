using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    /// <summary>
    /// A comment as stored, tied to its maintenance note by MaintenanceNoteId.
    /// </summary>
    public class MaintenanceNoteCommentRm
    {
        /// <summary>
        /// Comment id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Maintenance note id
        /// </summary>
        public long MaintenanceNoteId { get; set; }

        /// <summary>
        /// Content of the comment
        /// </summary>
        public string Comment { get; set; }
    }
}
