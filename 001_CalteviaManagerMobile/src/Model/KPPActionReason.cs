/*
 * Reason entry with code, name, active flag and an optional ParentId.
 */
using System.Diagnostics;

namespace Caltevia.Manager.Mobile.Model
{
    [DebuggerDisplay("{Id}: {Code} - {Name} ({IsActive})")]
    public class KPPActionReason
    {
        public long Id { get; set; }
        public long? ParentId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
