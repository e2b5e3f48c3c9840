using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.KHP
{    
    /// <summary>
    /// Coded object with its own object id and parent; ParentId is null for a root.
    /// </summary>
    [DataContract]
    public class CodedObjectWithParentAndBuildingRm : CodedObjectRm
    {
        /// <summary>
        /// Parent object id.
        /// </summary>
        [DataMember]
        public long ObjectId { get; set; }

        /// <summary>
        /// Parent object id. Null if no parent.
        /// </summary>
        [DataMember]
        public long? ParentId { get; set; }
    }
}
