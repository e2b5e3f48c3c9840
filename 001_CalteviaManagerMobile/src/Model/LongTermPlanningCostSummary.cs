/*
 * Plain data holder deriving from Cacheable: a currency code plus four integer totals, with no
 * logic of its own.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class LongTermPlanningCostSummary : Cacheable
    {
        public string CurrencyCode { get; set; }
        public int ExecutionConsidered { get; set; }
        public int ExecutionDecided { get; set; }
        public int InProgress { get; set; }
        public int Finished { get; set; }

        public LongTermPlanningCostSummary()
        {
        }
    }
}
