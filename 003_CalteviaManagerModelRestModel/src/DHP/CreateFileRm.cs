using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.DHP
{
    /// <summary>
    /// Metadata for adding a file.
    /// </summary>
    public class CreateFileRm
    {
        /// <summary>
        /// Full name of the file with extension
        /// </summary>
        [Required]
        public string FileName { get; set; }

        public string ContentEncoding { get; set; }

        /// <summary>
        /// ReturnThumbnail defaults to true, so a thumbnail is asked for unless the caller sends
        /// false.
        /// </summary>
        public bool ReturnThumbnail { get; set; } = true;
    }
}
