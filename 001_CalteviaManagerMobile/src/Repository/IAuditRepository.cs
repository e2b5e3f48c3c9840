/*
 * Declares the audit data layer. It loads audits, point pictures, picture bytes and point tasks,
 * and it changes audit status, audit notes and point fields, each through an observable.
 * RefreshBehaviorEnum lets a load force a refresh or refresh only if necessary, and
 * RefreshIfNecessary is the default for both loads that accept it. Two update streams emit changed
 * audits and changed audit points.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Repository
{
    public enum RefreshBehaviorEnum
    {
        RefreshAlways,
        RefreshIfNecessary
    }
    
	public interface IAuditRepository
    {
        IObservable<AuditData> LoadAudit(Guid customerId, long codedObject, long auditId, RefreshBehaviorEnum refreshBehavior=RefreshBehaviorEnum.RefreshIfNecessary);

        IObservable<AuditData> GetAuditUpdates();
        IObservable<AuditPoint> GetAuditPointUpdates();

        IObservable<Unit> SetAuditStatus(Guid customerId, long codedObjectId, long auditId, Model.TaskStatus status);

        IObservable<Unit> SetAuditPointIsInUse( Guid customerId, long codedObjectId, long auditId, long auditPointId, bool isInUse);
        IObservable<Unit> SetAuditPointHasSeriousDeficiency( Guid customerId, long codedObjectId, long auditId, long auditPointId, bool hasSeriousDeficiency );
        IObservable<Unit> SetAuditPointAnswer( Guid customerId, long codedObjectId, long auditId, long auditPointId, long? answerId );
        IObservable<Unit> SetAuditPointNote(Guid customerId, long codedObjectId, long auditId, long auditPointId, string note);
        IObservable<List<AuditPointPicture>> LoadAuditPointPictures(Guid customerId, long codedObjectId, long auditId, long auditPointId);

        IObservable<byte[]> LoadAuditPointPictureData(Guid customerId, long auditPointId, long fileId);
        /// <summary>
        /// Takes full picture bytes and separate thumbnail bytes, unlike
        /// IGMApi.AddAuditPointPicture, which takes one byte array. It returns the picture record,
        /// not the picture data.
        /// </summary>
        IObservable<AuditPointPicture> AddAuditPointPicture(Guid customerId, long codedObjectId, long auditId, long auditPointId, string fileName, byte[] data, byte[] thumbnailData);
        IObservable<Unit> DeleteAuditPointPicture(Guid customerId, long codedObjectId, long auditId, long auditPointId, long fileId);

        /// <summary>
        /// Here the coded object id comes last and is named ObjectID, unlike the other members.
        /// </summary>
        IObservable<Unit> SetAuditNote( Guid customerId, long auditId, string note, long ObjectID );

        IObservable<CodedObjectTaskList> LoadAuditPointTasks(Guid customerId, long auditPointId, RefreshBehaviorEnum refreshBehavior=RefreshBehaviorEnum.RefreshIfNecessary);
    }

}
