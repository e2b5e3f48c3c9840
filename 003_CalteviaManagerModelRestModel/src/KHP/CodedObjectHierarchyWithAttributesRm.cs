/*
 * Two hierarchy nodes that add an attribute list: one for the plain coded-object tree and one for
 * the favorite tree. Each passes itself as T, so its ChildObjects hold nodes of the same type.
 */
using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.BIM;

namespace Caltevia.Manager.Model.RestModel.KHP
{
    [DataContract]
    public class CodedObjectHierarchyWithAttributesRm : CodedObjectHierarchyBaseRm<CodedObjectHierarchyWithAttributesRm>
    {
        /// <summary>
        /// Order 100 ranks Attributes below ChildObjects, which uses Order 1000.
        /// </summary>
        [DataMember(Order = 100)]
        public System.Collections.Generic.List<CodedObjectAttributeAndValueRm> Attributes { get; set; }
    }

    [DataContract]
    public class FavoriteObjectHierarchyWithAttributesRm : FavoriteObjectHierarchyRm<FavoriteObjectHierarchyWithAttributesRm>
    {
        [DataMember(Order = 100)]
        public System.Collections.Generic.List<CodedObjectAttributeAndValueRm> Attributes { get; set; }
    }
}
