/*
 * Plain Cacheable data holder with three integer counts and no logic of its own.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class ServiceRequestSummary : Cacheable
    {
        public int New { get; set; }

        public int InProgress { get; set; }

        public int Finished { get; set; }

        public ServiceRequestSummary()
        {
        }
    }
}
