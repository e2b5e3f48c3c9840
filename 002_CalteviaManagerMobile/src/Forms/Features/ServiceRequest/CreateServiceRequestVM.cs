/*
 * Carries the navigation data for the create page: the coded object the request is for and, when
 * the page is opened from an audit, the audit point.
 */
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    public class CreateServiceRequestVM {

        public CreateServiceRequestVM() { }

        public CreateServiceRequestVM(CodedObjectVM codedObject)
        {
            CodedObject = codedObject;
        }
        public CodedObjectVM CodedObject { get; set; }

        public AuditPointIdentifier AuditPoint { get; set; }
    }
}
