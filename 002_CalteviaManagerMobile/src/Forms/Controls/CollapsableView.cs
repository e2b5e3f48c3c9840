using System;
using System.Collections.Generic;
using Caltevia.Manager.Mobile.Forms;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// View with heading content and collapsable content
    /// </summary>
    public class CollapsableView : StackLayout
    {
        /// <summary>
        /// Event arguments for <see cref="IsOpenChanged"/> event
        /// </summary>
        public class IsOpenChangedEventArgs : EventArgs {
            /// <summary>
            /// New IsOpen state
            /// </summary>
            public Boolean IsOpen { get; set; }
        }

        /// <summary>
        /// Heading content view
        /// </summary>
        protected readonly StackLayout headingStack;

        /// <summary>
        /// Collapsable content view
        /// </summary>
        protected readonly StackLayout itemsStack;

        /// <summary>
        /// Heading content
        /// </summary>
        public IList<View> Header { get; set; }

        /// <summary>
        /// Collapsable content
        /// </summary>
        public BindableCollection<View> Contents { get; set; }

        /// <summary>
        /// The heading row above the items; the items' height collapses to 0 while closed.
        /// </summary>
        public CollapsableView()
        {
            headingStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            itemsStack = new StackLayout { Spacing = 0 };
            itemsStack.SetBinding(HeightRequestProperty, new Binding(nameof(IsOpen), source: this, converter: new BooleanToHeightRequestConverter()));
            Header = new List<View>();
            Contents = new BindableCollection<View>();
            Contents.CollectionChanged += Contents_CollectionChanged;
        }

        /// <summary>
        /// Only Add and Reset are mirrored into itemsStack; removals, replacements and moves leave
        /// the shown children unchanged.
        /// </summary>
        private void Contents_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (View view in e.NewItems)
                {
                    itemsStack.Children.Add(view);
                }
            } else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                itemsStack.Children.Clear();
            }
        }

        /// <summary>
        /// Header and Contents are copied into the stacks each time the parent is set, so both must
        /// be non-null by then. A second parent change adds the same views again.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            foreach (var view in Header)
            {
                headingStack.Children.Add(view);
            }

            foreach (var view in Contents)
            {
                itemsStack.Children.Add(view);
            }

            // Heading goes first so it sits above the collapsable content.
            Children.Add(headingStack);
            Children.Add(itemsStack);
        }

        private bool isOpen = false;

        /// <summary>
        /// Sets/gets is the view open
        /// </summary>
        public bool IsOpen
        {
            get => isOpen;
            set
            {
                if (isOpen != value)
                {
                    isOpen = value;

                    // Skipped before itemsStack exists or while it has no children.
                    if (itemsStack?.Children.Count > 0 )
                    {
                        // A hack to make internal view's 'isvisible' call measure.
                        // This is needed because at least in Android Charts with data would get stuck 
                        // in measuring size.
                        foreach (var child in itemsStack.Children)
                        {
                            // Toggling off and back on, rather than assigning true once, is what
                            // forces the measure pass.
                            child.IsVisible = false;
                            child.IsVisible = true;
                        }
                    }

                    // The property change and event are raised only on a real change, after the
                    // children have been toggled.
                    OnPropertyChanged();

                    IsOpenChanged?.Invoke(this,new IsOpenChangedEventArgs() { IsOpen = value });
                }
            }
        }

        /// <summary>
        /// Event for <see cref="IsOpen"/> state change
        /// </summary>
        public event EventHandler<IsOpenChangedEventArgs> IsOpenChanged;

        /// <summary>
        /// Helper value converter for converting view state to actual view heigth
        /// </summary>
        public class BooleanToHeightRequestConverter : IValueConverter
        {
            /// <summary>
            /// Open maps to -1, which leaves the height unset and free to size to content. Closed
            /// maps to 0, which collapses the content.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if ((bool)value)
                {
                    return -1d;
                }
                return 0;
            }

            /// <summary>
            /// One-way only: bindings using this converter must not write back.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
