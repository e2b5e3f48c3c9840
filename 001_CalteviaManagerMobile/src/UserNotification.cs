/*
 * Plain data holder for a user-facing message with optional title, the customer, user and source
 * object it concerns, and an optional task type for its icon.
 */
using Caltevia.Manager.Mobile.Model;
using System;

namespace Caltevia.Manager.Mobile
{
    public class UserNotification
    {
        /// <summary>
        /// Sentinel for CodedObjectId; no constructor sets it, so a new instance holds 0 until
        /// assigned.
        /// </summary>
        public const long NoCodedObject = -1;
        public string Message { get; set; }
        public string Title { get; set; }

        public long CodedObjectId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid UserId { get; set; }
        public SourceObjectType SourceObjectType { get; set; }
        public long SourceObjectId { get; set; }
        public long? SourceObjectOwnerId { get; set; }

        public TaskType? IconType { get; set; }

        public UserNotification()
        {
        }

        public UserNotification(string message)
        {
            Message = message;
        }

        public UserNotification(string message, string title)
        {
            Message = message;
            Title = title;
        }
    }

}
