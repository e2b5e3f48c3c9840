namespace Caltevia.Manager.Model.RestModel.PJP
{
    public enum MaintenanceJobPhaseRm
    {
        /// <summary>
        /// Zero means New, so a default value is a new job.
        /// </summary>
        New = 0,

        /// <summary>
        /// All it's tasks are finished
        /// </summary>
        Finished = 1
    }
}
