/*
 * Defines audit point statuses and a page model contract that carries the audit, its group and the
 * point.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public enum AuditPointStatus
    {
        New,
        Finished,
        NotApplicable
    }

    public interface IAuditPointPageModel
    {
        AuditIdentifier Audit { get; set; }
        AuditGroupVM AuditGroup { get; set; }
        AuditPointVM AuditPoint { get; set; }
    }
}
