using System;

namespace Caltevia.Manager.Model.RestModel.KPP
{
    /// <summary>
    /// One extra information field of an action. Id identifies the row and cannot be used to
    /// update; updates must go through ValueId.
    /// </summary>
    public class ExtraInformationValueRm
    {
        /// <summary>
        /// Identifier for the line, which contains information about extra information value. 
        /// This id cannot be used to update the value. You should use ValueId for that. 
        /// </summary>
        public Int64 Id { get; set; }

        /// <summary>
        /// Identifier of the extra information value. 
        /// </summary>
        public Int64 ValueId { get; set; }

        /// <summary>
        /// Name of the extra information field. 
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Value of the extra information field. 
        /// </summary>
        public String Value { get; set; }
    }
}
