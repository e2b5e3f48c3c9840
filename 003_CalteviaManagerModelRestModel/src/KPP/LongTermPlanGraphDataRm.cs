using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// Totals for the long-term plan graph, all expressed in Currency. Costs in other currencies
    /// are converted before summing. Values are Int32, so fractional amounts are not carried.
    /// </summary>
    public class LongTermPlanGraphDataRm
    {
        /// <summary>
        /// Currency to use when reading the values.
        /// Limits are always given in this currency.
        /// Actions may have costs in various currencies, but makes no sense to try to sum them up, thus the control limits will always give total sums in this currency.
        /// In case the action's cost was defined in another currency, the cost has been modified to this currency.
        /// </summary>
        public String Currency { get; set; }

        /// <summary>
        /// Sum of decided investment actions under consideration.
        /// </summary>
        public Int32 ExecutionConsidered { get; set; }

        /// <summary>
        /// Sum of decided investment actions included in the plan.
        /// </summary>
        public Int32 ExecutionDecided { get; set; }

        /// <summary>
        /// Sum of investment actions to be implemented that are currently being executed (under progress indication).
        /// </summary>
        public Int32 UnderProgress { get; set; }

        /// <summary>
        /// Sum of non-recurring investment actions that are implemented or partially implemented.
        /// </summary>
        public Int32 Finished { get; set; }
    }
}
