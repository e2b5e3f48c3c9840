/*
 * Holds the input for creating an audit and the cached choices it is built from: templates with
 * their allowed periods, the auditor and the service areas. AuditCreateModel picks a template,
 * auditor, customer, period and service area ids.
 */
using System;
using System.Collections.Generic;
using Caltevia.Manager.Model.RestModel;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Model
{
	public class AuditCreateModel : CodedObjectTaskCreateModel
	{
		public AuditCreateModel() : base()
		{
			// Sets StatusForNewTask to InProgress for every audit created through this model.
			StatusForNewTask = TaskStatus.InProgress;
		}

		public long AuditTemplateId { get; set; }
		public Guid AuditorGuid { get; set; }
		public Guid CustomerGuid { get; set; }

		public AuditPeriod AuditPeriod { get; set; }

		public List<long> SelectedServiceAreaIds { get; set; }
	}


	public class AuditSettings : Cacheable
	{
		public List<AuditTemplateSimple> AuditTemplates { get; set; }

		public Auditor Auditor { get; set; }

		public List<ServiceAreaSimple> ServiceAreas { get; set; }
	}

	public class AuditTemplateSimple
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public AuditPeriodType AuditPeriodType { get; set; }
		public List<AuditPeriod> AuditPeriods { get; set; }
	}

	public class AuditPeriod
	{
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
	}
}
