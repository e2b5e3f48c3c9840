/*
 * App functional areas with implicit values starting at Settings as zero, so inserting a member
 * renumbers every member after it.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum Process
    {
        Settings,
        ServiceRequests,
        MaintenanceNotes,
        MaintenancePlans,
        Audits,
        Energy,
        LongtermPlanning,
        Documents,
        Map,
        AlarmsAndEvents,
        ConsumptionMonitoring
    }
}
