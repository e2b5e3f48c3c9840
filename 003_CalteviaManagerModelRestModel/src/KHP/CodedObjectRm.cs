using System.Runtime.Serialization;
using Caltevia.Manager.Model.RestModel.Common;

namespace Caltevia.Manager.Model.RestModel.KHP
{
    /// <summary>
    /// Coded object with hierarchy ids. The obsolete members still serialize for older clients; new
    /// code should read TypeId, Id and FullName instead.
    /// </summary>
    [DataContract]
    public class CodedObjectRm : CodedObjectNameRm
    {
        /// <summary>
        /// Values depends on the type of the object.
        /// </summary>
        [DataMember]
        [System.Obsolete("Use FullName instead")]
        public long ObjectSort { set; get; }

        /// <summary>
        /// Hierarchy id for value of type.
        /// </summary>
        [DataMember]
        [System.Obsolete("Use TypeId instead")]
        public long TypeHierarchyId { get; set; }

        /// <summary>
        /// Hierarchy id for actual value.
        /// </summary>
        [DataMember]
        [System.Obsolete("Use Id instead")]
        public long ObjectHierarchyId { get; set; }

        /// <summary>
        /// Hierarchy id for value of type.
        /// </summary>
        [DataMember]
        public long TypeId { get; set; }
    }
}
