/*
 * One history entry of a maintenance note: the phase and type of the change, its value as text,
 * who made it and when, and whether the note's creator may see it.
 */
using System;

namespace Caltevia.Manager.Model.RestModel.KMP
{
    public class MaintenanceNoteHistoryRm
    {
        public long Id { get; set; }
        public MaintenanceNotePhaseRm Phase { get; set; }
        public MaintenanceNoteHistoryTypeRm Type { get; set; }
        public string Value { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime UpdatedAt { get; set; }
        public bool IsVisibleToCreator { get; set; }
    }
}
