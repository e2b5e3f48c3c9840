namespace Caltevia.Manager.Model.RestModel.DHP
{
    /// <summary>
    /// A link that belongs to a document.
    /// </summary>
    public class LinkRm
    {
        /// <summary>
        /// Id of the link document
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Address of the link
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Name of the link
        /// </summary>
        public string Name { get; set; }
    }
}
