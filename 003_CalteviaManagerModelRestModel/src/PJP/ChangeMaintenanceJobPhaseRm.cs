/*
 * Request body that carries the single required target phase for a maintenance job.
 */
using Caltevia.Manager.Model.RestModel.KHP;
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.PJP
{
    public class ChangeMaintenanceJobPhaseRm
    {
        [Required]
        public MaintenanceJobPhaseRm Phase { get; set; }
    }
}
