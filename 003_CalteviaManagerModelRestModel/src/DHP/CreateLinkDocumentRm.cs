using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.DHP
{
    /// <summary>
    /// Both the document name and the Url are required.
    /// </summary>
    public class CreateLinkDocumentRm
    {
        /// <summary>
        /// Name to be given to link document
        /// </summary>
        [Required]
        public string DocumentName { get; set; }

        /// <summary>
        /// Id of the document class (image, manual, ...)
        /// </summary>
        public long? DocumentClassId { get; set; }

        /// <summary>
        /// The URL that is tied to this link document
        /// </summary>
        [Required]
        public string Url { get; set; }
    }
}
