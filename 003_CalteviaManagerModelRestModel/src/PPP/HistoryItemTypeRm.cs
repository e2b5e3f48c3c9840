/*
 * Kinds of history entry, such as phase, type, urgency or service area changes, comments and
 * messages; numbering starts at 1.
 */
namespace Caltevia.Manager.Model.RestModel.PPP
{
    public enum HistoryItemTypeRm
    {
        PhaseChange = 1,
        NewWorkOrder = 2,
        Comment = 3,
        Message = 4,
        Quality = 5,
        ServiceAreaChange = 6,
        Relocate = 7,
        TypeChange = 8,
        TypeReturn = 9,
        ServiceAreaTypeChange = 10,
        UrgencyChange = 11
    }
}
