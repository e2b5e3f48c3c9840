/*
 * A view that lets the user pick child classifications of one ClassificationSetting. The
 * constructor sets a MultiSelectionPageModel as the BindingContext and loads it with the setting's
 * children, sorted by name. A button opens the picker. When the picker loses focus, the chosen
 * item goes to the model and is raised through OnSelectedIndexChanged, then the picker is cleared.
 * GetValue returns what the model reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caltevia.Manager.Mobile.Core;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelection : ContentView
    {
        public ClassificationSetting ViewClassification;

        public MultiSelection(LocalRepository repo, ClassificationSetting mainField)
        {
            InitializeComponent ();
            // The model must be set first, because SetAvailableClassifications does nothing while
            // BindingContext is null.
            BindingContext = new MultiSelectionPageModel(repo, mainField);
            ViewClassification = mainField;
            // Children are ordered by Name (children "B" and "A" are listed as A, B), and each
            // child's Id becomes the Guid of its NameGuidObject.
            SetAvailableClassifications(mainField.Children.OrderBy(f => f.Name).Select(f => new NameGuidObject
            {
                Guid = f.Id, Name = f.Name
            }).ToList());
        }

        public void SetAvailableClassifications(List<NameGuidObject> items)
        {
            if (BindingContext != null)
            {
                ((MultiSelectionPageModel) BindingContext).AvailableClassifications = new System.Collections.ObjectModel.ObservableCollection<NameGuidObject>(items);
            }
        }

        public void multiSelectPicker_Unfocused(object sender, EventArgs e)
        {
            // The selection is handled on unfocus, which matches the iOS WhenFinished update mode
            // set when the picker is opened.
            var selectedItem = multiSelectPicker.SelectedItem;
            if (selectedItem != null)
            {
                ((MultiSelectionPageModel)BindingContext).OnClassificationSelected(selectedItem);
                // The sender passed to subscribers is the selected item, not this view.
                OnSelectedIndexChanged?.Invoke(selectedItem, EventArgs.Empty);
            }

            // Clearing the selection means a later unfocus with no new choice finds SelectedItem
            // null and raises nothing.
            multiSelectPicker.SelectedIndex = -1;
        }

        public event EventHandler OnSelectedIndexChanged;

        /// <summary>
        /// This subscribes the handler to the model's PickerSelectionChanged event.
        /// </summary>
        public void SetEventHandlerToRemove(EventHandler handler)
        {
            ((MultiSelectionPageModel)BindingContext).PickerSelectionChanged += handler;
        }
        private void BtnOpenClassificationPicker_OnClicked(object sender, EventArgs e)
        {
            // On iOS, WhenFinished commits the selection only when the user finishes picking, not
            // while scrolling through the wheel.
            this.multiSelectPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            Device.BeginInvokeOnMainThread(() =>
            {
                multiSelectPicker.Focus();
            });
        }

        public List<NameGuidObject> GetValue()
        {
            if (BindingContext != null)
            {
                return ((MultiSelectionPageModel) BindingContext).GetValue();
            }

            // This empty list is returned when there is no model.
            return new List<NameGuidObject>();
        }

    }
}
