/*
 * Holds the text typed for an integer classification reading, parses it to an int and writes that
 * into the inherited viewClassification's IntValue on each assignment.
 */
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification
{
    public class IntegralPageModel : GenericClassificationControlPageModel
    {
        string newReadingBind;

        public IntegralPageModel(LocalRepository repo, ClassificationSetting mainField) : base(repo, mainField)
        {
        }

        public string NewReadingBind
        {
            get => newReadingBind;
            set
            {
                newReadingBind = value;
                // Runs after the field is stored, so NewReading parses the new text rather than
                // the old one.
                viewClassification.IntValue = NewReading;
                RaisePropertyChanged(nameof(NewReadingBind));
            }
        }

        public int NewReading
        {
            get
            {
                // Text that fails to parse, such as "12a" or empty, yields 0.
                int.TryParse(NewReadingBind, out int result);
                return result;
            }
        }
    }
}
