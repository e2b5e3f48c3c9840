/*
 * Exposes a stored notification's fields for list binding, mapping empty or missing values to
 * defaults. It also tracks read and opening state with change notifications, so the row can
 * restyle.
 */
using System;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Notifications
{
    /// <summary>
    /// One row of the notification list, wrapping a stored notification.
    /// </summary>
    public class GMNotificationVM : NotifyPropertyChangedVM
    {
        /// <summary>
        /// MarkAsRead writes ReadAt into this wrapped notification itself.
        /// </summary>
        private readonly GMNotification notification;
        /// <summary>
        /// Backs IsOpening, which has no other source.
        /// </summary>
        private bool isOpening;

        public GMNotificationVM(GMNotification notification)
        {
            this.notification = notification;
        }

        public Guid Id => notification.Id;
        // An empty customer id means the notification names no customer.
        public Guid? CustomerId => notification.CustomerId == Guid.Empty ? (Guid?)null : notification.CustomerId;
        public long CodedObjectId => notification.CodedObjectId;
        public string CodedObjectName => notification.CodedObjectName;
        public long SourceObjectId => notification.SourceObjectId;
        public long? SourceObjectOwnerId => notification.SourceObjectOwnerId;
        public string SourceObjectType => notification.SourceObjectType;
        /// <summary>
        /// A missing icon type shows as Unknown.
        /// </summary>
        public TaskType ImageType => notification.IconType ?? TaskType.Unknown;
        public bool IsRead => notification.ReadAt != null;
        public int MaxLines => 3;
        public LineBreakMode LineBreakMode => LineBreakMode.TailTruncation;
        /// <summary>
        /// A new single-span string is built on every read.
        /// </summary>
        public FormattedString FormattedMessage => new FormattedString { Spans = { new Span { Text = notification.Message } } };
        /// <summary>
        /// Shown in local time with the current culture's short date and time pattern.
        /// </summary>
        public string FormattedReceivedAt => notification.ReceivedAt.ToLocalTime().ToString("g");

        public bool IsOpening
        {
            get => isOpening;
            set { isOpening = value; RaisePropertyChanged(nameof(IsOpening)); }
        }

        public void MarkAsRead()
        {
            notification.ReadAt = DateTime.UtcNow;
            // Only IsRead is raised; bindings to the other values are not refreshed.
            RaisePropertyChanged(nameof(IsRead));
        }
    }
}
