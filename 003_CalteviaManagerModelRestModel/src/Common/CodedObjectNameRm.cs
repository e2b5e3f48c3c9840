using System.Runtime.Serialization;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// This is the equivalent of ICodedObject.
    /// </summary>
    [DataContract]
    public class CodedObjectNameRm
    {
        #region Properties

        /// <summary>
        /// Id of Coded Object.
        /// </summary>
        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// Id of this object in an external system, if any.
        /// </summary>
        [DataMember]
        public string ExternalSystemId { get; set; }

        /// <summary>
        /// Code, Name and the position strings feed the combined names below.
        /// </summary>
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Position1 { get; set; }

        [DataMember]
        public string Position2 { get; set; }

        /// <summary>
        /// Long code of Coded Object.
        /// </summary>
        [DataMember]
        public string LongCode { get; set; }

        /// <summary>
        /// Short name i.e. Code + Name in Coded Object.
        /// </summary>
        [DataMember]
        public string CombinedName { get; set; }

        /// <summary>
        /// Code or Name in Coded Object.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// Long name i.e. LongCode + Name in Coded Object.
        /// </summary>
        [DataMember]
        public string FullName { get; set; }
        #endregion
    }
}
