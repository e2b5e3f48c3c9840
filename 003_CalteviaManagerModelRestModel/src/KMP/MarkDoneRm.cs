using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    /// <summary>
    /// Required makes the comment compulsory, but an empty string still passes.
    /// </summary>
    public class MarkDoneRm
    {
        /// <summary>
        /// Free text comment
        /// </summary>
        [Required]
        public string Comment { get; set; }
    }
}
