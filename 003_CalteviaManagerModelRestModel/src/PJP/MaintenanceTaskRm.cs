/*
 * Groups a maintenance task for transfer: its service area, package and mission, the task itself
 * as an event, and its object links listed as Jobs.
 */
using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Model.RestModel.KHP;

namespace Caltevia.Manager.Model.RestModel.PJP
{
    public class MaintenanceTaskRm
    {
        public ServiceAreaSimpleRm ServiceArea { get; set; }
        public PackageRm Package { get; set; }
        public EventRm Task { get; set; }
        public MissionRm Mission { get; set; }
        public List<EventObjectLinkRm> Jobs { get; set; }
    }
}
