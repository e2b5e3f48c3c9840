using System;
using System.Globalization;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// IsRead of a notification to its title colour: dark while unread, the normal text colour once read.
    /// </summary>
    public class NotificationTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b && b ? CalteviaMobileTheme.TextColor : CalteviaMobileTheme.TextColorDark;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
