/*
 * A Xamarin.Forms view for one classification setting that builds its own IntegralPageModel as
 * binding context and passes its name and required flag through to that model.
 */
using System.ComponentModel;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IntegralClassification : ContentView {
        public IntegralClassification(LocalRepository repo, Caltevia.Manager.Mobile.Model.ClassificationSetting mainField) {
            InitializeComponent();
            // The binding context must be set first, because DisplayName and
            // ClassificationRequired cast it to IntegralPageModel; a binding context of another
            // type would make them throw InvalidCastException.
            BindingContext = new IntegralPageModel(repo, mainField);
            ViewClassification = mainField;
            DisplayName = mainField.Name;
            ClassificationRequired = mainField.IsRequired;
        }

        public string DisplayName {
            get => ((IntegralPageModel) BindingContext).DisplayName;
            set => ((IntegralPageModel) BindingContext).DisplayName = value;
        }
        
        public bool ClassificationRequired {
            get => ((IntegralPageModel) BindingContext).ClassificationRequired;
            set => ((IntegralPageModel) BindingContext).ClassificationRequired = value;
        }


        public ClassificationSetting ViewClassification { get; }

        internal void SetParentName(string parentName) {
            // For example, parent "Region" and setting "North" give "Region, North", while
            // ViewClassification.Name itself stays "North".
            DisplayName = $"{parentName}, {ViewClassification.Name}";
        }
    }
}
