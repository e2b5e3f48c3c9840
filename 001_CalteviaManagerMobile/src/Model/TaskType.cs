/*
 * Task kinds with explicit values. After Audit at 4 there is a gap to LongTermPlanning at 98 and
 * Meter at 99.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum TaskType
    {
        Unknown = 0,
        ServiceRequest = 1,
        MaintenanceTask = 2,
        MaintenanceNote = 3,
        Audit=4,
        LongTermPlanning = 98,
        Meter = 99
    }
}
