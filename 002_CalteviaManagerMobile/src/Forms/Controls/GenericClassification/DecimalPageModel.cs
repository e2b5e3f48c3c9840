/*
 * Keeps the text a user types for a decimal reading and, on every set, stores its parsed number on
 * the view classification held by the base page model.
 */
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification
{
    public class DecimalPageModel : GenericClassificationControlPageModel
    {
        string newReadingBind;

        public DecimalPageModel(LocalRepository repo, ClassificationSetting mainField) : base(repo, mainField)
        {
        }

        public string NewReadingBind
        {
            get => newReadingBind;
            set
            {
                newReadingBind = value;
                // NewReading is read before the change is raised, so the stored DecimalValue is
                // already current when listeners react.
                viewClassification.DecimalValue = NewReading;
                RaisePropertyChanged(nameof(NewReadingBind));
            }
        }

        /// <summary>
        /// Text that is no number in the current culture gives zero.
        /// </summary>
        public decimal NewReading
        {
            get
            {
                decimal.TryParse(NewReadingBind, out decimal result);
                return result;
            }
        }
    }
}
