/*
 * Roles on an action. Unknown is last, so Creator is the default.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum ActionParticipantRole
    {
        Creator,   // 0
        Advocator, // 1
        Approver,   // 2
        Unknown
    }
}
