/*
 * Describes one usage log entry, plus a Cacheable collection that groups entries in a list.
 */
namespace Caltevia.Manager.Mobile.Model
{
    using System;
    using System.Collections.Generic;

    public class UsageLogMessage
    {
        /// <summary>
        /// Nullable value, so an entry need not name a process.
        /// </summary>
        public Process? UsedProcess { get; set; }

        public long ContentId { get; set; }

        /// <summary>
        /// Data to be logged
        /// </summary>
        public object Data { get; set; }

        public DateTime Timestamp { get; set; }

        public Guid User { get; set; }

        public Guid Customer { get; set; }

        public UsageLogType LogType { get; set; }

        public bool RequestImmediateLogging { get; set; }

        public UsageLogMessage()
        {
        }
    }

    public class UsageLogMessagesCollection : Cacheable
    {
        /// <summary>
        /// Starts as an empty list, so messages can be added right after construction without a
        /// null check.
        /// </summary>
        public List<UsageLogMessage> Messages { get; set; } = new List<UsageLogMessage>();

        public UsageLogMessagesCollection()
        {
        }
    }
}
