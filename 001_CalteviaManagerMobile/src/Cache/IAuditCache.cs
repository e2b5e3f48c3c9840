/*
 * Declares a reactive local store for audits, audit point picture data, audit point task lists and
 * audit collections, keyed by customer Guid and numeric ids. Fetch-style methods take a delegate
 * that produces the server observable, so the cache implementation decides when to invoke it.
 * Modifications come in two overloads. One takes a synchronous Action that changes the object in
 * place, and the other takes a delegate returning an observable for changes that need asynchronous
 * work. Results come back as observables of the stored type.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using Akavache;

using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Authorization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Cache
{
	public interface IAuditCache
	{
		IObservable<AuditData> GetAudit( Guid customerId, long auditId );
		IObservable<AuditData> FetchLatestAudit( Guid customerId, long auditId, Func<IObservable<AuditData>> fetch );
		IObservable<AuditData> GetAuditAndFetchLatest( Guid customerId, long auditId, Func<IObservable<AuditData>> fetch );
		IObservable<AuditData> SetAudit( Guid customerId, AuditData audit );
		IObservable<AuditData> ModifyAudit( Guid customerId, long auditId, Action<AuditData> modification );
		IObservable<AuditData> ModifyAudit( Guid customerId, long auditId, Func<AuditData, IObservable<AuditData>> modification );
		IObservable<AuditData> ModifyAuditPoint( Guid customerId, long auditId, long auditPointId, Action<AuditPoint> modification );
		IObservable<AuditPointPictureData> SetAuditPointPictureData( Guid customerId, long auditPointId, AuditPointPictureData pictureData );
		IObservable<AuditPointPictureData> GetAuditPointPictureDataAndFetchLatest( Guid customerId, long auditPointId, long fileId, Func<IObservable<AuditPointPictureData>> fetch );
		IObservable<Unit> DeleteAuditPointPictureData( Guid customerId, long auditPointId, long fileId );
		IObservable<AuditPointPictureData> ModifyAuditPointPictureData( Guid customerId, long auditPointId, long fileId, Action<AuditPointPictureData> modification );
		IObservable<AuditPointPictureData> ModifyAuditPointPictureData(Guid customerId, long auditPointId, long fileId, Func<AuditPointPictureData, IObservable<AuditPointPictureData>> modification);
		/// <summary>
		/// The modification returns bool. notFoundBehabior defaults to ThrowOnNotFound, so a caller
		/// must pass IgnoreNotFound explicitly when the collection may be missing.
		/// </summary>
		IObservable<AuditCollection> ModifyAuditCollection(Guid customerId, long codedObjectId, Func<AuditCollection, bool> modification, NotFoundBehaviorEnum notFoundBehabior=NotFoundBehaviorEnum.ThrowOnNotFound);
		IObservable<CodedObjectTaskList> FetchAuditPointTasks( Guid customerId, long auditPointId, Func<IObservable<CodedObjectTaskList>> fetch );
		IObservable<CodedObjectTaskList> GetAuditPointTasksAndFetchLatest( Guid customerId, long auditPointId, Func<IObservable<CodedObjectTaskList>> fetch );
		/// <summary>
		/// Emits untyped objects, so subscribers must check each item's runtime type.
		/// </summary>
		IObservable<object> GetUpdates();
	}
}
