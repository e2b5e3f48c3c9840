/*
 * Picks one of two images set in XAML from a boolean binding value, and cannot convert back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// True gives the True image, anything else the False image.
    /// </summary>
    public class BooleanToImageSourceConverter : IValueConverter
    {
        public ImageSource True { get; set; }

        public ImageSource False { get; set; }

        /// <summary>
        /// Null, a non-boolean value and false all give the False image.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? True : False;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
