/*
 * Kinds of portfolio, from root and manual ones to dynamic, personal and favorite portfolios.
 */
namespace Caltevia.Manager.Model.RestModel.KAP
{
    public enum PortfolioTypeRm
    {
        Undefined = 0,
        Root = 1,
        Manual = 2,
        DynamicType = 3,
        DynamicAttribute = 4,
        DynamicContactInformation = 5,
        Personal = 6,
        Favorite = 7
    }
}
