/*
 * Sets or unsets the serious-deficiency flag of one audit point in the cache and on the server.
 * ExecuteLocalChanges records the cached flag in PreviousValue before overwriting it, and
 * RollbackLocalChanges writes PreviousValue back. Rollback therefore depends on the local change
 * having run first; otherwise it writes false.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.OperationsNew.LAP
{
	public class SetAuditPointHasSeriousDeficiency : IOperation
	{
		public long CodedObjectId { get; set; }
		public long AuditId { get; set; }
		public long AuditPointId { get; set; }
		public Guid CustomerId { get; set; }
		public bool HasDeficiency { get; set; }

		/// <summary>
		///     Value of the deficiency before the change, value to rollback in case of an error.
		/// </summary>
		public bool PreviousValue { get; set; }

		public SetAuditPointHasSeriousDeficiency( long codedObjectId, long auditId, long auditPointId, Guid customerId,
			bool hasDeficiency )
		{
			CodedObjectId = codedObjectId;
			AuditId = auditId;
			AuditPointId = auditPointId;
			CustomerId = customerId;
			HasDeficiency = hasDeficiency;
		}

		public IObservable<Unit> Execute( IGMApi api, IGMCache cache )
		{
			// Sends the flag as is; unlike notes or answers, there is no separate clear call.
			return api.SetAuditPointHasSeriousDeficiency( AuditPointId, CustomerId, HasDeficiency );
		}

		public IObservable<Unit> ExecuteLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditPoint( CustomerId, AuditId, AuditPointId,
					ap =>
					{
						PreviousValue = ap.HasSeriousDeficiency;
						ap.HasSeriousDeficiency = HasDeficiency;
					} )
				.Select( _ => Unit.Default );
		}

		/// <inheritdoc />
		public OperationId GetId()
		{
			// Keyed by customer and point, so the id does not change with the flag value or
			// AuditId.
			return new OperationId( GetType(), CustomerId, AuditPointId );
		}

		/// <inheritdoc />
		public IObservable<Unit> RollbackLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditPoint( CustomerId, AuditId, AuditPointId,
					ap => { ap.HasSeriousDeficiency = PreviousValue; } )
				.Select( _ => Unit.Default );
		}
	}
}
