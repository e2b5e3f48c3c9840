using System;
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KHP
{
    /// <summary>
    /// Object entry for favourite selection. ChildCount and FavoritedChildCount are null when not
    /// computed for the request; for example 5 and 2 means two of five children are favourites.
    /// </summary>
    [DataContract]
    public class CodedObjectWithFavoriteInfoRm
    {
        /// <summary>
        /// Is the object favorited
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Object id
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// Depends on the url
        /// </summary>
        [DataMember]
        public string CombinedName { get; set; }

        /// <summary>
        /// Depends on the url
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Possible child count
        /// </summary>
        [DataMember]
        public long? ChildCount { get; set; }

        /// <summary>
        /// Favorited child count
        /// </summary>
        [DataMember]
        public long? FavoritedChildCount { get; set; }
    }
}
