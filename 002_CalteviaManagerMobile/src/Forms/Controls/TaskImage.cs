/*
 * Shows the icon of a task by loading an image file whose name is built from the task's type and
 * status. It loads again whenever either property changes.
 */
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// The icon of a task: one image per task type and status, e.g. task_servicerequest_new.png.
    /// </summary>
    public class TaskImage : Image
    {
        /// <summary>
        /// The default value Unknown gives the file name part "unknown" until a type is set.
        /// </summary>
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(TaskType), typeof(TaskImage),
            TaskType.Unknown, propertyChanged: (b, o, n) => ((TaskImage)b).Update());

        /// <summary>
        /// Status starts as Unknown as well, and any change to it reloads the image.
        /// </summary>
        public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(TaskStatus), typeof(TaskImage),
            TaskStatus.Unknown, propertyChanged: (b, o, n) => ((TaskImage)b).Update());

        public TaskImage()
        {
            // The change callbacks do not run for default values, so the constructor loads the
            // first image itself.
            Update();
        }

        public TaskType Type
        {
            get { return (TaskType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public TaskStatus Status
        {
            get { return (TaskStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        void Update()
        {
            // Both enum names go into the file name in lower case, so ServiceRequest and
            // InProgress give "task_servicerequest_inprogress.png".
            Source = ImageSource.FromFile($"task_{Type}_{Status}.png".ToLowerInvariant());
        }
    }
}
