namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Possible phases for all actions
    /// </summary>
    public enum ActionPhaseRm
    {
        /// <summary>
        /// Default value for an unset phase. The others run in order from 1 to 5, so numeric
        /// comparisons follow the action's progress.
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Action marked for no execution
        /// </summary>
        NoExecution = 1,

        /// <summary>
        /// Action marked for consideration
        /// </summary>
        ExecutionConsidered = 2,

        /// <summary>
        /// Action marked for decision
        /// </summary>
        ExecutionDecided = 3,

        /// <summary>
        /// Action marked for execution 
        /// </summary>
        InProgress = 4,

        /// <summary>
        /// Action marked as finished
        /// </summary>
        Finished = 5
    }
}
