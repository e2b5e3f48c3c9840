/*
 * A Xamarin.Forms view that exposes a reading and its date as bindable string properties, each
 * defaulting to an empty string, so a page can bind values into it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public partial class MeterReadingView : ContentView
    {
        /// <summary>
        /// The registered name must match the Reading property so that XAML bindings resolve it.
        /// </summary>
        public static readonly BindableProperty ReadingProperty =
            BindableProperty.Create("Reading", typeof(string), typeof(MeterReadingView), "");

        public string Reading
        {
            get { return (string)GetValue(ReadingProperty); }
            set { SetValue(ReadingProperty, value); }
        }

        public static readonly BindableProperty ReadingDateProperty =
            BindableProperty.Create("ReadingDate", typeof(string), typeof(MeterReadingView), "");

        public string ReadingDate
        {
            get { return (string)GetValue(ReadingDateProperty); }
            set { SetValue(ReadingDateProperty, value); }
        }

        public MeterReadingView()
        {
            // Loads the XAML layout before any child element is used.
            InitializeComponent();
        }
    }
}
