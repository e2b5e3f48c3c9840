/*
 * Holds the text value of a classification field for binding.
 */
using System;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification
{
    public class TextPageModel : GenericClassificationControlPageModel
    {
        public string description;

        public TextPageModel(LocalRepository repo, ClassificationSetting mainField) : base(repo, mainField)
        {
        }
        public String Description
        {
            get => description;
            set
            {
                description = value;
                // Each set also copies the value into viewClassification.StringValue before
                // notifying bindings, keeping the two in step.
                viewClassification.StringValue = description;
                RaisePropertyChanged();
    }
}
}
}
