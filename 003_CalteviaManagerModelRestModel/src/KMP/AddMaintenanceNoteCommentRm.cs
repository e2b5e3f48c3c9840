/*
 * Request body that carries one comment text for a maintenance note.
 */
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    public class AddMaintenanceNoteCommentRm
    {
        /// <summary>
        /// Null, empty or whitespace-only text fails validation.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        public string Comment { get; set; }
    }
}
