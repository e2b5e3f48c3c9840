namespace Caltevia.Manager.Model.RestModel.DHP
{
    public class SimpleDocumentWithBase64ImageRm
    {
        /// <summary>
        /// Id of the document
        /// </summary>
        public long DocumentId { get; set; }

        /// <summary>
        /// Id of the image file
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// Name of the document these images belong to
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Image as base64 string
        /// </summary>
        public string ImageSource { get; set; }
        /// <summary>
        /// IsImage tells whether ImageSource holds an image.
        /// </summary>
        public bool IsImage { get; set; }
    }
}
