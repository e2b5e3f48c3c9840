/*
 * Task states plus an All member. Unknown is zero and the default.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum TaskStatus
    {
        Unknown,
        New,
        InProgress,
        Finished,
        Approved,
        Draft,
        All
    }
}
