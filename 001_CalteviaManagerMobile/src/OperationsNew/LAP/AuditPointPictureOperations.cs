/*
 * Implements two operations on audit point pictures. Adding a picture first writes it into the
 * cached audit under a negative temporary FileId. Execute then uploads it and swaps that id for
 * the server's in both the audit and the picture data cache, unless the placeholder has meanwhile
 * vanished or been marked deleted. Deleting marks the cached picture IsDeleted and lowers
 * PictureCount locally, then removes it on the server (skipped for negative ids) and from both
 * caches. Each class can also undo its local changes and builds its ID in GetId.
 */
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace Caltevia.Manager.Mobile.OperationsNew.LAP
{
    /// <summary>
    /// ExecuteLocalChanges must run before Execute, because it sets TemporaryFileId and
    /// AddedPicture, which Execute, ShouldExecuteApiCall and ModifyAuditPointPictureCaches read.
    /// </summary>
    public class AddAuditPointPicture : IOperation
    {
        public Guid CustomerId { get; set; }

        public long CodedObjectId { get; set; }

        public long AuditId { get; set; }

        public long AuditPointId { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public byte[] ThumbnailData { get; set; }

        /// <summary>
        /// Negative id chosen by FindUnusedPictureFileId; it keys the placeholder picture and its
        /// cached data until the upload returns a real FileId.
        /// </summary>
        public long TemporaryFileId { get; set; }

        /// <summary>
        /// Server-assigned id, set once the upload emits; null before that and again after
        /// RollbackLocalChanges.
        /// </summary>
        public long? FileId { get; set; }

        public AuditPointPicture AddedPicture { get; set; }

        public AddAuditPointPicture(Guid customerId, long codedObjectId, long auditId, long auditPointId, string fileName, byte[] data, byte[] thumbnailData)
        {
            CustomerId = customerId;
            CodedObjectId = codedObjectId;
            AuditId = auditId;
            AuditPointId = auditPointId;
            FileName = fileName;
            Data = data;
            ThumbnailData = thumbnailData;
        }

        /// <summary>
        /// Emits one Unit without calling the server when the placeholder is gone or deleted.
        /// Otherwise it uploads the full image Data and emits after the caches are rewritten. Each
        /// Switch flattens the inner observable built by the Select before it.
        /// </summary>
        public IObservable<Unit> Execute(IGMApi api, IGMCache cache)
        {
            return cache.AuditCache.GetAudit(CustomerId, AuditId)
                .Select(ShouldExecuteApiCall)
                .Select(executeApiCall =>
                {
                    if (!executeApiCall)
                    {
                        return Observable.Return(Unit.Default);
                    }

                    return api.AddAuditPointPicture(CustomerId, AuditId, AuditPointId, FileName, Data)
                        .Select(fromServer =>
                        {
                            FileId = fromServer.FileId;

                            // API doesn't return image data, so we need to set it manually after API call
                            fromServer.Data = fromServer.Data == null || fromServer.Data.Length == 0 ? ThumbnailData : fromServer.Data;

                            return ModifyAuditPointPictureCaches(cache, fromServer);
                        })
                        .Switch()// Unwrap nested IObservable
                        .Select(_ => Unit.Default);
                })
                .Switch(); // Unwrap nested IObservable
        }

        /// <summary>
        /// Returns false when no picture on the point has TemporaryFileId, or when that picture is
        /// IsDeleted (for example after DeleteAuditPointPicture.ExecuteLocalChanges ran on it), so
        /// a picture removed before sync is never uploaded.
        /// </summary>
        private bool ShouldExecuteApiCall(AuditData audit)
        {
            var picture = audit.FindPoint(AuditPointId).Pictures
                .FirstOrDefault(x => x.FileId == TemporaryFileId);

            if (picture == null || picture.IsDeleted)
            {
                return false;
            }

            return true;
        }

        // The FileId from the server isn't available until the server api call has been performed, so:
        // 1. Update AuditCache with FileId from server
        // 2. Update the picture data cached under the temporary FileId with FileId from server
        private IObservable<AuditPointPictureData> ModifyAuditPointPictureCaches(IGMCache cache, AuditPointPictureData fromServer)
        {
            var modifiedAudit = cache.AuditCache.ModifyAudit(CustomerId, AuditId, (audit) =>
            {
                var picture = audit.FindPoint(AuditPointId).Pictures?.SingleOrDefault(x => x.FileId == TemporaryFileId);

                if (picture != null)
                {
                    picture.FileId = fromServer.FileId;
                    picture.ThumbnailImage = fromServer.Data;
                }

                // Runs whether or not the placeholder was found, so the operation's own picture
                // object carries the server id either way.
                AddedPicture.FileId = fromServer.FileId;
            });

            // Chained on modifiedAudit, so the cached picture data gets the server FileId only
            // after the audit change emits; a missing cached entry is left untouched.
            var pictureData = modifiedAudit.Select((audit_) => cache.AuditCache.ModifyAuditPointPictureData(CustomerId, AuditPointId, TemporaryFileId, (fromCache) =>
            {
                if (fromCache == null)
                {
                    return;
                }

                fromCache.FileId = fromServer.FileId;
            }));

            return pictureData.Switch();
        }

        /// <summary>
        /// Stores the picture data under the temporary id first. Only when that emits is the
        /// placeholder appended to Pictures and PictureCount incremented, and the modified audit is
        /// handed back to ModifyAudit.
        /// </summary>
        public IObservable<Unit> ExecuteLocalChanges(IGMCache cache)
        {
            return cache.AuditCache.ModifyAudit(CustomerId, AuditId, (audit) =>
            {
                var auditPoint = audit.FindPoint(AuditPointId);

                if (auditPoint.Pictures == null)
                {
                    auditPoint.Pictures = new List<AuditPointPicture>();
                }

                // Computed after Pictures is known to be non-null, so the id is below every id
                // already on this point.
                TemporaryFileId = FindUnusedPictureFileId(auditPoint);

                var auditPointPictureData = new AuditPointPictureData
                {
                    Data = Data,
                    FileId = TemporaryFileId
                };

                return cache.AuditCache.SetAuditPointPictureData(CustomerId, AuditPointId, auditPointPictureData).Select(x =>
                {
                    AddedPicture = new AuditPointPicture()
                    {
                        FileId = TemporaryFileId,
                        MimeType = "image/jpeg",
                        Name = FileName,
                        ThumbnailImage = ThumbnailData
                    };

                    auditPoint.Pictures.Add(AddedPicture);
                    auditPoint.PictureCount++;

                    return audit;
                });
            }).Select(_ => Unit.Default);
        }

        /// <summary>
        /// Returns -1 for an empty list or one whose smallest id is 0 or more, and otherwise one
        /// less than the smallest. Example: ids {0, 7, -1, -2} give min -2, so -3; ids {0, 7} give
        /// -1.
        /// </summary>
        private long FindUnusedPictureFileId(AuditPoint auditPoint)
        {
            if (auditPoint.Pictures == null || !auditPoint.Pictures.Any())
            {
                return -1;
            }

            var min = auditPoint.Pictures.Min(x => x.FileId);

            // We keep using FileId 0 for files that have been downwloaded
            // only for rendering purposes, so if min is 0, we need to start
            // using negative values.
            if (min >= 0)
            {
                return -1;
            }

            return min - 1;
        }

        /// <summary>
        /// Two adds with the same file name to the same point for the same customer produce equal
        /// ids.
        /// </summary>
        public OperationId GetId()
        {
            return new OperationId(GetType(), CustomerId, AuditPointId)
                .WithSuffix(FileName);
        }

        /// <summary>
        /// Removes the placeholder and any picture already given the server id (a null FileId
        /// matches nothing), then lowers PictureCount. It deletes the picture data under the server
        /// id if one was received, and clears FileId after that emits.
        /// </summary>
        public IObservable<Unit> RollbackLocalChanges(IGMCache cache)
        {
            return cache.AuditCache.ModifyAudit(CustomerId, AuditId, (audit) =>
            {
                var ap = audit.FindPoint(AuditPointId);
                ap.Pictures.RemoveAll(x => x.FileId == TemporaryFileId || x.FileId == FileId);
                ap.PictureCount--;
            }).Select((audit) => cache.AuditCache.DeleteAuditPointPictureData(CustomerId, AuditPointId, TemporaryFileId))
            .Select((audit) =>
            {
                if (FileId.HasValue)
                {
                    return cache.AuditCache.DeleteAuditPointPictureData(CustomerId, AuditPointId, FileId.Value);
                }

                return Observable.Return(Unit.Default);
            })
            .Switch()
            .Do((_) => FileId = null);
        }
    }

    /// <summary>
    /// Deletion is soft in the local cache (IsDeleted plus a PictureCount decrement) and becomes a
    /// hard removal in Execute, which does not touch PictureCount again.
    /// </summary>
    public class DeleteAuditPointPicture : IOperation
    {
        public long CodedObjectId { get; set; }

        public long AuditId { get; set; }

        public long AuditPointId { get; set; }

        public Guid CustomerId { get; set; }

        public long FileId { get; set; }

        public DeleteAuditPointPicture(long codedObjectId, long auditId, long auditPointId, Guid customerId, long fileId)
        {
            CodedObjectId = codedObjectId;
            AuditId = auditId;
            AuditPointId = auditPointId;
            CustomerId = customerId;
            FileId = fileId;
        }

        /// <summary>
        /// Negative ids are the temporary ones AddAuditPointPicture gives to pictures not yet
        /// uploaded.
        /// </summary>
        private bool IsTemporaryFileId(long fileId)
        {
            return fileId < 0;
        }

        public IObservable<Unit> Execute(IGMApi api, IGMCache cache)
        {
            // A temporary id has no server counterpart, so only the caches are cleaned.
            if (IsTemporaryFileId(FileId))
            {
                return RemovePictureFromCaches(cache);
            }

            // Caches are cleaned only for a value the server call emits, so a failed call leaves
            // the picture merely marked deleted, ready for rollback.
            return api.DeleteAuditPointPicture(AuditPointId, CustomerId, FileId)
                .SelectMany(RemovePictureFromCaches(cache));
        }

        public IObservable<Unit> ExecuteLocalChanges(IGMCache cache)
        {
            return cache.AuditCache.ModifyAuditPoint(CustomerId, AuditId, AuditPointId, (ap) =>
            {
                // Matching only non-deleted pictures keeps a repeated run from decrementing
                // PictureCount twice.
                var picture = ap.Pictures.FirstOrDefault(p => p.FileId == FileId && !p.IsDeleted);

                if (picture != null)
                {
                    picture.IsDeleted = true;
                    ap.PictureCount--;
                }
            })
            .Select(_ => Unit.Default);
        }

        public OperationId GetId()
        {
            return new OperationId(GetType(), CustomerId, AuditPointId, FileId);
        }

        public IObservable<Unit> RollbackLocalChanges(IGMCache cache)
        {
            return cache.AuditCache.ModifyAuditPoint(CustomerId, AuditId, AuditPointId, (ap) =>
            {
                // Restores only a picture still marked deleted, so PictureCount is incremented at
                // most once.
                var picture = ap.Pictures.FirstOrDefault(p => p.FileId == FileId && p.IsDeleted);
                if (picture != null)
                {
                    picture.IsDeleted = false;
                    ap.PictureCount++;
                }
            })
            .Select(_ => Unit.Default);
        }

        /// <summary>
        /// Picture data is deleted first, then the picture is taken out of the point's list.
        /// </summary>
        private IObservable<Unit> RemovePictureFromCaches(IGMCache cache)
        {
            return cache.AuditCache.DeleteAuditPointPictureData(CustomerId, AuditPointId, FileId)
                .SelectMany(RemovePictureFromAuditPointPictureList(cache));
        }

        private IObservable<Unit> RemovePictureFromAuditPointPictureList(IGMCache cache)
        {
            return cache.AuditCache.ModifyAuditPoint(CustomerId, AuditId, AuditPointId, (ap) =>
            {
                // Removes every entry with this FileId, marked deleted or not.
                ap.Pictures.RemoveAll(p => p.FileId == FileId);
            })
            .Select(_ => Unit.Default);
        }
    }
}
