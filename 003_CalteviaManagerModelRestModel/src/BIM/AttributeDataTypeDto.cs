/*
 * Data types an attribute value can have, stored as a short; Undefined (0) is the default.
 */
namespace Caltevia.Manager.Model.RestModel.BIM
{
    public enum AttributeDataTypeDto : short
    {
        Undefined = 0,
        Number = 1,
        Text = 2,
        Link = 3,
        DateTime = 4,
        Boolean = 5,
        Sum = 6,
        Calculation = 7,
        TextTranslation = 8,
        Memo = 9,
        LongText = 10
    }
}
