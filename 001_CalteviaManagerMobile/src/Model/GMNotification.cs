/*
 * Defines a cached notification and a cached list of notifications that starts empty. A
 * notification ties a user and customer to a coded object and to a source object, whose kind is a
 * plain string in SourceObjectType. ReadAt and SourceObjectOwnerId are optional, and IconType may
 * be absent.
 */
using System;
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Model
{
    public class NotificationList : Cacheable
    {
        public NotificationList() {
            this.Notifications = new List<GMNotification>();
        }

        public List<GMNotification> Notifications { get; set; }
    }

    public class GMNotification : Cacheable
    {
        /// <summary>
        /// Two SourceObjectType values given names, so callers can compare against them.
        /// </summary>
        public const string ObjectType_ServiceRequest = "PPPService";
        public const string ObjectType_LongTermPlanning = "KPPAction";

        public Guid Id { get; set; }

        public Guid ServerId { get; set; }

        public Guid UserId { get; set; }

        public DateTime ReceivedAt { get; set; }

        public DateTime? ReadAt { get; set; }

        public Guid CustomerId { get; set; }

        public long CodedObjectId { get; set; }

        public string CodedObjectName { get; set; }

        public long SourceObjectId { get; set; }

        public string SourceObjectType { get; set; }

        public long? SourceObjectOwnerId { get; set; }

        public string EventType { get; set; }

        public string Message { get; set; }

        public string EventDetails { get; set; }

        public TaskType? IconType { get; set; }
    }
}
