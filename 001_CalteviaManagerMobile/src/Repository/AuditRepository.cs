/*
 * Serves audit data and audit edits by combining an API client, a cache and an operation manager.
 * Reads go through the audit cache, which receives a delegate that fetches from the API when the
 * refresh behaviour calls for it. That fetch also pushes the audit's status into the cached audit
 * collection and carries over cached pictures with a negative FileId, which the code treats as
 * unsynced. Picture lists come from the cache only when complete and are otherwise refetched with
 * unsynced pictures kept, while every edit is wrapped in an operation object and handed to the
 * operation manager.
 */
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.OperationsNew;
using Caltevia.Manager.Mobile.OperationsNew.LAP;
using JetBrains.Annotations;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Repository
{
    public class AuditRepository : IAuditRepository
    {
        private readonly IOperationManager _operationManager;
        private readonly IGMApi _api;
        private readonly IGMCache _cache;

        public AuditRepository([NotNull] IGMApi api, [NotNull] IGMCache cache, [NotNull] IOperationManager operationManager)
        {
            _api = api;
            _cache = cache;
            _operationManager = operationManager;
        }

        /// <summary>
        /// Both update methods filter the same audit cache stream by runtime type, so subscribers
        /// of one never see objects meant for the other, and objects of any other type reach
        /// neither.
        /// </summary>
        public IObservable<AuditPoint> GetAuditPointUpdates()
        {
            return _cache.AuditCache.GetUpdates().OfType<AuditPoint>();
        }

        public IObservable<AuditData> GetAuditUpdates()
        {
            return _cache.AuditCache.GetUpdates().OfType<AuditData>();
        }

        private IObservable<AuditData> FetchAuditFromApi(Guid customerId, long codedObjectId, long auditId)
        {
            // The first Switch waits for the collection status update and then emits the server
            // audit. The second reads the cached audit, turning KeyNotFoundException into null so
            // that a first fetch still returns the server copy. Switch keeps only the latest inner
            // sequence, so a newer API emission abandons the work started for an older one.
            return _api.GetAuditData(customerId, auditId)
                .Select(auditData =>
                {
                    return ModifyAuditCollection(customerId, codedObjectId, auditData).Select(_ => auditData);
                }).Switch().Select(auditFromServer => _cache.AuditCache.GetAudit(customerId, auditId).Catch<AuditData, KeyNotFoundException>(ex => Observable.Return<AuditData>(null)).Select(cachedAudit =>
                   {
                       // Modify the audits in the cache
                       if (cachedAudit != null)
                           CopyUnsyncedPictures(auditFromServer, cachedAudit);

                       // Return fetched audit data from server
                       return auditFromServer;
                   })).Switch();
        }

        /// <summary>
        /// Appends to the server audit (target) the cached audit's (source) pictures whose FileId
        /// is negative, matched by group and point id. Example: cached group 3, point 7 holds
        /// pictures with FileId -1, -2 and 15, so the map gets key (3,7) with the two negative
        /// ones, and server point (3,7) gains both, its PictureCount rising by 2.
        /// </summary>
        private static void CopyUnsyncedPictures(AuditData targetAudit, AuditData sourceAudit)
        {
            var pictureMap = new Dictionary<Tuple<long, long>, List<AuditPointPicture>>();

            // Create picture mapping for audit point pictures
            sourceAudit?.Groups.ForEach(group =>
            {
                group.Points?.ForEach(point =>
                {
                    point.Pictures?.Where(x => x.FileId < 0).ToList().ForEach(picture =>
                    {
                        var map = Tuple.Create(group.Id, point.Id);
                        // The list is created for a point's first unsynced picture, and later
                        // pictures of the same point share it.
                        if (!pictureMap.ContainsKey(map))
                            pictureMap[map] = new List<AuditPointPicture>();

                        pictureMap[map].Add(picture);
                    });
                });
            });

            // Copy pictures that were missing from server data
            targetAudit.Groups?.ForEach(group =>
            {
                group.Points?.ForEach(point =>
                {
                    var pictureMapKey = Tuple.Create(group.Id, point.Id);
                    if (pictureMap.ContainsKey(pictureMapKey))
                    {
                        // Add picture to picture count
                        if (point.Pictures == null)
                            point.Pictures = new List<AuditPointPicture>();
                        point.Pictures.AddRange(pictureMap[pictureMapKey]);
                        // The count rises by the number of unsynced pictures added to the point.
                        point.PictureCount += pictureMap[pictureMapKey].Count;
                    }
                });
            });
        }

        /// <summary>
        /// The callback returns true only when it changed the cached audit's status. It returns
        /// false when the collection has no audit with this id or when the status already matches.
        /// FetchAuditFromApi uses the resulting observable only as a signal to continue.
        /// </summary>
        private IObservable<AuditCollection> ModifyAuditCollection(Guid customerId, long codedObject, AuditData auditData)
        {
            return _cache.AuditCache.ModifyAuditCollection(customerId, codedObject, (auditCollection) =>
            {
                var audit = auditCollection.FindAudit(auditData.AuditId);
                if (audit != null)
                {
                    // Modify cached audit object
                    if (audit.Status != auditData.Status)
                    {
                        audit.Status = auditData.Status;
                        return true;
                    }
                }

                return false;
            }, NotFoundBehaviorEnum.IgnoreNotFound);
        }

        /// <summary>
        /// Both branches give the cache the same fetch delegate and differ only in which cache
        /// method uses it. Any other enum value throws at call time, before an observable exists.
        /// </summary>
        public IObservable<AuditData> LoadAudit(Guid customerId, long codedObjectId, long auditId, RefreshBehaviorEnum refreshBehavior)
        {
            switch (refreshBehavior)
            {
                case RefreshBehaviorEnum.RefreshAlways:
                    return _cache.AuditCache.FetchLatestAudit(customerId, auditId, () => FetchAuditFromApi(customerId, codedObjectId, auditId));
                case RefreshBehaviorEnum.RefreshIfNecessary:
                    return _cache.AuditCache.GetAuditAndFetchLatest(customerId, auditId, () => FetchAuditFromApi(customerId, codedObjectId, auditId));
                default:
                    throw new ArgumentException($"Unexpected refresh behavior [{refreshBehavior}]");
            }
        }

        /// <summary>
        /// Each setter below only builds an operation and returns the operation manager's
        /// observable for it. Constructor argument orders differ, with customerId first here and
        /// fourth for the point operations, so check them when adding parameters.
        /// </summary>
        public IObservable<Unit> SetAuditStatus(Guid customerId, long codedObjectId, long auditId, Model.TaskStatus status)
        {
            var op = new SetAuditStatus(customerId, codedObjectId, auditId, status);

            return _operationManager.Execute(op);
        }

        public IObservable<Unit> SetAuditPointAnswer(Guid customerId, long codedObjectId, long auditId, long auditPointId, long? answerId)
        {
            var op = new SetAuditPointAnswer(codedObjectId, auditId, auditPointId, customerId, answerId);

            return _operationManager.Execute(op);
        }

        /// <summary>
        /// Picks one of three sources once the audit is loaded. Example: PictureCount 0 gives null
        /// rather than an empty list; PictureCount 3 with 3 cached pictures returns the cached
        /// list; 3 with 2 cached, or with Pictures null (null never equals 3), goes to the API.
        /// </summary>
        public IObservable<List<AuditPointPicture>> LoadAuditPointPictures(Guid customerId, long codedObjectId, long auditId, long auditPointId)
        {
            return LoadAudit(customerId, codedObjectId, auditId, RefreshBehaviorEnum.RefreshIfNecessary)
                .Select((audit) =>
                {
                    var auditPoint = audit.FindPoint(auditPointId);
                    // This is thrown inside Select, so it reaches subscribers as an error
                    // notification rather than out of this call.
                    if (auditPoint == null)
                        throw new ArgumentException("Audit point not found!", nameof(auditPointId));

                    if (auditPoint.PictureCount == 0)
                        return Observable.Return<List<AuditPointPicture>>(null);

                    if (auditPoint.Pictures?.Count == auditPoint.PictureCount)
                        return Observable.Return(auditPoint.Pictures);

                    return GetAuditPointPicturesFromApiAndUpdateCache(customerId, auditId, auditPointId);
                }).Switch();
        }

        private IObservable<List<AuditPointPicture>> GetAuditPointPicturesFromApiAndUpdateCache(Guid customerId, long auditId, long auditPointId)
        {
            // Get pictures from API and update to cache
            return _api.GetAuditPointPictures(customerId, auditPointId)
                .Select((pictures) =>
                {
                    return _cache.AuditCache.ModifyAuditPoint(customerId, auditId, auditPointId, (auditPoint) =>
                    {
                        // Take not yet synced pictures into account.
                        var newPictures = auditPoint.Pictures?.Where(x => x.FileId < 0);
                        // newPictures is a deferred query over the previous list, so AddRange
                        // still reads the old pictures after this reassignment. The emitted list
                        // is the same instance and therefore includes them.
                        auditPoint.Pictures = pictures;
                        if (newPictures != null)
                            auditPoint.Pictures?.AddRange(newPictures);
                    }).Select(_ => pictures);
                }).Switch();
        }

        public IObservable<byte[]> LoadAuditPointPictureData(Guid customerId, long auditPointId, long fileId)
        {
            // Only the byte array of the cached or fetched picture data record is returned; the
            // cache decides when the API delegate runs.
            return _cache.AuditCache.GetAuditPointPictureDataAndFetchLatest(customerId, auditPointId, fileId, () => _api.GetAuditPointPictureData(customerId, auditPointId, fileId))
                .Select(pictureData => pictureData.Data);
        }

        public IObservable<AuditPointPicture> AddAuditPointPicture(Guid customerId, long codedObjectId, long auditId, long auditPointId, string fileName, byte[] data, byte[] thumbnailData)
        {
            var op = new AddAuditPointPicture(customerId, codedObjectId, auditId, auditPointId, fileName, data, thumbnailData);

            // AddedPicture is read each time Execute emits, so the result is whatever picture the
            // operation holds at that moment.
            return _operationManager.Execute(op).Select((_) => op.AddedPicture);
        }

        public IObservable<Unit> DeleteAuditPointPicture(Guid customerId, long codedObjectId, long auditId, long auditPointId, long fileId)
        {
            var op = new DeleteAuditPointPicture(codedObjectId, auditId, auditPointId, customerId, fileId);

            return _operationManager.Execute(op);
        }

        public IObservable<Unit> SetAuditPointNote(Guid customerId, long codedObjectId, long auditId, long auditPointId, string note)
        {
            var op = new SetAuditPointNote(codedObjectId, auditId, auditPointId, customerId, note);

            return _operationManager.Execute(op);
        }

        public IObservable<Unit> SetAuditPointIsInUse(Guid customerId, long codedObjectId, long auditId, long auditPointId, bool isInUse)
        {
            var op = new SetAuditPointIsInUse(codedObjectId, auditId, auditPointId, customerId, isInUse);

            return _operationManager.Execute(op);
        }

        public IObservable<Unit> SetAuditPointHasSeriousDeficiency(Guid customerId, long codedObjectId, long auditId, long auditPointId, bool hasSeriousDeficiency)
        {
            var op = new SetAuditPointHasSeriousDeficiency(codedObjectId, auditId, auditPointId, customerId, hasSeriousDeficiency);

            return _operationManager.Execute(op);
        }

        public IObservable<CodedObjectTaskList> LoadAuditPointTasks(Guid customerId, long auditPointId, RefreshBehaviorEnum refreshBehavior = RefreshBehaviorEnum.RefreshIfNecessary)
        {
            // This is the same refresh switch as in LoadAudit, but the API delegate goes straight
            // to the cache without further processing, and RefreshIfNecessary is the default.
            switch (refreshBehavior)
            {
                case RefreshBehaviorEnum.RefreshAlways:
                    return _cache.AuditCache.FetchAuditPointTasks(customerId, auditPointId, () => _api.GetAuditPointTasks(customerId, auditPointId));
                case RefreshBehaviorEnum.RefreshIfNecessary:
                    return _cache.AuditCache.GetAuditPointTasksAndFetchLatest(customerId, auditPointId, () => _api.GetAuditPointTasks(customerId, auditPointId));
                default:
                    throw new ArgumentException($"Unexpected refresh behavior [{refreshBehavior}]");
            }
        }

        public IObservable<Unit> SetAuditNote(Guid customerId, long auditId, string note, long ObjectID)
        {
            // Here auditId comes first and customerId second, unlike the audit point operations.
            var op = new SetAuditNote(auditId, customerId, note, ObjectID);

            return _operationManager.Execute(op);
        }
    }
}
