/*
 * Cached options for creating long-term plan actions: lists of classes, reasons and accounts,
 * flags that say which inputs are enabled or required, a default account and the currency code.
 */
using System.Collections.ObjectModel;

namespace Caltevia.Manager.Mobile.Model
{
    public class LongTermPlanSettings : Cacheable
    {
        /// <summary>
        /// All three lists start empty, so readers get an empty collection instead of null before
        /// data is loaded.
        /// </summary>
        public LongTermPlanSettings()
        {
            this.Classes = new ObservableCollection<NameIdObject>();
            this.Reasons = new ObservableCollection<NameIdObject>();
            this.Accounts = new ObservableCollection<NameIdObject>();
        }

        public ObservableCollection<NameIdObject> Classes { get; set; }

        public bool IsCostEstimateRequired { get; set; }
        public bool IsReasonsEnabled { get; set; }
        public bool IsReasonsRequired { get; set; }

        public bool IsAccountsEnabled { get; set; }
        public ObservableCollection<NameIdObject> Reasons { get; set; }
        public ObservableCollection<NameIdObject> Accounts { get; set; }
        public long? DefaultAccountId { get; set; }
        public string UsedCurrencyCode { get; set; }
    }
}
