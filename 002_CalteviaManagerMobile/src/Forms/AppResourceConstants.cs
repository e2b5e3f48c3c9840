/*
 * Resource dictionary keys naming the colours for active, in-progress and finished statuses.
 */
namespace Caltevia.Manager.Mobile.Forms
{
    public static class AppResourceConstants
    {
        public const string ACTIVESTATUSCOLOR = "ActiveStatusColor";
        public const string INPROGRESSSTATUSCOLOR = "InProgressStatusColor";
        public const string FINISHEDSTATUSCOLOR = "FinishedStatusColor";
    }
}
