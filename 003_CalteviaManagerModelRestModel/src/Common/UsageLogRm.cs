using System;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// One usage log entry. Process is nullable so entries outside any process are not logged as
    /// Settings. Data carries free text whose meaning depends on Type.
    /// </summary>
    public class UsageLogRm
    {
        /// <summary>
        /// UserGuid who did these changes
        /// </summary>
        public Guid UserGUID { get; set; }

        public Guid Customer { get; set; }

        public ProcessesRm? Process { get; set; }

        public LogTypeRm Type { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// Time when the operation happened
        /// </summary>
        public DateTime Timestamp { get; set; }
    }
}
