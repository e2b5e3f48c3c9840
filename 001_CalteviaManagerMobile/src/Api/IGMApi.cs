/*
 * Declares the server calls for audits, audit notes, audit points, answers, pictures and point
 * tasks. Each call returns an Rx observable, and calls without a payload yield Unit, so callers
 * see only completion or an error. Every method takes a customer Guid, but argument order differs:
 * some put the customer first and others put the audit or point id first, so check each signature
 * before calling.
 */
using System;
using System.Collections.Generic;
using System.Reactive;

using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;


namespace Caltevia.Manager.Mobile.Api
{
    public interface IGMApi
    {
        IObservable<AuditData> GetAuditData( Guid customerId, long auditId );
        IObservable<Unit> DeleteAuditNote(long auditId, Guid customerId);
        IObservable<Unit> SetAuditNote(long auditId, Guid customerId, string note);
        IObservable<Unit> SetAuditPointAnswer(long auditPointId, Guid customerId, long? answerId);
        IObservable<Unit> ClearAuditPointAnswer(long auditPointId, Guid customerId);
        IObservable<Unit> StartAudit(Guid customerId, long auditId);
        IObservable<Unit> FinishAudit(Guid customerId, long auditId);
        /// <summary>
        /// Unlike the other write calls, this one returns AuditPointPictureData instead of Unit.
        /// The caller therefore gets a result object back for the picture it sent as a file name
        /// and raw bytes.
        /// </summary>
        IObservable<AuditPointPictureData> AddAuditPointPicture( Guid customerId, long auditId, long auditPointId, string filename, byte[] pictureData );
        IObservable<Unit> DeleteAuditPointPicture( long auditPointId, Guid customerId, long pictureId );
        IObservable<Unit> DeleteAuditPointNote( long auditPointId, Guid customerId );
        IObservable<Unit> SetAuditPointNote( long auditPointId, Guid customerId, string note );
        IObservable<Unit> SetAuditPointHasSeriousDeficiency( long auditPointId, Guid customerId, bool hasSeriousDeficiency );
        IObservable<Unit> SetAuditPointIsInUse( long auditPointId, Guid customerId, bool isInUse );
        IObservable<List<AuditPointPicture>> GetAuditPointPictures( Guid customerId, long auditPointId );
        IObservable<AuditPointPictureData> GetAuditPointPictureData( Guid customerId, long auditPointId, long fileId );
        IObservable<CodedObjectTaskList> GetAuditPointTasks( Guid customerId, long auditPointId );
    }
}
