/*
 * Carries the audit, group and point that NavigateToAuditPoint hands to the audit point page.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public class InitAuditPointPageModel : IAuditPointPageModel
    {
        public AuditIdentifier Audit { get; set; }


        public AuditGroupVM AuditGroup { get; set; }


        public AuditPointVM AuditPoint { get; set; }
    }
}
