using System;
using System.Globalization;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Xaml
{
    /// <summary>
    /// A task status to its translated text (MaintenanceTaskView_TaskStatus_New, ..._InProgress, ..._Finished); other statuses give their name.
    /// </summary>
    public class TaskStatusTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is TaskStatus status && (status == TaskStatus.New || status == TaskStatus.InProgress || status == TaskStatus.Finished)
                ? new TranslateExtension { Text = "MaintenanceTaskView_TaskStatus_" + status }.ProvideValue(null)
                : value?.ToString();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
