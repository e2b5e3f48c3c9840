/*
 * Backs the page that shows one audit group and its points. Init receives the AuditGroupIdentifier
 * pushed by AuditGroupVM. Each time the view appears, the page loads the whole audit through
 * IAuditRepository and picks out that group by Id. It then rebuilds Group, sorting the points by
 * code and then by Id, and logs the detail-page visit. The Group setter and the CodedObjectName
 * setter raise property changes for binding.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Repository;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public class AuditGroupPageModel : ApplicationPageModel
    {
        private readonly IAuditRepository auditRepository;
        private string codedObjectName;
        private AuditGroupIdentifier auditGroup;
        private AuditGroupVM group;

        public string CodedObjectName
        {
            get { return codedObjectName; }
            set { codedObjectName = value; RaisePropertyChanged(nameof(CodedObjectName)); }
        }

        public AuditGroupVM Group
        {
            get { return group; }
            set { group = value; RaisePropertyChanged(nameof(Group)); }
        }

        public AuditGroupPageModel(LocalRepository repo, IAuditRepository auditRepository) : base(repo)
        {
            this.auditRepository = auditRepository;
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // initData must be an AuditGroupIdentifier, such as the one
            // AuditGroupVM.NavigateToAuditGroup pushes, because its Audit is read on the next
            // line.
            auditGroup = initData as AuditGroupIdentifier;
            codedObjectName = auditGroup.Audit.CodedObjectName;
        }

        protected override async Task ViewIsAppearingAsync(object sender, EventArgs e)
        {
            await base.ViewIsAppearingAsync(sender, e);

            // The customer, coded object and audit ids all come from the identifier stored in
            // Init.
            var auditData = await auditRepository.LoadAudit(
                auditGroup.Audit.CustomerId, 
                auditGroup.Audit.CodedObjectId, 
                auditGroup.Audit.Id,
                RefreshBehaviorEnum.RefreshIfNecessary); 
            
            // This local group shadows the field of the same name and holds the repository's model
            // group, not the view-model.
            var group = auditData.Groups.FirstOrDefault(g => g.Id == auditGroup.Id);

            // Init set only the field, so this assignment through the property is the one that
            // raises a change notification.
            CodedObjectName = auditGroup.Audit.CodedObjectName;

            // Assigning Points also sets each point's ParentGroup to this new view-model. When two
            // points share a code, the lower Id comes first: ids 7 and 3 give 3, then 7.
            Group = new AuditGroupVM()
            {
                Id = group.Id,
                Name = group.Code + " " + group.Name,
                Audit = auditGroup.Audit,
                Points = group.Points
                    .OrderBy(point => point.Code)
                    .ThenBy(point => point.Id)
                    .Select(AuditPointVM.From)
                    .ToList()
            };

            UsageLogging.LogDetailPage(auditGroup.Audit, Process.Audits, CurrentPage);
        }
    }
}
