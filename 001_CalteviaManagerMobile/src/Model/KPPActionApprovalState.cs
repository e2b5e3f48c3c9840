/*
 * Action approval states. ApprovalProcessNotStarted is zero and the default.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum KPPActionApprovalState
    {
        ApprovalProcessNotStarted,
        Approved,
        New,
        Recommended,
        Rejected
    }
}
