/*
 * Holds display data for one service request task: descriptive fields, reporter, comments, images,
 * asset trail and flags saying which optional fields to show. Only LastComment is computed.
 */
using Caltevia.Manager.Mobile.Forms.Features.Audit;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    public class ServiceRequestTaskVM
    {
        public string ServiceArea { get; set; }

        /// <summary>
        /// Derived on each read from the final entry in Comments, giving null for an empty list;
        /// Comments must already be set, since LastOrDefault throws on a null source.
        /// </summary>
        public string LastComment { get => Comments.LastOrDefault()?.CommentText; }

        public string Subtype { get; set; }

        public string Urgency { get; set; }

        public TaskReporterDetailsVM ReportedBy { get; set; }

        public IList<TaskCommentVM> Comments { get; set; }

        public DocumentFileListViewVM Images { get; set; }

        public bool ServiceAreaVisible { get; set; }

        public bool AdviceTypeVisible { get; set; }

        public bool UrgencyVisible { get; set; }

        public bool CostCentersVisible { get; set; }

        public string AdviceTypeName { get; set; }
        public string CostCenterName { get; set; }
        /// <summary>
        /// Internal setters: only code in this assembly can assign these two.
        /// </summary>
        public string ServiceObject { get; internal set; }
        public AuditPointIdentifier AuditPoint { get; internal set; }

        public string[] AssetTrail { get; set; }

        public string SimpleTrail { get; set; }
    }
}
