namespace Caltevia.Manager.Model.RestModel.DHP
{
    /// <summary>
    /// Thumbnail object to hold information about the available thumbnail.
    /// </summary>
    public class ThumbnailRm
    {
        /// <summary>
        /// Thumbnail content
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Thumbnail content type
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Content length in bytes
        /// </summary>
        public long ContentLength { get; set; }
        /// <summary>
        /// ContentEncoding tells how Content is encoded.
        /// </summary>
        public string ContentEncoding { get; set; }
    }
}
