/*
 * Starts or finishes an audit, changing its status in the cached audit list, in the cached single
 * audit and on the server. ExecuteLocalChanges updates the list entry when it exists, then the
 * single audit, where it records PreviousStatus. RollbackLocalChanges restores PreviousStatus in
 * both copies. Only InProgress and Finished reach the server; any other status makes Execute fail.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.OperationsNew.LAP
{
	public class SetAuditStatus : IOperation
	{
		public Guid CustomerId { get; set; }
		public long CodedObjectId { get; set; }
		public long AuditId { get; set; }
		public TaskStatus Status { get; set; }
		public TaskStatus PreviousStatus { get; set; }

		public SetAuditStatus( Guid customerId, long codedObjectId, long auditId, TaskStatus status )
		{
			CustomerId = customerId;
			CodedObjectId = codedObjectId;
			AuditId = auditId;
			Status = status;
		}

		/// <inheritdoc />
		public OperationId GetId()
		{
			// Keyed by customer and audit, so a later status change for the same audit has the
			// same id.
			return new OperationId( GetType(), CustomerId, AuditId );
		}

		public System.IObservable<Unit> ExecuteLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditCollection( CustomerId, CodedObjectId, auditCollection =>
					{
						// A missing collection counts as unchanged instead of throwing on
						// FindAudit.
						if ( auditCollection == null )
						{
							return false;
						}

						var audit = auditCollection.FindAudit( AuditId );
						if ( audit != null )
						{
							audit.Status = Status;
							return true;
						}

						return false;
					}, NotFoundBehaviorEnum.IgnoreNotFound )

				// Modify the single audit, regardless if it was found in aggregated collection, so that its updated in detail view.
				.SelectMany( cache.AuditCache.ModifyAudit( CustomerId, AuditId, audit =>
					{
						// PreviousStatus comes from the single audit, since the list entry may be
						// absent; rollback restores it to both copies.
						PreviousStatus = audit.Status;
						audit.Status = Status;
					} )
					.Select( audit => Unit.Default ) );
		}

		public IObservable<Unit> Execute( IGMApi api, IGMCache cache )
		{
			switch ( Status )
			{
				case TaskStatus.InProgress:
					return api.StartAudit( CustomerId, AuditId );
				case TaskStatus.Finished:
					return api.FinishAudit( CustomerId, AuditId );
				default:
					// Returned as an error observable rather than thrown, so the caller sees the
					// failure when it subscribes.
					return Observable.Throw<Unit>( new ArgumentException( $"Unexpected status {Status}" ) );
			}
		}

		/// <inheritdoc />
		public IObservable<Unit> RollbackLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditCollection( CustomerId, CodedObjectId,
					auditCollection =>
					{
						var audit = auditCollection.FindAudit( AuditId );
						if ( audit != null )
						{
							audit.Status = PreviousStatus;
							return true;
						}

						return false;
					}, NotFoundBehaviorEnum.IgnoreNotFound )

				.SelectMany( _ =>
					cache.AuditCache.ModifyAudit( CustomerId, AuditId, b => { b.Status = PreviousStatus; } )
						.Select( __ => Unit.Default ) );
		}
	}
}
