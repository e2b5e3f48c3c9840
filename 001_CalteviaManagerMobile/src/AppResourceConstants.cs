/*
 * Names the resource keys for the colours of the active, in-progress and finished statuses.
 */
namespace Caltevia.Manager.Mobile
{
    public static class AppResourceConstants 
    {
        public const string ACTIVESTATUSCOLOR = "ActiveStatusColor";
        public const string INPROGRESSSTATUSCOLOR = "InProgressStatusColor";
        public const string FINISHEDSTATUSCOLOR = "FinishedStatusColor";
    }
}
