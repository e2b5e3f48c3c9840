/*
 * Object kinds a portfolio type applies to; Undefined (0) is the default.
 */
namespace Caltevia.Manager.Model.RestModel.KHP
{
    public enum PortfolioTypeUsageRm
    {
        Undefined = 0,
        Portfolio = 1,
        Facility = 2,
        Building = 3,
        Equipment = 4,
        PrivatePortfolio = 5
    }
}
