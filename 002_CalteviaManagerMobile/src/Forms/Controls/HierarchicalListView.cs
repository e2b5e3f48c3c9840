/*
 * Turns a three-level tree of view models into a flat stack of row views inside a scroll view:
 * sections, the items of open sections and the sub-items of open items, each made from its own
 * template. Rebuild throws away every row and every subscription and builds both again from the
 * current tree. Watch hooks the root list, each section and item list, and each section's and
 * item's IsOpen back to Rebuild. Tapping a row either runs the node's Tapped or toggles IsOpen,
 * which in turn triggers a rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// Lists sections (HierarchicalSectionVM), the items of open sections and the sub-items of open
    /// items, one template each. All rows are rebuilt when a collection or an IsOpen changes.
    /// </summary>
    public class HierarchicalListView : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable),
            typeof(HierarchicalListView), propertyChanged: (b, o, n) => ((HierarchicalListView)b).Rebuild());

        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool),
            typeof(HierarchicalListView), false, propertyChanged: (b, o, n) => ((HierarchicalListView)b).Rebuild());

        readonly StackLayout rows = new StackLayout { Spacing = 0 };
        readonly List<Action> unsubscribe = new List<Action>();

        public HierarchicalListView()
        {
            Content = rows;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// Kept for the callers; every row is created, none is recycled.
        /// </summary>
        public bool IsVirtualScrollingEnabled { get; set; }

        /// <summary>
        /// A template left null, or one whose content is not a View, simply adds no row for that
        /// level.
        /// </summary>
        public DataTemplate SectionTemplate { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate SubItemTemplate { get; set; }
        public DataTemplate ItemLoadingTemplate { get; set; }
        public DataTemplate MissingItemsTemplate { get; set; }

        void Rebuild()
        {
            // Collection and property events may arrive off the main thread; the rebuild is posted
            // there because it touches views.
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(Rebuild);
                return;
            }

            // Old handlers are removed before new ones are added, so a rebuild never stacks
            // handlers on top of earlier ones.
            unsubscribe.ForEach(u => u());
            unsubscribe.Clear();
            rows.Children.Clear();

            Watch(ItemsSource, null);
            // Entries of the root list that are not sections are skipped.
            var sections = ItemsSource?.OfType<HierarchicalSectionVM>().ToList() ?? new List<HierarchicalSectionVM>();
            foreach (var section in sections)
            {
                AddRow(SectionTemplate, section);
                // Closed sections are watched too, so opening one triggers a rebuild that adds its
                // items.
                Watch(section.Items, section);
                if (!section.IsOpen)
                    continue;

                foreach (var item in section.Items)
                {
                    AddRow(ItemTemplate, item);
                    Watch(item.Items, item);
                    if (item.IsOpen)
                    {
                        // Sub-items are shown but never watched. For example, one open section
                        // with two items, the first of them open with three sub-items, gives six
                        // rows: section, item, three sub-items, item.
                        foreach (var subItem in item.Items)
                            AddRow(SubItemTemplate, subItem);
                    }
                }
            }

            // The loading row is added below any rows already built; the missing-items row appears
            // only when nothing is loading and there are no sections.
            if (IsLoading)
                AddRow(ItemLoadingTemplate, null);
            else if (sections.Count == 0)
                AddRow(MissingItemsTemplate, null);
        }

        void Watch(object collection, HierarchicalNodeVM owner)
        {
            NotifyCollectionChangedEventHandler collectionChanged = (s, e) => Rebuild();
            PropertyChangedEventHandler propertyChanged = (s, e) =>
            {
                if (e.PropertyName == nameof(HierarchicalNodeVM.IsOpen))
                    Rebuild();
            };

            if (collection is INotifyCollectionChanged observable)
            {
                observable.CollectionChanged += collectionChanged;
                unsubscribe.Add(() => observable.CollectionChanged -= collectionChanged);
            }
            if (owner != null)
            {
                owner.PropertyChanged += propertyChanged;
                unsubscribe.Add(() => owner.PropertyChanged -= propertyChanged);
            }
        }

        void AddRow(DataTemplate template, HierarchicalNodeVM node)
        {
            if (!(template?.CreateContent() is View row))
                return;

            // Loading and missing-items rows have no node, so they get no binding context and no
            // tap.
            if (node != null)
            {
                row.BindingContext = node;
                // A tap awaits Tapped when the node allows it; otherwise it flips IsOpen, which
                // the watchers turn into a rebuild for sections and items.
                row.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
                {
                    if (node.CanTap)
                        await node.Tapped();
                    else
                        node.IsOpen = !node.IsOpen;
                }) });

                // The open/close arrow of a row opens and closes it, whatever the row's tap does,
                // in place of its own toggle (a row's arrow may follow IsOpen one way only).
                foreach (var arrow in row.Descendants().OfType<OpenCloseButton>())
                {
                    arrow.GestureRecognizers.Clear();
                    arrow.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => node.IsOpen = !node.IsOpen) });
                }
            }

            rows.Children.Add(row);
        }
    }
}
