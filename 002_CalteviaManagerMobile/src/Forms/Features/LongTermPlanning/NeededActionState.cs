/*
 * Enumerates approve and recommend action states, each as needed, in progress or finished, plus
 * default and no-action states.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.LongTermPlanning
{
    public enum NeededActionState
    {
        DefaultState,
        NoActionsNeeded,
        ApproveActionNeeded,
        RecommendActionNeeded,
        ApproveActionInProgress,
        RecommendActionInProgress,
        ApproveActionFinished,
        RecommendActionFinished
    }
}
