/*
 * Phases of a maintenance note, with Undefined as the zero default.
 */
namespace Caltevia.Manager.Model.RestModel.KMP
{
    public enum MaintenanceNotePhaseRm
    {
        Undefined = 0,

        NotUsed = 1,

        InProcess = 2,

        Finished = 3
    }
}
