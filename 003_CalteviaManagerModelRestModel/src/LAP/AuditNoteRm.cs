/*
 * Request body with an audit note; blank text fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    public class AuditNoteRm
    {
        [Required]
        public string Note { get; set; }
    }
}
