/*
 * Exposes the audit REST calls as Rx observables by forwarding every method to GMApiClient and
 * wrapping the returned Task with ToObservable. The HTTP call starts as soon as a method here is
 * invoked, not when the observable is subscribed, and each subscriber then receives that one
 * result. Most methods take customerId before the audit or point id but pass them to the client in
 * the opposite order, so argument order must be checked against GMApiClient when editing. No state
 * is kept beyond the injected client.
 */
using System;
using System.Collections.Generic;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Services;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive.Subjects;
using Xamarin.Essentials;

namespace Caltevia.Manager.Mobile.Api
{
    public class GMApi:IGMApi
    {
        /// <summary>
        /// Single client shared by all calls; only the constructor assigns it.
        /// </summary>
        private GMApiClient _apiClient;

        public GMApi(GMApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public IObservable<AuditData> GetAuditData(Guid customerId, long auditId)
        {
            // Note the swap: the client is given auditId first, then customerId.
            return _apiClient.GetAuditData(auditId, customerId).ToObservable();
        }

        /// <summary>
        /// A null answerId clears the answer, since the server's answer body carries no null.
        /// </summary>
        public IObservable<Unit> SetAuditPointAnswer(long auditPointId, Guid customerId, long? answerId)
        {
            // Value is read only after HasValue is checked; the null branch returns
            // ClearAuditPointAnswer's observable instead, so both paths yield Unit.
            return answerId.HasValue ? _apiClient.SetAuditPointAnswer(auditPointId, customerId, answerId.Value).ToObservable() : ClearAuditPointAnswer(auditPointId, customerId);
        }

        public IObservable<Unit> ClearAuditPointAnswer(long auditPointId, Guid customerId)
        {
            return _apiClient.ClearAuditPointAnswer(auditPointId, customerId).ToObservable();
        }

        public IObservable<Unit> StartAudit(Guid customerId, long auditId)
        {
            return _apiClient.StartAudit(auditId, customerId).ToObservable();
        }

        public IObservable<Unit> FinishAudit(Guid customerId, long auditId)
        {
            return _apiClient.FinishAudit(auditId, customerId).ToObservable();
        }

        public IObservable<AuditPointPictureData> AddAuditPointPicture(Guid customerId, long auditId, long auditPointId, string filename, byte[] pictureData)
        {
            // The client receives auditId, auditPointId, customerId in that order; filename and
            // raw picture bytes are passed as given, and the server's AuditPointPictureData is
            // emitted.
            return _apiClient.AddAuditPointPicture(auditId, auditPointId, customerId, filename, pictureData).ToObservable();
        }

        public IObservable<Unit> DeleteAuditPointPicture(long auditPointId, Guid customerId, long pictureId)
        {
            return _apiClient.DeleteAuditPointPicture(auditPointId, customerId, pictureId).ToObservable();
        }

        public IObservable<Unit> DeleteAuditPointNote(long auditPointId, Guid customerId)
        {
            return _apiClient.DeleteAuditPointNote(auditPointId, customerId).ToObservable();
        }

        public IObservable<Unit> SetAuditPointNote(long auditPointId, Guid customerId, string note)
        {
            return _apiClient.SetAuditPointNote(auditPointId, customerId, note).ToObservable();
        }

        public IObservable<Unit> SetAuditPointHasSeriousDeficiency(long auditPointId, Guid customerId, bool hasSeriousDeficiency)
        {
            return _apiClient.SetAuditPointHasSeriousDeficiency(auditPointId, customerId, hasSeriousDeficiency).ToObservable();
        }

        public IObservable<Unit> SetAuditPointIsInUse(long auditPointId, Guid customerId, bool isInUse)
        {
            return _apiClient.SetAuditPointIsInUse(auditPointId, customerId, isInUse).ToObservable();

        }

        public IObservable<List<AuditPointPicture>> GetAuditPointPictures(Guid customerId, long auditPointId)
        {
            return _apiClient.GetAuditPointPictures(auditPointId, customerId).ToObservable();
        }

        public IObservable<AuditPointPictureData> GetAuditPointPictureData(Guid customerId, long auditPointId, long fileId)
        {
            // Unlike the neighbouring calls, customerId is passed first here, in the same order
            // this method receives it.
            return _apiClient.GetAuditPointPictureData(customerId, auditPointId, fileId).ToObservable();
        }

        public IObservable<CodedObjectTaskList> GetAuditPointTasks(Guid customerId, long auditPointId)
        {
            return _apiClient.GetAuditPointTasks(auditPointId, customerId).ToObservable();
        }

        public IObservable<Unit> DeleteAuditNote(long auditId, Guid customerId)
        {
            return _apiClient.DeleteAuditNote(auditId, customerId).ToObservable();
        }

        public IObservable<Unit> SetAuditNote(long auditId, Guid customerId, string note)
        {
            return _apiClient.SetAuditNote(auditId, customerId, note).ToObservable();
        }
    }
}
