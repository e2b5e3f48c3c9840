/*
 * Request body for adding a comment to a service request.
 */
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class AddServiceRequestCommentRm
    {
        /// <summary>
        /// With AllowEmptyStrings set to false, an empty string fails validation as well as null.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        public string Comment { get; set; }

        /// <summary>
        /// Required on a non-nullable bool can never fail, so an omitted value binds as false.
        /// </summary>
        [Required]
        public bool ShowToRequestor { get; set; }
    }
}
