namespace Caltevia.Manager.Model.RestModel.BIM
{
    /// <summary>
    /// One attribute value of a coded object. Which value field is filled depends on DataType: text
    /// values use AttributeTextValue, numeric ones AttributeNumberValue, which is null when no
    /// number exists.
    /// </summary>
    public class CodedObjectAttributeAndValueRm
    {
        /// <summary>
        /// MANAGER_ATTRIBUTE_ID
        /// </summary>
        public long AttributeId { get; set; }

        /// <summary>
        /// DATA_TYPE (cast from Int16 to Enum)
        /// </summary>
        public AttributeDataTypeDto DataType { get; set; }

        /// <summary>
        /// ATTRIBUTE_NAME
        /// </summary>
        public string AttributeName { get; set; }

        /// <summary>
        /// Identifies the coded object this attribute value belongs to.
        /// </summary>
        public long ObjectId { get; set; }

        /// <summary>
        /// ATTRIBUTE_TEXT_VALUE
        /// </summary>
        public string AttributeTextValue { get; set; }

        /// <summary>
        /// ATTRIBUTE_NUMBER_VALUE
        /// </summary>
        public decimal? AttributeNumberValue { get; set; }

        /// <summary>
        /// ATTRIBUTE_ADDITIONAL_VALUE
        /// </summary>
        public string AttributeAdditionalValue { get; set; }

        /// <summary>
        /// ATTRIBUTE_UNIT (Yksikkö)
        /// </summary>
        public string AttributeUnit { get; set; }

        /// <summary>
        /// un_KAP.ATTRIBUTE_USAGE.USAGE_TYPE_NAME
        /// </summary>
        public string AttributeUsageName { get; set; }
    }
}
