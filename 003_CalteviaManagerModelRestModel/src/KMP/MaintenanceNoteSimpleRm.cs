/*
 * Flat list row for a maintenance note, giving creator, service area, phase and object as plain
 * strings rather than nested models.
 */
using System;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    public class MaintenanceNoteSimpleRm
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public string CreatedBy { get; set; }
        public DateTime OccurrenceDate { get; set; }
        public string ServiceAreaName { get; set; }
        public string PhaseName { get; set; }
        /// <summary>
        /// Numeric form of the phase, held next to its name.
        /// </summary>
        public long PhaseNumber { get; set; }
        public string ObjectName { get; set; }
    }
}
