/*
 * Bundles flags that switch action features on or off, a currency code, and the account, class and
 * reason collections.
 */
using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    public class ActionSettingsRm
    {
        #region Properties

        public Boolean IsAccountsEnabled { get; set; }
        public Boolean IsApprovingProcessEnabled { get; set; }

        public Boolean IsBudgetEnabled { get; set; }

        public Boolean IsCostSpecificationRequired { get; set; }

        public Boolean IsExtraInformationFieldsEnabled { get; set; }

        public Boolean IsReasonsEnabled { get; set; }

        public Boolean IsReasonsRequired { get; set; }

        public String CurrencyCode { get; set; }

        /// <summary>
        /// Each ActionAccountRm, like the class and reason entries below, carries its own Children
        /// collection, so every entry can head a tree.
        /// </summary>
        public ICollection<ActionAccountRm> Accounts { get; set; }

        public ICollection<ActionClassRm> Classes { get; set; }

        public ICollection<ActionReasonRm> Reasons { get; set; }

        #endregion
    }
}
