using System;
using System.ComponentModel.DataAnnotations;
using Caltevia.Manager.Model.RestModel.DHP;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Class for creating a link as an action's linked document.
    /// </summary>
    public class CreateActionLinkDocumentRm : CreateLinkDocumentRm
    {
        /// <summary>
        /// Indentifier for the action on which the document is created.
        /// </summary>
        [Required]
        public Int64 ActionId { get; set; }
    }
}
