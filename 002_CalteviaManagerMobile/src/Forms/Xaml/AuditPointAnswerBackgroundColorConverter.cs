using System;
using System.Globalization;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// The badge colour of an audit point answer: filled while selected (true), light otherwise.
    /// </summary>
    public class AuditPointAnswerBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? CalteviaMobileTheme.PrimaryColor : CalteviaMobileTheme.ContentBackground;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
