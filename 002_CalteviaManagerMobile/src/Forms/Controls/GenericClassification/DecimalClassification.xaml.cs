/*
 * Builds a view for one classification setting, backed by a DecimalPageModel made from the
 * repository and that setting. DisplayName and ClassificationRequired read and write through the
 * model, so they work only while BindingContext still holds a DecimalPageModel.
 */
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DecimalClassification : ContentView
    {
        public DecimalClassification(LocalRepository repo, ClassificationSetting mainField)
        {
            InitializeComponent();

            // This must come before the property assignments below, because those setters cast
            // BindingContext and would fail on a null or different context.
            BindingContext = new DecimalPageModel(repo, mainField);

            ViewClassification = mainField;
            DisplayName = mainField.Name;
            ClassificationRequired = mainField.IsRequired;
        }

        public string DisplayName
        {
            get => ((DecimalPageModel)BindingContext).DisplayName;
            set => ((DecimalPageModel)BindingContext).DisplayName = value;
        }
        public bool ClassificationRequired
        {
            get => ((DecimalPageModel)BindingContext).ClassificationRequired;
            set => ((DecimalPageModel)BindingContext).ClassificationRequired = value;
        }

        public ClassificationSetting ViewClassification { get; }

        internal void SetParentName(string parentName)
        {
            // For example, parent "Area" and setting "Width" give "Area, Width"; the setting's own
            // name is used rather than the current DisplayName, so repeated calls don't stack
            // prefixes.
            DisplayName = parentName + ", " + ViewClassification.Name;
        }
    }
}
