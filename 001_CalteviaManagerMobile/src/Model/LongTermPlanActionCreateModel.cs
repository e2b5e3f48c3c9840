/*
 * Input for creating a planned action: class, cost estimate, name, reason ids, scheduled year, and
 * optional account, audit point and audit ids; it leaves the inherited StatusForNewTask at its
 * default.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class LongTermPlanActionCreateModel : CodedObjectTaskCreateModel
    {
        public long ClassId { get; set; }
        public decimal CostEstimate { get; set; }
        public string Name { get; set; }
        public long[] ReasonIds { get; set; }
        public int ScheduledYear { get; set; }
        public long? AccountId { get; set; }
        public long? AuditPointId { get; set; }
        public long? AuditId { get; set; }
    }
}
