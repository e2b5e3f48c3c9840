/*
 * Tracks a multi-choice classification by moving items between two collections: a pick moves an
 * item from AvailableClassifications into SelectedClassifications as a clickable entry, and
 * clicking that entry moves it back. Each move also writes flags onto the classification setting.
 * A pick sets the parent and the matching child BooleanValue to true. A removal clears that child
 * to null and recomputes the parent from the remaining children. GetValue copies the current
 * selection out as plain name/guid objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Caltevia.Manager.Mobile.Forms.Controls.GenericClassification
{
    public class MultiSelectionPageModel : GenericClassificationControlPageModel
    {
        public ObservableCollection<ClickableNameGuidObject> SelectedClassifications { get; } = new ObservableCollection<ClickableNameGuidObject>();

        /// <summary>
        /// Backing field that AddAvailableClassification replaces with a whole new collection
        /// instead of editing it in place.
        /// </summary>
        private ObservableCollection<NameGuidObject> availableClassifications = new ObservableCollection<NameGuidObject>();

        public MultiSelectionPageModel(LocalRepository repo, ClassificationSetting viewClassification) : base(repo, viewClassification)
        {
            DisplayName = viewClassification.Name;
            ClassificationRequired = viewClassification.IsRequired;
        }

        public void OnClassificationSelected(object selectedItem)
        {
            var userSelectedClassification = selectedItem as NameGuidObject;
            // A guid that is already selected is ignored, so repeated picks never add duplicate
            // entries or touch the flags again.
            if (SelectedClassifications.Any(n => n.Guid == userSelectedClassification.Guid))
                return;

            viewClassification.BooleanValue = true;
            var dbClassification = viewClassification.Children.FirstOrDefault(c => c.Id == userSelectedClassification.Guid);
            if (dbClassification != null)
                dbClassification.BooleanValue = true;
            // The entry gets RemoveClassification as its callback, so activating it later undoes
            // exactly this pick.
            SelectedClassifications.Add(new ClickableNameGuidObject(userSelectedClassification, RemoveClassification));
            RemoveAvailableClassification(userSelectedClassification);
        }

        private void RemoveClassification(ClickableNameGuidObject objectToRemove)
        {
            if (SelectedClassifications.Any(n => n.Guid == objectToRemove.Guid))
            {
                // The child is reset to null rather than false, which marks it as not chosen.
                viewClassification.Children.Where(x => x.Id == objectToRemove.Guid).ForEach(x => x.BooleanValue = null);
                // The parent stays true only while another child is still true. For example, with
                // two children selected, removing one keeps it true, and removing the second sets
                // it false.
                viewClassification.BooleanValue = viewClassification.Children.Any(b => b.BooleanValue == true);

                SelectedClassifications.Remove(objectToRemove);
                AddAvailableClassification(objectToRemove);
                // Raised only after an actual removal, with the removed entry as sender.
                PickerSelectionChanged?.Invoke(objectToRemove, EventArgs.Empty);
            }
        }

        public event EventHandler PickerSelectionChanged;

        private void RemoveAvailableClassification(NameGuidObject itemToRemove)
        {
            var itemIndex = AvailableClassifications.IndexOf(x => x.Guid == itemToRemove.Guid);
            AvailableClassifications.RemoveAt(itemIndex);
        }

        private void AddAvailableClassification(ClickableNameGuidObject itemToAdd)
        {
            // Builds a new collection with the item appended and everything ordered by Name.
            // Because it is assigned through the property setter, bound views are notified of the
            // replacement.
            AvailableClassifications =
                new ObservableCollection<NameGuidObject>(AvailableClassifications.Union(
                    new[]
                    {
                        new NameGuidObject
                        {
                            Name = itemToAdd.Name,
                            Guid = itemToAdd.Guid
                        }
                    }).OrderBy(nio => nio.Name));
        }

        public ObservableCollection<NameGuidObject> AvailableClassifications
        {
            get => availableClassifications;
            set
            {
                availableClassifications = value;
                RaisePropertyChanged(nameof(AvailableClassifications));
            }
        }

        /// <summary>
        /// Returns new objects in selection order, so callers cannot change the selected entries
        /// through the result.
        /// </summary>
        public List<NameGuidObject> GetValue()
        {
            return SelectedClassifications.Select(s => new NameGuidObject
            {
                Name = s.Name,
                Guid = s.Guid
            }).ToList();
        }
    }
}
