/*
 * Changes an audit's note in the local cache and on the server. ExecuteLocalChanges writes the
 * note into the cached audit list entry, if present, and then into the single cached audit,
 * recording PreviousNote from the latter. RollbackLocalChanges puts PreviousNote back into both
 * copies, so it restores the right value only after ExecuteLocalChanges has run.
 */
using System.Reactive;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.OperationsNew.LAP
{
	public class SetAuditNote : IOperation
	{
		public long AuditId { get; }
		public System.Guid CustomerId { get; }
		public string Note { get; }
		public long CodedObjectId { get; }
		public string PreviousNote { get; private set; }

		public SetAuditNote( long auditId, System.Guid customerId, string note, long codedObjectId )
		{
			AuditId = auditId;
			CustomerId = customerId;
			Note = note;
			CodedObjectId = codedObjectId;
		}

		public System.IObservable<Unit> Execute( IGMApi api, IGMCache cache )
		{
			// A null or empty note deletes the note on the server instead of storing an empty
			// string.
			if ( string.IsNullOrEmpty( Note ) )
			{
				return api.DeleteAuditNote( AuditId, CustomerId );
			}
			else
			{
				return api.SetAuditNote( AuditId, CustomerId, Note );
			}
		}

		public System.IObservable<Unit> ExecuteLocalChanges( IGMCache cache )
		{
			return cache.AuditCache
				.ModifyAuditCollection(
					CustomerId, CodedObjectId, auditCollection =>
					{
						Audit audit = auditCollection.FindAudit( AuditId );

						if ( audit != null )
						{
							audit.Note = Note;
							return true;
						}

						return false;
					}, NotFoundBehaviorEnum.IgnoreNotFound )

				.SelectMany( _ => cache.AuditCache
					.ModifyAudit( CustomerId, AuditId, b =>
					{
						// PreviousNote comes from the single audit, so rollback copies that value
						// into the list entry too.
						PreviousNote = b.Note;
						b.Note = Note;
					} )
					.Select( __ => Unit.Default ) );
		}

		public OperationId GetId()
		{
			// Built from type, customer and audit, so two note changes for the same audit share
			// one id.
			return new OperationId( typeof( SetAuditNote ), CustomerId, AuditId );
		}

		public System.IObservable<Unit> RollbackLocalChanges( IGMCache cache )
		{
			return cache.AuditCache
				.ModifyAuditCollection(
					CustomerId, CodedObjectId, auditCollection =>
					{
						Audit audit = auditCollection.FindAudit( AuditId );

						if ( audit != null )
						{
							audit.Note = PreviousNote;
							return true;
						}

						return false;
					}, NotFoundBehaviorEnum.IgnoreNotFound )

				.SelectMany( _ => cache.AuditCache
					.ModifyAudit( CustomerId, AuditId, b =>
					{
						b.Note = PreviousNote;
					} )
					.Select( __ => Unit.Default ) );
		}
	}
}
