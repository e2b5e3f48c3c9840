/*
 * Lets a picker work on arbitrary objects. Fill copies the bound sequence into a private list kept
 * index for index with the picker's own display strings, and ShowSelected maps the selected object
 * onto an index. A user's pick goes the other way, from index back to object, then to the command
 * and the Completed event. The updating flag marks index changes this class makes itself, so they
 * are not taken for picks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A picker over any objects: it shows each item's DisplayProperty, finds the selected item
    /// among the items by its KeyMemberPath value (so a copy of an item selects it too), and on a
    /// pick sets SelectedItem, runs SelectionCompleteCommand with it and raises Completed.
    /// </summary>
    public class ExtendedPicker : Picker
    {
        /// <summary>
        /// Hides the base picker's items source and selected item, so the base only ever sees
        /// display strings.
        /// </summary>
        public static new readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ExtendedPicker),
            propertyChanged: OnItemsSourceChanged);

        public static new readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ExtendedPicker),
            null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((ExtendedPicker)b).ShowSelected());

        public static readonly BindableProperty DisplayPropertyProperty = BindableProperty.Create(nameof(DisplayProperty), typeof(string), typeof(ExtendedPicker),
            propertyChanged: (b, o, n) => ((ExtendedPicker)b).Fill());

        public static readonly BindableProperty KeyMemberPathProperty = BindableProperty.Create(nameof(KeyMemberPath), typeof(string), typeof(ExtendedPicker),
            propertyChanged: (b, o, n) => ((ExtendedPicker)b).ShowSelected());

        public static readonly BindableProperty SelectionCompleteCommandProperty = BindableProperty.Create(nameof(SelectionCompleteCommand), typeof(ICommand), typeof(ExtendedPicker));

        readonly List<object> items = new List<object>();
        bool updating;

        public event EventHandler Completed;

        public ExtendedPicker()
        {
            SelectedIndexChanged += OnPicked;
        }

        public new IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public new object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public string DisplayProperty
        {
            get { return (string)GetValue(DisplayPropertyProperty); }
            set { SetValue(DisplayPropertyProperty, value); }
        }

        public string KeyMemberPath
        {
            get { return (string)GetValue(KeyMemberPathProperty); }
            set { SetValue(KeyMemberPathProperty, value); }
        }

        public ICommand SelectionCompleteCommand
        {
            get { return (ICommand)GetValue(SelectionCompleteCommandProperty); }
            set { SetValue(SelectionCompleteCommandProperty, value); }
        }

        public ReturnType ReturnType { get; set; }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (ExtendedPicker)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= picker.OnItemsChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += picker.OnItemsChanged;
            picker.Fill();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Fill();
        }

        void Fill()
        {
            updating = true;
            items.Clear();
            Items.Clear();
            // DisplayProperty wins; otherwise the path of a plain Binding set as
            // ItemDisplayBinding is used. With neither, each item shows its own ToString text.
            string displayPath = DisplayProperty ?? (ItemDisplayBinding as Binding)?.Path;
            foreach (var item in ItemsSource ?? new object[0])
            {
                items.Add(item);
                // A null display text becomes an empty string, so Items keeps one entry per item
                // and the indices stay aligned.
                Items.Add(Read(item, displayPath)?.ToString() ?? string.Empty);
            }
            updating = false;
            // Refilling the strings loses the picker's selection, so it is set again from
            // SelectedItem.
            ShowSelected();
        }

        void ShowSelected()
        {
            object key = Read(SelectedItem, KeyMemberPath);
            updating = true;
            // Items match by key rather than by reference: with KeyMemberPath Id, a SelectedItem
            // with Id 7 selects the first item whose Id is also 7, even if it is a different
            // instance. No match, or a null SelectedItem, gives index -1 and nothing is shown.
            SelectedIndex = SelectedItem == null ? -1 : items.FindIndex(item => Equals(Read(item, KeyMemberPath), key));
            updating = false;
        }

        void OnPicked(object sender, EventArgs e)
        {
            if (updating || SelectedIndex < 0 || SelectedIndex >= items.Count)
                return;

            // Setting SelectedItem runs ShowSelected, which sets the same index again under the
            // updating flag. The new value reaches a two-way binding before the command runs.
            SelectedItem = items[SelectedIndex];
            if (SelectionCompleteCommand?.CanExecute(SelectedItem) == true)
                SelectionCompleteCommand.Execute(SelectedItem);
            Completed?.Invoke(this, EventArgs.Empty);
        }

        static object Read(object item, string path)
        {
            // An empty path or a dot means the item itself; a name for which the type has no
            // public property gives null.
            if (item == null || string.IsNullOrEmpty(path) || path == ".")
                return item;
            return item.GetType().GetProperty(path)?.GetValue(item);
        }
    }
}
