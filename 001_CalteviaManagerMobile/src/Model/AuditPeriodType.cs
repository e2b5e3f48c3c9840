/*
 * Audit periods. Weekly is zero and therefore the default value.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public enum AuditPeriodType
    {
        Weekly,
        Monthly,
        Yearly
    }
}
