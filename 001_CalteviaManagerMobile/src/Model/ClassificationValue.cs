/*
 * Pairs a label with its value text, both ready for display.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class ClassificationValue
    {
        public string DisplayName { get; set; }
        public string DisplayValue { get; set; }
    }
}
