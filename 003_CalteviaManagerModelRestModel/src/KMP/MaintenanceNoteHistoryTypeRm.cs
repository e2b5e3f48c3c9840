/*
 * Kinds of maintenance note history entry: comments, messages, and events or tasks being added,
 * deleted, completed or returned.
 */
namespace Caltevia.Manager.Model.RestModel.KMP
{
    public enum MaintenanceNoteHistoryTypeRm
    {
        Undefined = 0,
        Comment = 1,
        Message = 2,
        Other = 3,
        EventAdded = 4,
        TaskAdded = 5,
        EventDeleted = 6,
        TaskDeleted = 7,
        EventCompleted = 8,
        EventReturned = 9,
        TaskCompleted = 10,
        TaskReturned = 11
    }
}
