using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KHP
{
    /// <summary>
    /// Base for object trees; T is the node type of ChildObjects. ParentId and IsRoot carry no
    /// DataMember attribute.
    /// </summary>
    public abstract class CodedObjectHierarchyBaseRm<T> : CodedObjectRm
    {
        /// <summary>
        /// Parent id for actual object.
        /// </summary>
        public long ParentId { get; set; }
        
        /// <summary>
        /// Is this object a root.
        /// </summary>
        public bool IsRoot { get; set; }

        /// <summary>
        /// Order 1000 places the children after all other members in serialized output.
        /// </summary>
        [DataMember(Order = 1000)]
        public List<T> ChildObjects { get; set; }
    }

    /// <summary>
    /// Plain recursive object tree.
    /// </summary>
    public class CodedObjectHierarchyRm : CodedObjectHierarchyBaseRm<CodedObjectHierarchyRm>
    {
    }
}
