/*
 * Separates a regular portfolio from one built of the most recently used objects.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.ObjectSelection
{
    public enum PortfolioType
    {
        Regular,
        MostRecentlyUsedObjects
    }
}
