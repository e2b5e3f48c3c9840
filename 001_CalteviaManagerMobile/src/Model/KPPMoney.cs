/*
 * Amount as a decimal, with its currency held as a separate string.
 */
using System.Diagnostics;

namespace Caltevia.Manager.Mobile.Model
{
    [DebuggerDisplay("{Amount} ({Currency})")]
    public class KPPMoney
    {
        public decimal Amount { get; set; }
        public string Currency { get; set; }
    }
}
