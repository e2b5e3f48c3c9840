/*
 * One audit row in an object's audit list. It is built from a model audit, and its open command
 * pushes the audit page with this row as the audit's identifier.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
    /// <summary>
    /// One audit in an object's audit list; it is also the identifier the audit page opens with.
    /// </summary>
    public class AuditListItemVM : AuditIdentifier
    {
        /// <summary>
        /// Shows the name kept in the inherited AuditName.
        /// </summary>
        public string Name => AuditName;
        public string Note { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string ServiceAreas { get; set; }
        public string Auditor { get; set; }

        /// <summary>
        /// The row itself is the init data of the audit page.
        /// </summary>
        public ICommand OpenAudit => new Command(async () => await App.CurrentApp.CoreMethods.PushPageModel<AuditPageModel>(this));

        public static AuditListItemVM CreateFromAudit(Model.Audit audit)
        {
            // Copies the model's fields; the service areas become one text.
            return new AuditListItemVM
            {
                Id = audit.Id,
                AuditName = audit.Name,
                Status = audit.Status,
                StartDate = audit.StartDate,
                EndDate = audit.EndDate,
                ServiceAreas = string.Join(", ", audit.ServiceAreas ?? Enumerable.Empty<string>()),
                Auditor = audit.Auditor,
                Note = audit.Note
            };
        }
    }
}
