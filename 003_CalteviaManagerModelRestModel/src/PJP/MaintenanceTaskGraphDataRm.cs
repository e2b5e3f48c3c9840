/*
 * Three counts of maintenance tasks, finished, late and open, for a graph.
 */
namespace Caltevia.Manager.Model.RestModel.PJP
{
    public class MaintenanceTaskGraphDataRm
    {
        public int Finished { get; set; }
        public int Late { get; set; }
        public int Open { get; set; }
    }
}
