using System;
using System.Globalization;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// The badge text colour of an audit point answer: white on the filled selected badge (true), dark otherwise.
    /// </summary>
    public class AuditPointAnswerTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? Color.White : CalteviaMobileTheme.TextColorDark;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
