using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    public class ChangeMaintenanceNotePhaseRm
    {
        /// <summary>
        /// Phase is a non-nullable enum, so a request without it gets InProgress, value 0.
        /// </summary>
        [Required]
        public PhaseRm Phase { get; set; }

        /// <summary>
        /// Free text history comment
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// These numeric values are what goes over the wire, so they must not be renumbered.
        /// </summary>
        public enum PhaseRm
        {
            /// <summary>
            /// To ongoing
            /// </summary>
            InProgress = 0,

            /// <summary>
            /// finish
            /// </summary>
            Finished = 1
        }
    }
}
