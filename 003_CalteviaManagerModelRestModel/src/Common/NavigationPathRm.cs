using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// This represent the hierarchy of the FULL navigation path excluding the buildings.
    /// </summary>
    [DataContract]
    public class NavigationPathRm : CodedObjectNameRm
    {
        /// <summary>
        /// Link to the parent step; null ends the chain at the top.
        /// </summary>
        [DataMember]
        public NavigationPathRm ParentObject { get; set; }
    }
}
