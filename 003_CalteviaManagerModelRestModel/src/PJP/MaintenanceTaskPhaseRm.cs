/*
 * Task phases in order New, InProgress, Finished; New is the default.
 */
namespace Caltevia.Manager.Model.RestModel.PJP
{
    public enum MaintenanceTaskPhaseRm
    {
        New = 0,
        InProgress = 1,
        Finished = 2
    }
}
