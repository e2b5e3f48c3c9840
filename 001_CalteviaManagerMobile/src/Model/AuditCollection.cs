/*
 * Keeps a list of audits that can be refreshed one status at a time. SetAudits with a status swaps
 * in that status's audits and marks the status as fetched, which IsFetched then reports. GetAudits
 * returns one status ordered by EndDate, with null dates first. The overload without a status
 * replaces the whole list and leaves FetchedStatuses as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Model
{

	public class AuditCollection : Cacheable
	{
		public List<Audit> Audits { get; }

		public ISet<TaskStatus> FetchedStatuses { get; } = new HashSet<TaskStatus>();

		public AuditCollection() : base()
		{
			Audits = new List<Audit>();
		}

		public Audit FindAudit( long id )
		{
			return Audits.FirstOrDefault( audit => audit.Id == id );
		}

		public void SetAudits( List<Audit> audits )
		{
			Audits.Clear();
			Audits.AddRange( audits );
		}

		public void SetAudits( TaskStatus status, List<Audit> audits )
		{
			// Throws if any incoming audit has another status, so a per-status load never adds
			// audits of a different status.
			if ( audits.Any( x => x.Status != status ) )
			{
				throw new ArgumentException( $"Audit list contains audits with unexpected status. Expected audits to have status {status}" );
			}

			Audits.RemoveAll( x => x.Status == status );

			var auditIds = audits.Select( x => x.Id );
			// Also drops audits with the incoming ids under any other status, so an audit whose
			// status changed is not listed twice.
			Audits.RemoveAll( x => auditIds.Contains( x.Id ) );

			Audits.AddRange( audits );

			FetchedStatuses.Add( status );
		}

		public List<Audit> GetAudits( TaskStatus status )
		{
			return Audits.Where( x => x.Status == status )
				.OrderBy( x => x.EndDate )
				.ToList();

		}

		public bool IsFetched( TaskStatus status )
		{
			return FetchedStatuses.Contains( status );
		}
	}

	public class Audit
	{

		public long Id { get; set; }

		public string Name { get; set; }

		public DateTime? StartDate { get; set; }

		public DateTime? EndDate { get; set; }

		public List<string> ServiceAreas { get; set; }

		public TaskStatus Status { get; set; }

		public string Auditor { get; set; }

		public string Note { get; set; }
	}
}
