/*
 * Cached maintenance task holding its objects and a list of description texts.
 */
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class MaintenanceTask : Cacheable
    {
        public List<MaintenanceObject> Objects { get; set; }
        public List<string> Descriptions { get; set; }
    }
}
