/*
 * Extends the coded-object hierarchy node with portfolio details. The non-generic subclass closes
 * T over itself, so the children of a favorite node are favorite nodes as well.
 */
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KHP
{
    public class FavoriteObjectHierarchyRm<T> : CodedObjectHierarchyBaseRm<T>
    {
        /// <summary>
        /// The Order values 85, 90 and 95 rank these three members below ChildObjects, which uses
        /// 1000.
        /// </summary>
        [DataMember(Order = 85)]
        public PortfolioTypeUsageRm TypeUsage { get; set; }

        [DataMember(Order = 90)]
        public string PortfolioName { get; set; }

        [DataMember(Order = 95)]
        public long PortfolioId { get; set; }

        /// <summary>
        /// Temporary: Reference to favoriteportfolioId
        /// </summary>
        [DataMember]
        public long FavoritePortfolioId { get; set; }
    }

    public class FavoriteObjectHierarchyRm : FavoriteObjectHierarchyRm<FavoriteObjectHierarchyRm>
    {
    }
}
