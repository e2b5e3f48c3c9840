/*
 * Describes the cached contents of one audit: groups of audit points, each point holding its
 * answer options, chosen option, flags, note and picture metadata. FindPoint searches every group
 * for a point by id. Picture bytes are held apart in AuditPointPictureData, which carries its own
 * FileId.
 */
using System.Collections.Generic;
using System.Linq;

namespace Caltevia.Manager.Mobile.Model
{
	public class AuditData : Cacheable
	{
		public long AuditId { get; set; }

		public List<AuditGroup> Groups { get; set; }

		public string Note { get; set; }

		public TaskStatus Status { get; set; }

		public AuditPoint FindPoint( long auditPointId )
		{
			// Flattens the points of all groups. SingleOrDefault returns null when no point
			// matches but throws if two points share the id; a null Groups or Points list also
			// throws.
			return Groups.SelectMany( gr => gr.Points ).SingleOrDefault( p => p.Id == auditPointId );
		}
	}

	public class AuditGroup
	{
		public long Id { get; set; }

		public string Code { get; set; }

		public string Name { get; set; }

		public List<AuditPoint> Points { get; set; }
	}

	public class AuditPoint
	{
		public long Id { get; set; }

		public string Code { get; set; }

		public string Name { get; set; }

		public bool IsInUse { get; set; }

		public bool HasSeriousDeficiency { get; set; }

		public string Note { get; set; }

		public int PictureCount { get; set; }

		/// <summary>
		/// Id of the chosen AuditPointOption, or null when no answer is selected;
		/// SetAuditPointAnswer writes and clears it.
		/// </summary>
		public long? SelectedOptionId { get; set; }

		public System.DateTime UpdatedAt { get; set; }

		public List<AuditPointOption> Answers { get; set; }
		public List<AuditPointPicture> Pictures { get; set; }

		/// <summary>
		///     Nr of servicerequests that this point has been used to generate.
		/// </summary>
		public int ServiceRequestCount { get; set; }

		/// <summary>
		///     Nr of Action Procedures that this point has been used to generate.
		/// </summary>
		public int ProcedureCount { get; set; }

		public AuditPoint()
		{
			Answers = new List<AuditPointOption>();
			Pictures = new List<AuditPointPicture>();
		}
	}

	public class AuditPointOption
	{
		public long Id { get; set; }

		public string Name { get; set; }

		/// <summary>
		///     1-100
		/// </summary>
		public int Grade { get; set; }
	}

	public class AuditPointPicture
	{
		public long FileId { get; set; }

		public string Name { get; set; }

		public string MimeType { get; set; }

		public bool IsDeleted { get; set; }

		public byte[] ThumbnailImage { get; set; }
	}

	public class AuditPointPictureData : Cacheable
	{
		public long FileId { get; set; }

		public byte[] Data { get; set; }
	}
}
