using System;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Backed by short. Numbers 3 to 5 are unused and must stay free. Value and SingleSelection
    /// both store text, while CheckBox stores a bit and Integral a bigint. Text is capped at 500
    /// characters, and Decimal keeps two decimals in 20 digits.
    /// </summary>
    public enum ClassificationFieldTypeRm : short
    {
        /// <summary>
        /// Value/SingleSelection
        /// Type: Text
        /// </summary>
        Value = 0,

        /// <summary>
        /// Value/SingleSelection
        /// Type: Text
        /// </summary>
        SingleSelection = 1,

        /// <summary>
        /// MultiSelection
        /// Type: Text
        /// </summary>
        MultiSelection = 2,

        /// <summary>
        /// CheckBox
        /// Type: Bit
        /// </summary>
        CheckBox = 6,

        /// <summary>
        /// Text
        /// Type: NVarchar(500)
        /// </summary>
        Text = 7,

        /// <summary>
        /// Integral
        /// Type: Bigint
        /// </summary>
        Integral = 8,

        /// <summary>
        /// Decimal
        /// Type: Decimal(20,2)
        /// </summary>
        Decimal = 9
    }
}
