/*
 * Picks one of two styles set on the converter from a bound boolean.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// TrueStyle for true, FalseStyle otherwise.
    /// </summary>
    public class BooleanToStyleConverter : IValueConverter
    {
        public Style TrueStyle { get; set; }

        public Style FalseStyle { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value takes FalseStyle; an unset style yields null.
            return value is bool b && b ? TrueStyle : FalseStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }
    }
}
