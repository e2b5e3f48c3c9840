/*
 * Request body that moves a maintenance task to a required target phase.
 */
using Caltevia.Manager.Model.RestModel.KHP;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.PJP
{
    public class ChangeMaintenanceTaskPhaseRm
    {
        [Required]
        public MaintenanceTaskPhaseRm Phase { get; set; }
        /// <summary>
        /// This has no validation attribute, so a null list passes model validation.
        /// </summary>
        public List<long> ObjectIds {get; set;}
    }
}
