/*
 * Sets or removes the note of one audit point, in the cached audit and on the server.
 * ExecuteLocalChanges stores the old cached note in PreviousNote before writing the new one, and
 * RollbackLocalChanges puts PreviousNote back.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.OperationsNew.LAP
{
	public class SetAuditPointNote : IOperation
	{
		public long CodedObjectId { get; set; }
		public long AuditId { get; set; }
		public long AuditPointId { get; set; }
		public Guid CustomerId { get; set; }
		public string Note { get; set; }
		public string PreviousNote { get; set; }

		public SetAuditPointNote( long codedObjectId, long auditId, long auditPointId, Guid customerId, string note )
		{
			CodedObjectId = codedObjectId;
			AuditId = auditId;
			AuditPointId = auditPointId;
			CustomerId = customerId;
			Note = note;
		}

		public IObservable<Unit> Execute( IGMApi api, IGMCache cache )
		{
			// Null or empty text deletes the server note, while the cache stores the value as
			// given, so it may hold an empty string.
			if ( string.IsNullOrEmpty( Note ) )
			{
				return api.DeleteAuditPointNote( AuditPointId, CustomerId );
			}
			else
			{
				return api.SetAuditPointNote( AuditPointId, CustomerId, Note );
			}
		}

		public System.IObservable<Unit> ExecuteLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditPoint( CustomerId, AuditId, AuditPointId,
					ap =>
					{
						PreviousNote = ap.Note;
						ap.Note = Note;
					} )
				.Select( _ => Unit.Default );
		}

		/// <inheritdoc />
		public OperationId GetId()
		{
			// Uses the same customer and point key shape as the other audit point operations.
			return new OperationId( GetType(), CustomerId, AuditPointId );
		}

		/// <inheritdoc />
		public IObservable<Unit> RollbackLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditPoint( CustomerId, AuditId, AuditPointId,
					ap => { ap.Note = PreviousNote; } )
				.Select( _ => Unit.Default );
		}
	}
}
