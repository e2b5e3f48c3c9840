/*
 * Colours a list row from a bound boolean flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// Highlights the default row of a selection list.
    /// </summary>
    public class SelectListColorConverter : IValueConverter
    {
        /// <summary>
        /// True gives the fixed hex colour; false, null or any non-bool leaves the row transparent.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? Color.FromHex("#DCE8F5") : Color.Transparent;

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
