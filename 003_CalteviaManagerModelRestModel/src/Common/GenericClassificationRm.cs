using System;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Classification value on an object; SortProperty orders entries within a group.
    /// </summary>
    public class GenericClassificationRm
    {
        #region Properties

        /// <summary>
        /// Classification Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Classification instance Id
        /// </summary>
        public Guid InstanceId { get; set; }

        /// <summary>
        /// Classification name
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Classification value
        /// </summary> 
        public String Value { get; set; }

        /// <summary>
        /// Classification group name
        /// </summary>
        public String GroupName { get; set; }

        /// <summary>
        ///  Order of classification
        /// </summary>
        public Int32 SortProperty { get; set; }

        #endregion
    }
}
