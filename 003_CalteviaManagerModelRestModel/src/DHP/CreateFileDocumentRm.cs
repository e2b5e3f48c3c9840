using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.DHP
{
    /// <summary>
    /// Metadata for a new file document; the file content itself is not a member here.
    /// </summary>
    public class CreateFileDocumentRm
    {
        /// <summary>
        /// Name of the main document
        /// </summary>
        public string DocumentName { get; set; }

        /// <summary>
        /// Id of the document class (image, manual, ...)
        /// </summary>
        public long? DocumentClassId { get; set; }

        /// <summary>
        /// Full file name with extension
        /// </summary>
        [Required]
        public string FileName { get; set; }

        /// <summary>
        /// Approximate length of the file in bytes
        /// </summary>
        [Required]
        public long ContentLength { get; set; }

        /// <summary>
        /// File type as mime type
        /// </summary>
        public string MimeType { get; set; }
        /// <summary>
        /// ContentEncoding tells how the uploaded content is encoded.
        /// </summary>
        public string ContentEncoding { get; set; }
    }
}
