/*
 * Plain Cacheable data holder with three integer counts; the class holds no logic.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class MaintenanceTaskSummary : Cacheable
    {
        public int Open { get; set; }

        public int Late { get; set; }

        public int Finished { get; set; }

        public MaintenanceTaskSummary()
        {
        }
    }
}
