/*
 * Page model holding a classification setting together with the display name and required flag
 * that a view binds to. Both setters ignore a value equal to the current one and otherwise store
 * it and raise a change notification under the property's name, so bound views refresh only on
 * real changes.
 */
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification
{
    public class GenericClassificationControlPageModel : ApplicationPageModel
    {
        /// <summary>
        /// Assigned once in the constructor; readonly fixes the reference, not the setting object's
        /// contents.
        /// </summary>
        public readonly ClassificationSetting viewClassification;

        public GenericClassificationControlPageModel(LocalRepository repo, ClassificationSetting genericClassificationVm) : base(repo)
        {
            viewClassification = genericClassificationVm;
        }

        private string displayName;
        public string DisplayName
        {
            get => displayName;
            set
            {
                // Setting the same name twice raises only one notification; string equality here
                // is by value.
                if (value == displayName)
                {
                    return;
                }

                displayName = value;
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        private bool classificationRequired;
        public bool ClassificationRequired
        {
            get => classificationRequired;
            set
            {
                // With a bool the notification fires only when the flag actually flips.
                if (value == classificationRequired)
                {
                    return;
                }

                classificationRequired = value;
                RaisePropertyChanged(nameof(ClassificationRequired));
            }
        }
    }
}
