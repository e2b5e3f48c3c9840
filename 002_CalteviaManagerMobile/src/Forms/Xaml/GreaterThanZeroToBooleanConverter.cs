using System;
using System.Globalization;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// True when a count is above zero.
    /// </summary>
    public class GreaterThanZeroToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => System.Convert.ToInt64(value ?? 0) > 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
