/*
 * Application process areas numbered 0 to 8; Settings is 0 and therefore also the default value.
 */
namespace Caltevia.Manager.Model.RestModel.Common
{
    public enum ProcessesRm
    {
        Settings = 0,
        ServiceRequests = 1,
        MaintenanceNotes = 2,
        MaintenancePlans = 3,
        Audits = 4,
        Energy = 5,
        LongtermPlanning = 6,
        Documents = 7,
        Map = 8
    }
}
