using System;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Value carried as Object, so its runtime type depends on the field type.
    /// </summary>
    public class GenericClassificationValueRm
    {
        #region Properties

        /// <summary>
        /// Classification ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Classification value
        /// </summary>
        public Object Value { get; set; }

        #endregion
    }
}
