using System;
using System.ComponentModel.DataAnnotations;
using Caltevia.Manager.Model.RestModel.DHP;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Class for creating a file as an action's linked document.
    /// </summary>
    public class CreateActionFileDocumentRm : CreateFileDocumentRm
    {
        /// <summary>
        /// Action the uploaded file is attached to; required in addition to the file fields of the
        /// base class.
        /// </summary>
        [Required]
        public Int64 ActionId { get; set; }
    }
}
