/*
 * Models long-term planning actions and related documents. Each KPPAction carries dates, cost,
 * status, type and approval state. ActionDocumentCollection lists documents, each KPPDocument
 * lists file ids and names, and KPPDocumentFileContents holds one file's bytes with its content
 * type. The DebuggerDisplay attributes only shape how instances appear in a debugger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Caltevia.Manager.Mobile.Model
{
	[DebuggerDisplay( "{Type} #{Id}: {Name} {Status}" )]
	public class KPPAction : Cacheable
	{
		public long Id { get; set; }

		public string Code { get; set; }

		public string Name { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime EndDate { get; set; }

		public decimal CostEstimate { get; set; }

		public KPPMoney CostEstimateAmount { get; set; }

		public LongTermPlanningStatus Status { get; set; }

		public KPPActionType Type { get; set; }

		/// <summary>
		/// Value is null when this Action is not created from audit point.
		/// </summary>
		public long? AuditPointId { get; set; }

		public bool WaitingForResponse { get; set; }

		public KPPActionApprovalState ApprovalState { get; set; }

		public KPPProcedureType ProcedureType { get; set; }
	}

	[DebuggerDisplay( "DocumentCollection with {Documents.Count} documents" )]
	public class ActionDocumentCollection : Cacheable
	{
		public List<KPPDocument> Documents { get; set; }

		/// <summary>
		/// Starts empty so a new collection reports zero documents instead of failing in its
		/// debugger display.
		/// </summary>
		public ActionDocumentCollection() : base()
		{
			Documents = new List<KPPDocument>();
		}
	}

	[DebuggerDisplay( "{DocumentId}: {DocumentName}" )]
	public class KPPDocument
	{
		public long DocumentId { get; set; }

		public string DocumentName { get; set; }

		public List<KPPDocumentFile> Files { get; set; }

		public KPPDocument() : base()
		{
			Files = new List<KPPDocumentFile>();
		}
	}

	[DebuggerDisplay( "{FileId}: {Name}" )]
	public class KPPDocumentFile
	{
		public long FileId { get; set; }

		public string Name { get; set; }
	}

	[DebuggerDisplay( "{ContentType}, {Content.Length} bytes" )]
	public class KPPDocumentFileContents
	{
		public byte[] Content { get; set; }

		public string ContentType { get; set; }
	}

}
