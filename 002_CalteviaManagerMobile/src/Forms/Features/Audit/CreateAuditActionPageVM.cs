/*
 * Holds the coded object chosen for the create-audit-action page.
 */
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public class CreateAuditActionPageVM
    {
        public CodedObjectVM CodedObject { get; set; }
    }
}
