/*
 * Holds counts of finished, new and under-progress service requests for a graph.
 */
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PPP
{
    public class ServiceRequestGraphDataRm
    {
        public int Finished { get; set; }
        public int New { get; set; }
        public int UnderProgress { get; set; }
    }
}
