namespace Caltevia.Manager.Model.RestModel.DHP
{
    public class FileInfoRm
    {
        /// <summary>
        /// File id number
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// File name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// File size in bytes
        /// </summary>
        public long ContentLength { get; set; }

        /// <summary>
        /// File type
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Object to hold thumbnail information. This can be null if there is no available thumbnail information
        /// </summary>
        public ThumbnailRm Thumbnail { get; set; }
        /// <summary>
        /// FileType gives the file's category alongside its MIME type.
        /// </summary>
        public DHPFileTypeRm FileType { get; set; }
    }
}
