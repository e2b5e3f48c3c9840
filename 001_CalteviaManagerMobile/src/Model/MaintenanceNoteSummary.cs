/*
 * Plain Cacheable data holder with two integer counts and no behavior.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class MaintenanceNoteSummary : Cacheable
    {
        public int InProgress { get; set; }
        public int Finished { get; set; }

        public MaintenanceNoteSummary()
        {
        }
    }
}
