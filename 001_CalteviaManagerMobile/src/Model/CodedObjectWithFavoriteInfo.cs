/*
 * Adds favorite state, a combined name, child and favorited-building counts, and the portfolio id
 * to a coded object.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class CodedObjectWithFavoriteInfo : CodedObject
    {
        public bool IsFavorite { get; set; }
        public string CombinedName { get; set; }
        public bool HasChildren { get; set; }
        public long FavoritedChildBuildingCount { get; set; }
        public long PortfolioId { get; set; }
    }
}
