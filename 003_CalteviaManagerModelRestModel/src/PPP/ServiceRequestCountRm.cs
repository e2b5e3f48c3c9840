/*
 * Pairs a service request count with the lowest service request phase it reports.
 */
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class ServiceRequestCountRm
    {
        public int Count { get; set; }
        
        public ServiceRequestPhaseRm LowestServiceRequestPhase { get; set; }
    }
}
