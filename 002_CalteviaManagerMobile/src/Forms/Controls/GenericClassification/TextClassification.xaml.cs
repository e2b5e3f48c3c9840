/*
 * Wraps a text classification field in a view whose TextPageModel binding context holds the
 * display name and required flag. The view's properties read and write straight through to that
 * model.
 */
using System;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextClassification : ContentView
    {
        public TextClassification(LocalRepository repo, ClassificationSetting mainField)
        {
            InitializeComponent();
            // Must be assigned before the property setters below, which cast BindingContext.
            BindingContext = new TextPageModel(repo, mainField);
            ViewClassification = mainField;
            DisplayName = mainField.Name;
            ClassificationRequired = mainField.IsRequired;
        }
        public String DisplayName
        {
            // Throws if BindingContext is replaced by something other than a TextPageModel.
            get => ((TextPageModel)BindingContext).DisplayName;
            set => ((TextPageModel)BindingContext).DisplayName = value;
        }
        public bool ClassificationRequired
        {
            get => ((TextPageModel)BindingContext).ClassificationRequired;
            set => ((TextPageModel)BindingContext).ClassificationRequired = value;
        }
        public ClassificationSetting ViewClassification { get; }

        internal void SetParentName(string parentName)
        {
            // Prefixes the parent name: parent Site and field Zone give "Site, Zone".
            DisplayName = parentName + ", " + ViewClassification.Name ;
        }
    }
}
