/*
 * Builds a stack of classification input views inside GenericClassificationsLayout from the
 * ClassificationSetting items added to the view model's ClassificationFields. When the binding
 * context is instead a list of ClassificationValue, it shows those values through a repeater. New
 * settings are sorted by OrderNumber and turned into one view per supported field type. Choosing
 * an entry in a multi-selection view generates views for that entry's child settings. The
 * dictionary remembers which views belong to which entry, so removing the entry deletes exactly
 * those views.
 */
using FreshMvvm;
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Mobile.Forms.Controls.GenericClassification;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericClassifications : ContentView
    {
        /// <summary>
        /// Maps a parent entry's Guid to the Id of every view generated for its child settings.
        /// UpsertToHandle fills it and multipickerSelectionRemoved drains it. Top-level views have
        /// no parent and are not recorded.
        /// </summary>
        private readonly Dictionary<Guid, List<Guid>> genericViews = new Dictionary<Guid, List<Guid>>();
        public GenericClassifications()
        {
            InitializeComponent();
            BindingContextChanged += GenericClassifications_BindingContextChanged;
        }

        public bool IsEditMode { get; set; } = false;

        public bool IsViewMode => !IsEditMode;

        private void GenericClassifications_BindingContextChanged(object sender, EventArgs e)
        {
            if (BindingContext is GenericClassificationsVM bindingContext && bindingContext?.ClassificationFields != null)
            {
                // Detaching before attaching leaves one handler on this collection when the same
                // view model is bound again, so one addition never yields duplicate views.
                bindingContext.ClassificationFields.CollectionChanged -= ClassificationFields_CollectionChanged;
                bindingContext.ClassificationFields.CollectionChanged += ClassificationFields_CollectionChanged;
            }
            else
                AssignRepeaterData();
        }

        private void ClassificationFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions build views; removals, replacements and resets of the collection
            // leave existing views in the layout.
            if (e.NewItems?.Count > 0)
                GenerateEditFields(e.NewItems);
        }

        private void AssignRepeaterData()
        {
            // Anything other than a List<ClassificationValue> gives null here.
            viewRepeater.ItemsSource = BindingContext as List<ClassificationValue>;
        }

        private void GenerateEditFields(IEnumerable fields, Guid? parentClassificationViewId = null)
        {
            var localRepository = FreshIOC.Container.Resolve<LocalRepository>();
            // Every item must be a ClassificationSetting or the cast throws. Settings added with
            // OrderNumber 3, 1, 2 are appended as 1, 2, 3. A type outside the five handled below
            // produces no view.
            foreach (var mainField in fields.Cast<ClassificationSetting>().OrderBy(field => field.OrderNumber).ToList())
            {
                if (mainField.Type == ClassificationFieldTypeRm.SingleSelection)
                {
                    SingleSelection single = new SingleSelection(localRepository, mainField);
                    // Single selection gets a parent name only when built under a parent entry.
                    // The other field types look one up at top level too.
                    if (parentClassificationViewId.HasValue && BindingContext is GenericClassificationsVM bindingContext)
                    {
                        // Searches the first root setting's children for the entry whose own
                        // children contain this setting, and uses that entry's name. First()
                        // throws on an empty ClassificationFields.
                        var classification = bindingContext.ClassificationFields.First()?.Children?.FirstOrDefault(c => c.Children.Any(cc => cc.Id == mainField.Id));
                        if (classification != null)
                            single.SetParentName(classification.Name);
                    }
                    GenericClassificationsLayout.Children.Add(single);
                    UpsertToHandle(parentClassificationViewId, single.Id);

                }
                if (mainField.Type == ClassificationFieldTypeRm.MultiSelection)
                {
                    MultiSelection multiple = new MultiSelection(localRepository, mainField);
                    // Selection builds the chosen entry's child views; removal deletes them.
                    multiple.OnSelectedIndexChanged += multipickerSelectedIndexChanged;
                    multiple.SetEventHandlerToRemove(multipickerSelectionRemoved);
                    GenericClassificationsLayout.Children.Add(multiple);
                    UpsertToHandle(parentClassificationViewId, multiple.Id);
                }
                if (mainField.Type == ClassificationFieldTypeRm.Decimal)
                {
                    DecimalClassification decimalField = new DecimalClassification(localRepository, mainField);
                    if (BindingContext is GenericClassificationsVM bindingContext)
                    {
                        var classification = bindingContext.ClassificationFields.First()?.Children?.FirstOrDefault(c => c.Children.Any(cc => cc.Id == mainField.Id));
                        if (classification != null)
                            decimalField.SetParentName(classification.Name);
                    }
                    GenericClassificationsLayout.Children.Add(decimalField);
                    UpsertToHandle(parentClassificationViewId, decimalField.Id);
                }
                if (mainField.Type == ClassificationFieldTypeRm.Integral)
                {
                    IntegralClassification integerField = new IntegralClassification(localRepository, mainField);
                    if (BindingContext is GenericClassificationsVM bindingContext)
                    {
                        var classification = bindingContext.ClassificationFields.First()?.Children?.FirstOrDefault(c => c.Children.Any(cc => cc.Id == mainField.Id));
                        if (classification != null)
                            integerField.SetParentName(classification.Name);
                    }
                    GenericClassificationsLayout.Children.Add(integerField);
                    UpsertToHandle(parentClassificationViewId, integerField.Id);
                }
                if (mainField.Type == ClassificationFieldTypeRm.Text)
                {
                    TextClassification textField = new TextClassification(localRepository, mainField);
                    if (BindingContext is GenericClassificationsVM bindingContext)
                    {
                        var classification = bindingContext.ClassificationFields.First()?.Children?.FirstOrDefault(c => c.Children.Any(cc => cc.Id == mainField.Id));
                        if (classification != null)
                            textField.SetParentName(classification.Name);
                    }
                    GenericClassificationsLayout.Children.Add(textField);
                    UpsertToHandle(parentClassificationViewId, textField.Id);
                }
            }
        }

        /// <summary>
        /// Without a parent id nothing is recorded. Two calls for entry A with views v1 and v2
        /// leave A mapped to [v1, v2].
        /// </summary>
        private void UpsertToHandle(Guid? parentClassificationViewId, Guid viewId)
        {
            if (parentClassificationViewId.HasValue)
            {
                if (genericViews.ContainsKey(parentClassificationViewId.Value))
                    genericViews[parentClassificationViewId.Value].Add(viewId);
                else
                    genericViews.Add(parentClassificationViewId.Value, new List<Guid> { viewId });
            }
        }

        /// <summary>
        /// The sender is the chosen entry, not the view. Only children of the first root setting
        /// are searched. Generated views are appended after all existing views.
        /// </summary>
        private void multipickerSelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is NameGuidObject selectedClassification)
            {
                var children = (BindingContext as GenericClassificationsVM).ClassificationFields.First().Children
                    .FirstOrDefault(n => n.Id == selectedClassification.Guid);
                if (children != null && children.Children.Any())
                {
                    GenerateEditFields(children.Children, children.Id);
                }
            }
        }
        private void multipickerSelectionRemoved(object sender, EventArgs e)
        {
            if (sender is ClickableNameGuidObject multiSelection)
            {
                // FirstOrDefault on a dictionary returns a default pair with a null Value when no
                // key matches, which the next check relies on.
                var childrn = genericViews.FirstOrDefault(t => t.Key == multiSelection.Guid);
                if (childrn.Value != null)
                {
                    foreach (var viewId in childrn.Value)
                    {
                        // Only views recorded directly under this entry are removed. Views built
                        // for a nested entry are keyed by that entry's Guid and remain in place.
                        var views = GenericClassificationsLayout.Children.FirstOrDefault(views => views.Id == viewId);
                        GenericClassificationsLayout.Children.Remove(views);
                    }
                    // Dropping the key means a later reselection starts a fresh list instead of
                    // appending to stale ids.
                    genericViews.Remove(childrn.Key);
                }
            }
        }
    }
}
