/*
 * Handles a single-choice classification. The view fills the choices from the setting's children
 * in OrderNumber order and forwards its display properties to the page model held in
 * BindingContext. Choosing an item sets the parent flag true, resets every child to false and then
 * marks only the matching child true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification
{
    public class SingleSelectionPageModel : GenericClassificationControlPageModel
    {
        public BindableCollection<NameGuidObject> AvailableClassifications { get; set; } = new BindableCollection<NameGuidObject>();

        private NameGuidObject selectedClassification;
        
        public SingleSelectionPageModel(LocalRepository repo, ClassificationSetting viewClassification) : base(repo, viewClassification)
        {
        }

        public NameGuidObject SelectedClassification
        {
            get => selectedClassification;
            set
            {
                selectedClassification = value;
                viewClassification.BooleanValue = true;
                // Resetting every child first ensures that the previously chosen child does not
                // stay true next to the new one.
                viewClassification.Children.ForEach(c => c.BooleanValue = false);
                var dbClassification = viewClassification.Children.FirstOrDefault(c => c.Id == selectedClassification.Guid);
                if (dbClassification != null)
                    dbClassification.BooleanValue = true;
                RaisePropertyChanged(nameof(SelectedClassification));
                // ClassificationDisplayName is computed from SelectedClassification, so it needs
                // its own notification to refresh.
                RaisePropertyChanged(nameof(ClassificationDisplayName));
            }
        }

        public string ClassificationDisplayName => SelectedClassification?.Name;

    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleSelection
    {
        public string DisplayName
        {
            // The cast assumes BindingContext holds the page model that the constructor assigns.
            get => ((SingleSelectionPageModel)BindingContext).DisplayName;
            set => ((SingleSelectionPageModel)BindingContext).DisplayName = value;
        }

        public bool ClassificationRequired
        {
            get => ((SingleSelectionPageModel) BindingContext).ClassificationRequired;
            set => ((SingleSelectionPageModel) BindingContext).ClassificationRequired = value;
        }

        public ClassificationSetting ViewClassification { get; set; }

        public SingleSelection(LocalRepository repo, ClassificationSetting mainField)
        {
            InitializeComponent();
            // This must run before the DisplayName and ClassificationRequired setters below,
            // because they cast BindingContext.
            BindingContext = new SingleSelectionPageModel(repo, mainField);
            ViewClassification = mainField;
            DisplayName = mainField.Name;
            ClassificationRequired = mainField.IsRequired;
            // For example, children with OrderNumber 2 and 1 are listed with the OrderNumber 1
            // child first.
            SetAvailableClassifications(mainField.Children.OrderBy(f => f.OrderNumber).Select(f => new NameGuidObject { Guid = f.Id, Name = f.Name }).ToList());
            
        }

        public void SetAvailableClassifications(List<NameGuidObject> items)
        {
            // AddRange appends, so a second call adds to the existing choices rather than
            // replacing them.
            if (BindingContext != null)
                ((SingleSelectionPageModel)BindingContext).AvailableClassifications.AddRange(items);
        }
        
        private void BtnOpenClassificationPicker_OnClicked(object sender, EventArgs e)
        {
            // Focusing the picker is posted to the main thread so the picker opens from the button
            // click.
            Device.BeginInvokeOnMainThread(() => { classificationPicker.Focus(); });
        }

        internal void SetParentName(string parentName)
        {
            // For example, a parent "Region" and a classification "Area" display as "Region,
            // Area".
            DisplayName = $"{parentName}, {ViewClassification.Name}";
        }
    }
}
