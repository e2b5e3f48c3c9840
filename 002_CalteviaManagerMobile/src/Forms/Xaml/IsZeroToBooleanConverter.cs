/*
 * Tests a bound number for zero after converting it to decimal.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// True for a number equal to zero (or null).
    /// </summary>
    public class IsZeroToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as zero. A string is parsed with the invariant culture, so "0.0" gives
            // true, and a non-numeric string throws.
            return System.Convert.ToDecimal(value ?? 0, CultureInfo.InvariantCulture) == 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
