/*
 * Shows a title over one row per item of a bound sequence. Each row pairs a label text and a value
 * text read from the item, and a spinner or a translated no-data note can take the rows' place.
 * Any change to the members, the two data flags, the sequence or the contents of an observable
 * sequence runs Update. Update decides which of spinner, note and rows is visible and then
 * rebuilds all rows from scratch. The title alone is written directly to its label.
 */
using System.Collections;
using System.Collections.Specialized;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A chart of ItemsSource: a title and one row per item with its LabelMember and ValueMember
    /// values; a spinner while IsDataLoading, a note when no data is available.
    /// </summary>
    public class Chart : StackLayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Chart),
            propertyChanged: (b, o, n) => ((Chart)b).titleLabel.Text = (string)n);

        public static readonly BindableProperty ChartTypeProperty = BindableProperty.Create(nameof(ChartType), typeof(ChartType), typeof(Chart), ChartType.Default);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Chart),
            propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty LabelMemberProperty = BindableProperty.Create(nameof(LabelMember), typeof(string), typeof(Chart),
            propertyChanged: (b, o, n) => ((Chart)b).Update());

        public static readonly BindableProperty ValueMemberProperty = BindableProperty.Create(nameof(ValueMember), typeof(string), typeof(Chart),
            propertyChanged: (b, o, n) => ((Chart)b).Update());

        public static readonly BindableProperty IsDataAvailableProperty = BindableProperty.Create(nameof(IsDataAvailable), typeof(bool), typeof(Chart),
            true, propertyChanged: (b, o, n) => ((Chart)b).Update());

        public static readonly BindableProperty IsDataLoadingProperty = BindableProperty.Create(nameof(IsDataLoading), typeof(bool), typeof(Chart),
            false, propertyChanged: (b, o, n) => ((Chart)b).Update());

        readonly Label titleLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
        readonly ActivityIndicator loading = new ActivityIndicator { IsVisible = false };
        readonly Label noData = new Label { IsVisible = false, FontAttributes = FontAttributes.Italic };
        readonly StackLayout rows = new StackLayout { Spacing = 4 };

        public Chart()
        {
            Padding = new Thickness(16, 8);
            Children.Add(titleLabel);
            Children.Add(loading);
            Children.Add(noData);
            Children.Add(rows);
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ChartType ChartType
        {
            get { return (ChartType)GetValue(ChartTypeProperty); }
            set { SetValue(ChartTypeProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string LabelMember
        {
            get { return (string)GetValue(LabelMemberProperty); }
            set { SetValue(LabelMemberProperty, value); }
        }

        public string ValueMember
        {
            get { return (string)GetValue(ValueMemberProperty); }
            set { SetValue(ValueMemberProperty, value); }
        }

        public bool IsDataAvailable
        {
            get { return (bool)GetValue(IsDataAvailableProperty); }
            set { SetValue(IsDataAvailableProperty, value); }
        }

        public bool IsDataLoading
        {
            get { return (bool)GetValue(IsDataLoadingProperty); }
            set { SetValue(IsDataLoadingProperty, value); }
        }

        /// <summary>
        /// Moves the collection subscription from the old sequence to the new one, so a replaced
        /// list no longer rebuilds this chart, then rebuilds at once for the new contents.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var chart = (Chart)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= chart.OnItemsChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += chart.OnItemsChanged;
            chart.Update();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Loading wins over the other states: with IsDataLoading true only the spinner shows. When
        /// it is false, IsDataAvailable false shows the note and true shows the rows; for example,
        /// loading false and available false gives the note visible and the rows hidden.
        /// </summary>
        void Update()
        {
            loading.IsVisible = loading.IsRunning = IsDataLoading;
            noData.IsVisible = !IsDataLoading && !IsDataAvailable;
            // The note text is looked up once, the first time the note is shown, and kept
            // afterwards.
            if (noData.IsVisible && noData.Text == null)
                noData.Text = (string)new TranslateExtension { Text = "Chart_DataNotAvailable" }.ProvideValue(null);
            rows.IsVisible = !IsDataLoading && IsDataAvailable;

            // Rows are rebuilt even while hidden, so they are current the moment the chart
            // switches to them; a null ItemsSource leaves no rows.
            rows.Children.Clear();
            foreach (var item in ItemsSource ?? new object[0])
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                row.Children.Add(new Label { Text = Read(item, LabelMember), HorizontalOptions = LayoutOptions.StartAndExpand });
                row.Children.Add(new Label { Text = Read(item, ValueMember) });
                rows.Children.Add(row);
            }
        }

        /// <summary>
        /// An empty member name shows the item itself; otherwise the public property of that name
        /// is read by reflection. Say LabelMember is Name and an item's Name is A: the row's label
        /// reads A. A member the item lacks, or a null item, gives null text.
        /// </summary>
        static string Read(object item, string member)
        {
            var value = string.IsNullOrEmpty(member) ? item : item?.GetType().GetProperty(member)?.GetValue(item);
            return value?.ToString();
        }
    }
}
