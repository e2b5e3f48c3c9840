/*
 * Selects or clears the chosen option of one audit point, both in the cached audit and on the
 * server. ExecuteLocalChanges swaps the cached SelectedOptionId for AnswerId and keeps the old
 * value in PreviousAnswerId, which RollbackLocalChanges writes back.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.OperationsNew.LAP
{
	public class SetAuditPointAnswer : IOperation
	{
		/// <summary>
		/// JsonProperty lets Newtonsoft.Json set these private setters, so the operation keeps its
		/// state, PreviousAnswerId included, when serialized and read back.
		/// </summary>
		[JsonProperty]
		public long CodedObjectId { get; private set; }

		[JsonProperty]
		public long AuditId { get; private set; }

		[JsonProperty]
		public long AuditPointId { get; private set; }

		[JsonProperty]
		public long? AnswerId { get; private set; }

		[JsonProperty]
		public long? PreviousAnswerId { get; private set; }

		[JsonProperty]
		public Guid CustomerGuid { get; private set; }

		public SetAuditPointAnswer( long codedObjectId, long auditId, long auditPointId, Guid customerGuid, long? answerId )
		{
			CodedObjectId = codedObjectId;
			AuditId = auditId;
			AuditPointId = auditPointId;
			AnswerId = answerId;
			CustomerGuid = customerGuid;
		}

		public OperationId GetId()
		{
			return new OperationId( GetType(), CustomerGuid, AuditPointId );
		}

		/// <summary>
		/// Text form of the same customer and point pair used in GetId, for example
		/// "&lt;guid&gt;-42" for point 42.
		/// </summary>
		public string GetIdentifier()
		{
			return $"{CustomerGuid}-{AuditPointId}";
		}

		public IObservable<Unit> ExecuteLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditPoint( CustomerGuid, AuditId, AuditPointId, ap =>
				{
					PreviousAnswerId = ap.SelectedOptionId;
					ap.SelectedOptionId = AnswerId;
				} )
				.Select( _ => Unit.Default );
		}


		public IObservable<Unit> Execute( IGMApi api, IGMCache cache )
		{
			// A null AnswerId calls the clear endpoint rather than sending null.
			if ( AnswerId.HasValue )
			{
				return api.SetAuditPointAnswer(
					AuditPointId,
					CustomerGuid,
					AnswerId );
			}
			else
			{
				return api.ClearAuditPointAnswer( AuditPointId, CustomerGuid );
			}
		}

		/// <inheritdoc />
		public IObservable<Unit> RollbackLocalChanges( IGMCache cache )
		{
			return cache.AuditCache.ModifyAuditPoint( CustomerGuid, AuditId, AuditPointId, ap =>
				{
					ap.SelectedOptionId = PreviousAnswerId;
				} )
				.Select( _ => Unit.Default );
		}
	}
}
