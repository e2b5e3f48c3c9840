namespace Caltevia.Manager.Mobile.Model
{
    /// <summary>
    /// Higher value means also more completed (value check must be done by index).
    /// </summary>
    public enum LongTermPlanningStatus
    {
        /// <summary>
        /// Keep this order: comparisons rely on the numeric order.
        /// </summary>
        ExecutionConsidered,
        ExecutionDecided,
        InProgress,
        Finished
    }
}
