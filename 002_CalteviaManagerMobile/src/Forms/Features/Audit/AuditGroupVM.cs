/*
 * Defines the view-model for one audit group and the small identifier types that carry ids between
 * audit pages. AuditGroupVM turns a model group into a display name and a sorted list of point
 * view-models. It works out the status to show from both the audit's status and the group's own
 * status. Its OpenGroup command pushes AuditGroupPageModel with a fresh AuditGroupIdentifier, but
 * only while IsEnabled is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Services;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Audit
{
    public class AuditGroupVM : AuditGroupIdentifier
    {
        private List<AuditPointVM> points;

        public string Name { get; set; }
        public Model.TaskStatus AuditStatus { get; set; }
        public Model.TaskStatus Status { get; set; }
        public Model.TaskStatus EffectiveStatus
        {
            get
            {
                // A finished audit overrides the group's own status, so every group of it shows as
                // finished.
                return AuditStatus == Model.TaskStatus.Finished ? AuditStatus : Status;
            }
        }

        public bool IsEnabled { get; set; }
        /// <summary>
        /// This is the negation of IsEnabled, provided so bindings don't need a converter.
        /// </summary>
        public bool IsDisabled => !IsEnabled;

        public List<AuditPointVM> Points
        {
            get { return points; }
            set
            {
                // Each point in the list is changed to refer back to this group. Points from a
                // list that is later replaced keep their old ParentGroup.
                points = value;
                foreach (var point in points)
                {
                    point.ParentGroup = this;
                }
            }
        }

        public ICommand OpenGroup
        {
            get
            {
                // Each read of the property builds a new Command. The check uses this instance's
                // IsEnabled, not the IsEnabled of the grp parameter.
                return new Command<AuditGroupVM>(async (AuditGroupVM grp) =>
                {
                    if (IsEnabled)
                        await NavigateToAuditGroup(grp);
                });
            }
        }

        private async Task NavigateToAuditGroup(AuditGroupVM grp)
        {
            // The Audit comes from this instance and the Id from the parameter.
            // AuditGroupPageModel.Init and ViewIsAppearingAsync read exactly these two values.
            var grpVM = new AuditGroupIdentifier()
            {
                Audit = this.Audit,
                Id = grp.Id
            };
            await App.CurrentApp.CoreMethods.PushPageModel<AuditGroupPageModel>(grpVM);
        }

        /// <summary>
        /// The display name joins code and name with a space, so code "A" and name "Lights" become
        /// "A Lights". Points are ordered by code, then Id.
        /// </summary>
        public static AuditGroupVM From(AuditIdentifier audit, Model.AuditGroup group)
        {
            return new AuditGroupVM
            {
                Id = group.Id,
                Name = group.Code + " " + group.Name,
                Audit = audit,
                Points = group.Points
                    .OrderBy(point => point.Code)
                    .ThenBy(point => point.Id)
                    .Select(AuditPointVM.From)
                    .ToList()
            };
        }
    }

    /// <summary>
    /// Its CustomerId, CodedObjectId and Id are the keys that AuditGroupPageModel passes to
    /// LoadAudit.
    /// </summary>
    public class AuditIdentifier
    {
        public long Id { get; set; }
        public Guid CustomerId { get; set; }
        public string AuditName { get; set; }
        public string CodedObjectName { get; set; }
        public long CodedObjectId { get; set; }
        public Model.TaskStatus Status { get; set; }
    }

    public class AuditGroupIdentifier
    {
        public AuditIdentifier Audit { get; set; }
        public long Id { get; set; }
        public string Code { get; set; }
    }

    public class AuditPointIdentifier
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string NameWithCode { get; set; }
        public long GroupId { get; set; }
        public long AuditId { get; set; }
        public string AuditName { get; set; }
    }
}
