/*
 * Wraps a queued IOperation in two progress states: one for its local cache part and one for its
 * server part. It derives a combined State from the two. OperationExecutor sets both states and
 * reads them to decide what to run again.
 */
namespace Caltevia.Manager.Mobile.OperationsNew
{
    public class OperationEntry
    {
        public enum StateEnum
        {
            Pending,
            Executing,
            Executed,
            Failed,
            FailedRetryable,
            PartiallyExecuted
        }
        /// <summary>
        /// The checks run in order, so Failed wins over Executing. Both Executed gives Executed;
        /// either Failed gives Failed; either Executing gives Executing; both Pending gives
        /// Pending. Offline Executed with online Pending or FailedRetryable gives
        /// PartiallyExecuted. Every other pair, for example offline Pending with online Executed,
        /// gives Failed.
        /// </summary>
        public StateEnum State
        {
            get
            {
                if (OfflineState == StateEnum.Executed && OnlineState == StateEnum.Executed)
                {
                    return StateEnum.Executed;
                }
                else if (OfflineState == StateEnum.Failed || OnlineState == StateEnum.Failed)
                {
                    return StateEnum.Failed;
                }
                else if (OfflineState == StateEnum.Executing || OnlineState == StateEnum.Executing)
                {
                    return StateEnum.Executing;
                }
                else if (OfflineState == StateEnum.Pending && OnlineState == StateEnum.Pending)
                {
                    return StateEnum.Pending;
                }
                else if (OfflineState == StateEnum.Executed && OnlineState == StateEnum.Pending)
                {
                    return StateEnum.PartiallyExecuted;
                }
                else if (OfflineState == StateEnum.Executed && OnlineState == StateEnum.FailedRetryable)
                {
                    return StateEnum.PartiallyExecuted;
                }
                else
                {
                    return StateEnum.Failed;
                }
            }
        }
        /// <summary>
        /// Neither state is set in the constructor, so both start at Pending, the first enum
        /// member.
        /// </summary>
        public StateEnum OfflineState { get; set; }
        public StateEnum OnlineState { get; set; }
       
        public IOperation Operation { get; private set; }
     

        public OperationEntry(IOperation operation)
        {
            this.Operation = operation;
        }
        
    }
}
