using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.DHP
{
    /// <summary>
    /// Default object for Document service
    /// </summary>
    public class DocumentRm
    {
        /// <summary>
        /// Document Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Document name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Document type
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Timestamp information about when the document has last been modified
        /// </summary>
        public DateTime Modified { get; set; }

        /// <summary>
        /// Collection of files that belong to this document
        /// </summary>
        public ICollection<FileInfoRm> Files { get; set; }

        /// <summary>
        /// Collection of links that belong to this document
        /// </summary>
        public ICollection<LinkRm> Links { get; set; }
    }
}
