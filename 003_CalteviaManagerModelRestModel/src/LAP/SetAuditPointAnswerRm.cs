/*
 * Request body that selects one answer, by id, for an audit point.
 */
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.LAP
{
    public class SetAuditPointAnswerRm
    {
        [Required]
        public long SelectedAnswerId { get; set; }
    }
}
