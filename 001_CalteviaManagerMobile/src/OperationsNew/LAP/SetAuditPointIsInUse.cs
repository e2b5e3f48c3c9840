/*
 * Marks one audit point as in use or not, in the cached audit and on the server.
 * ExecuteLocalChanges saves the cached IsInUse in PreviousIsInUse before overwriting it, and
 * RollbackLocalChanges restores that value. A rollback without a prior local change sets the point
 * to false.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.OperationsNew.LAP
{
	public class SetAuditPointIsInUse : IOperation
	{
		public long CodedObjectId { get; set; }
		public long AuditId { get; set; }
		public long AuditPointId { get; set; }
		public Guid CustomerId { get; set; }
		public bool IsInUse { get; set; }

		/// <summary>
		///     IsInUse value of the point before the change, value to rollback in case of an error.
		/// </summary>
		public bool PreviousIsInUse { get; set; }

		public SetAuditPointIsInUse( long codedObjectId, long auditId, long auditPointId, Guid customerId,
			bool isInUse )
		{
			CodedObjectId = codedObjectId;
			AuditId = auditId;
			AuditPointId = auditPointId;
			CustomerId = customerId;
			IsInUse = isInUse;
		}

		public IObservable<Unit> Execute( IGMApi api, IGMCache cache )
		{
			// The server gets the new value directly; no previous value is sent.
			return api.SetAuditPointIsInUse( AuditPointId, CustomerId, IsInUse );
		}

		public IObservable<Unit> ExecuteLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditPoint( CustomerId, AuditId, AuditPointId,
					ap =>
					{
						PreviousIsInUse = ap.IsInUse;
						ap.IsInUse = IsInUse;
					} )
				.Select( _ => Unit.Default );
		}

		/// <inheritdoc />
		public OperationId GetId()
		{
			// Customer plus point id; AuditId and the new value are not part of the id.
			return new OperationId( GetType(), CustomerId, AuditPointId );
		}

		/// <inheritdoc />
		public IObservable<Unit> RollbackLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditPoint( CustomerId, AuditId, AuditPointId,
					ap => { ap.IsInUse = PreviousIsInUse; } )
				.Select( _ => Unit.Default );
		}
	}
}
