/*
 * Two counts of maintenance notes, finished and in progress, for a graph.
 */
namespace Caltevia.Manager.Model.RestModel.KMP
{
    public class MaintenanceNoteGraphDataRm
    {
        public int Finished { get; set; }
        public int UnderProgress { get; set; }
       
    }
}
