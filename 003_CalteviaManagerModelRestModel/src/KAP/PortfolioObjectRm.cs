using System;

namespace Caltevia.Manager.Model.RestModel.KAP
{
    /// <summary>
    /// Object within a customer portfolio. ObjectId and PortfolioObjectId are different ids.
    /// HierarchyOrderString sorts hierarchically with plain string ordering, for example 0000/0001
    /// sorts before 0000/0002.
    /// </summary>
    public class PortfolioObjectRm
    {
        /// <summary>
        /// Id of the object in the customer portfolio.
        /// </summary>
        public long ObjectId { get; set; }

        /// <summary>
        /// Id of the object in the portfolio.
        /// </summary>
        public long PortfolioObjectId { get; set; }

        /// <summary>
        /// Object Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Long code of the object
        /// </summary>
        public string LongCode { get; set; }

        /// <summary>
        /// Combined name for the object
        /// </summary>
        public string CombinedName { get; set; }

        /// <summary>
        /// Does the object have children.
        /// </summary>
        public bool HasChildren { get; set; }

        /// <summary>
        /// Is the object in the folder as childobject
        /// </summary>
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Hierarchy order of the object in the form of 0000/0002/0001. Used in sorting the objects in hierarchical order using the normal alphabetical sorting algorithm.
        /// </summary>
        public string HierarchyOrderString { get; set; }

        /// <summary>
        /// Usage type of the portfolio this object is in.
        /// </summary>
        public Caltevia.Manager.Model.RestModel.KHP.PortfolioTypeUsageRm TypeUsage { get; set; }
    }

    /// <summary>
    /// Portfolio object also carrying how many children are favourites.
    /// </summary>
    public class PortfolioObjectWithFavoriteChildCountRm : PortfolioObjectRm
    {
        /// <summary>
        /// Favorite child count.
        /// </summary>
        public int FavoriteChildCount { get; set; }
    }
}
