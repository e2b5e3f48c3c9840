/*
 * Holds the counts of succeeded and failed operations, with verdicts derived from them.
 */
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Services
{
    public class ExecutionResults
    {
        public int SucceededCount { get; private set; }

        public int FailedCount { get; private set; }

        /// <summary>
        /// This is the only settable member; the counts are fixed at construction.
        /// </summary>
        public bool HasRemainingPendingOperations { get; set; }

        public bool NothingExecuted => SucceededCount == 0 && FailedCount == 0;
        /// <summary>
        /// This is also true when nothing ran, because it checks only for zero failures;
        /// PartiallyFailed and Failed can never both be true.
        /// </summary>
        public bool Successful => FailedCount == 0;
        public bool PartiallyFailed => SucceededCount > 0 && FailedCount > 0;
        public bool Failed => FailedCount > 0 && SucceededCount == 0;

        public ExecutionResults() : this(0, 0) { }

        public ExecutionResults(int succeededCount, int failedCount)
        {
            SucceededCount = succeededCount;
            FailedCount = failedCount;
        }
    }
}
