/*
 * An object within a maintenance task, with id, name and finished flag.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class MaintenanceObject
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public bool Finished {get;set;}
    }
}
