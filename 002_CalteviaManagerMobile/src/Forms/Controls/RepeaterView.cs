/*
 * Fills a stack layout with one view per item of ItemsSource. Each view is built from
 * ItemTemplate, or from the template a selector picks for that item. Whenever the source, its
 * contents or the template change, the whole stack is cleared and built again. The layout listens
 * to the source's collection-changed event and moves that subscription along when the source is
 * replaced.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A stack with one view per item of ItemsSource, made from ItemTemplate (or the template a
    /// selector picks); rebuilt whenever the source, its contents or the template change.
    /// </summary>
    public class RepeaterView : StackLayout
    {
        /// <summary>
        /// Replacing the source moves the collection subscription and rebuilds the views.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RepeaterView),
            propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RepeaterView),
            propertyChanged: (b, o, n) => ((RepeaterView)b).Rebuild());

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var repeater = (RepeaterView)bindable;
            // Unsubscribing from the old collection stops its later changes from rebuilding this
            // view.
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= repeater.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += repeater.OnCollectionChanged;
            // The view is rebuilt even when the new source does not report its changes.
            repeater.Rebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, even adding a single item, rebuilds the whole stack.
            Rebuild();
        }

        void Rebuild()
        {
            // Clearing first means a null source or a null template leaves the stack empty.
            Children.Clear();
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var item in ItemsSource)
            {
                // A selector picks a template per item, so rows of one source can look different.
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var content = template.CreateContent();
                // The template's content can be a View or a ViewCell; for a cell, its View is
                // used.
                var view = content as View ?? ((ViewCell)content).View;
                // Each row binds to its own item.
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
