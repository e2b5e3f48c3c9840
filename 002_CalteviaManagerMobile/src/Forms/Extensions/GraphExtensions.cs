/*
 * Appends chart items built from portfolio summaries to a caller-supplied collection. Each status
 * becomes one ChartDataItem whose value is the summary figure and whose label is a localized
 * resource text formatted with that figure. The collection is not cleared first, and the order of
 * the Add calls sets the order of the chart items.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Forms.Features.Portfolio;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Forms.Extensions
{
    public class GraphExtensions
    {
        private readonly Localization.Resources resources;

        public GraphExtensions(Localization.Resources resources)
        {
            this.resources = resources;
        }
        /// <summary>
        /// Adds four items in this order: considered, decided, in progress, finished. Each label
        /// embeds the amount formatted as money in the given culture and currency with zero
        /// decimals, passed to the resource text as argument {0}.
        /// </summary>
        public void AddLongTermPlanGraph(ObservableCollection<ChartDataItem> longTermPlan, LongTermPlanningCostSummary KPP, CultureInfo culture)
        {
            longTermPlan.Add(new ChartDataItem { Type = string.Format(R("Graph_KPP_ExecutionConsidered"), MoneyExtensions.FormatMoney(culture, KPP.CurrencyCode, KPP.ExecutionConsidered, 0)), Value = KPP.ExecutionConsidered });
            longTermPlan.Add(new ChartDataItem { Type = string.Format(R("Graph_KPP_ExecutionDecided"), MoneyExtensions.FormatMoney(culture, KPP.CurrencyCode, KPP.ExecutionDecided, 0)), Value = KPP.ExecutionDecided });
            longTermPlan.Add(new ChartDataItem { Type = string.Format(R("Graph_KPP_InProgress"), MoneyExtensions.FormatMoney(culture, KPP.CurrencyCode, KPP.InProgress, 0)), Value = KPP.InProgress });
            longTermPlan.Add(new ChartDataItem { Type = string.Format(R("Graph_KPP_Finished"), MoneyExtensions.FormatMoney(culture, KPP.CurrencyCode, KPP.Finished, 0)), Value = KPP.Finished });
        }

        /// <summary>
        /// Adds service request counts as three items: new, in progress, finished. The raw count is
        /// passed to string.Format, so it is formatted with the current culture.
        /// </summary>
        public void AddServiceGraph(ObservableCollection<ChartDataItem> requests, ServiceRequestSummary PPP)
        {
            requests.Add(new ChartDataItem { Type = string.Format(R("Graph_PPP_New"), PPP.New), Value = PPP.New });
            requests.Add(new ChartDataItem { Type = string.Format(R("Graph_PPP_InProgress"), PPP.InProgress), Value = PPP.InProgress });
            requests.Add(new ChartDataItem { Type = string.Format(R("Graph_PPP_Finished"), PPP.Finished), Value = PPP.Finished });
        }

        /// <summary>
        /// Adds maintenance task counts as three items: late, open, finished.
        /// </summary>
        public void AddMaintenancePlanGraph(ObservableCollection<ChartDataItem> tasks, MaintenanceTaskSummary PJP)
        {
            tasks.Add(new ChartDataItem { Type = string.Format(R("Graph_PJP_Late"), PJP.Late), Value = PJP.Late });
            tasks.Add(new ChartDataItem { Type = string.Format(R("Graph_PJP_Open"), PJP.Open), Value = PJP.Open });
            tasks.Add(new ChartDataItem { Type = string.Format(R("Graph_PJP_Finished"), PJP.Finished), Value = PJP.Finished });
        }

        /// <summary>
        /// Looks up localized text from the injected resources by key.
        /// </summary>
        private string R(string key) => resources.GetText(key);
    }
}
