/*
 * Keeps per-user audit data in an Akavache blob cache, together with audit point pictures, audit
 * collections and audit point task lists. Reads hand the caller's fetch delegate and a staleness
 * test to NotifyingGetAndFetchLatest. Writes store the value and then publish it on the update
 * stream inherited from CacheBase. Each Modify method runs a read-modify-write while holding a
 * one-slot semaphore for its kind of data. Keys combine the current username, the kind of data and
 * the ids, so entries for different users never share a key.
 */
using Akavache;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using IdentityModel;
using Nito.AsyncEx;
using Polly;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;

namespace Caltevia.Manager.Mobile.Cache
{
    public class AuditCache : CacheBase, IAuditCache
    {
        public AuditCache(ISchedulerProvider scheduler, IBlobCache cache, ICurrentUserProvider userProvider)
            : base(scheduler.Scheduler, cache, userProvider)
        {
            // Staleness test for the cache reads. With lastUpdated at 08:00 and an 8 hour refresh,
            // it returns true only after 16:00; at exactly 16:00 it still returns false.
            // _refreshIn is read each time the lambda runs, so declaring the field after the
            // constructor does no harm.
            _fetchPredicate = (lastUpdated) =>
            {
                if (_scheduler.Now > lastUpdated.Add(_refreshIn)) return true;

                return false;
            };
        }

        /// <summary>
        /// How old a cached value may get before the reads ask for a fresh fetch; this is not how
        /// long it is kept.
        /// </summary>
        readonly TimeSpan _refreshIn = TimeSpan.FromHours(8);
        /// <summary>
        /// Lifetime passed with every insert in this class; the reads also pass an absolute expiry
        /// of UtcNow plus this span.
        /// </summary>
        readonly TimeSpan _expiresIn = TimeSpan.FromDays(8);

        private readonly Func<DateTimeOffset, bool> _fetchPredicate;

        #region Audit

        /// <summary>
        /// Each semaphore allows one holder and covers one kind of data, so an edit to a picture
        /// never waits for an edit to an audit.
        /// </summary>
        protected readonly SemaphoreSlim _auditSemaphore = new SemaphoreSlim(1, 1);
        protected readonly SemaphoreSlim _auditPointPictureDataSemaphore = new SemaphoreSlim(1, 1);
        protected readonly SemaphoreSlim _auditCollectionSemaphore = new SemaphoreSlim(1, 1);

        public IObservable<AuditData> GetAudit(Guid customerId, long auditId)
        {
            string k = CreateKey(customerId, auditId);
            // Akavache's GetObject reports a missing key as a KeyNotFoundException;
            // GetAuditOrDefault turns that into null.
            return _cache.GetObject<AuditData>(k);
        }

        public IObservable<AuditData> FetchLatestAudit(Guid customerId, long auditId, Func<IObservable<AuditData>> fetch)
        {
            string k = CreateKey(customerId, auditId);
            // Every audit the fetch emits is stored through SetAudit. Switch drops a store still
            // in progress when the fetch emits again.
            return fetch()
                .Select(audit => SetAudit(customerId, audit))
                .Switch();
        }

        public IObservable<AuditData> GetAuditAndFetchLatest(Guid customerId, long auditId, Func<IObservable<AuditData>> fetch)
        {
            string k = CreateKey(customerId, auditId);
            // The callback publishes each value this call delivers, so update subscribers see both
            // cached and fetched audits.
            return _cache.NotifyingGetAndFetchLatest(k, fetch, _fetchPredicate, DateTimeOffset.UtcNow.Add(_expiresIn), audit => NotifyUpdate(audit));
        }

        public IObservable<AuditData> SetAudit(Guid customerGuid, AuditData audit)
        {
            var k = CreateKey(customerGuid, audit.AuditId);
            return _cache.InsertObject(k, audit, _expiresIn)
                .Select(x => audit)
                .Do(a => NotifyUpdate(a));
        }

        #region Modify audit

        public IObservable<AuditData> ModifyAudit(Guid customerId, long auditId, Action<AuditData> modification)
        {
            // Wraps a synchronous edit as a one-value observable, so it runs under the same lock
            // as the asynchronous overload.
            return ModifyAudit(customerId, auditId, audit =>
            {
                modification(audit);
                return Observable.Return(audit);
            });
        }

        public IObservable<AuditData> ModifyAuditPoint(Guid customerId, long auditId, long auditPointId, Action<AuditPoint> modification)
        {
            return ModifyAudit(customerId, auditId, audit =>
            {
                // Edits one point in place inside the cached audit; the whole audit is written
                // back afterwards.
                modification(audit.FindPoint(auditPointId));
                return Observable.Return(audit);
            });
        }

        /// <summary>
        /// Read-modify-write under _auditSemaphore, so two edits never both start from the same
        /// stored copy. The wait begins on subscription and is cancelled on disposal, so edits take
        /// the lock in subscription order.
        /// </summary>
        public IObservable<AuditData> ModifyAudit(Guid customerId, long auditId, Func<AuditData, IObservable<AuditData>> modification)
        {
            string key = CreateKey(customerId, auditId);

            // FromAsync starts the wait only when someone subscribes. Its token is cancelled if
            // the subscription is disposed while waiting.
            return Observable.FromAsync(ct => _auditSemaphore.WaitAsync(ct))
                .Select(unit => Observable.Create<AuditData>(observer =>
                {
                    // Guards the release so the semaphore is freed once, whichever of the value,
                    // error or completion handlers runs first.
                    bool released = false;
                    // There is no Catch here, so a missing audit ends in OnError; the error
                    // handler still frees the lock.
                    _cache.GetObject<AuditData>(key)
                        .SelectMany(audit => modification(audit))
                        .SelectMany(audit => _cache.InsertObject(key, audit, _expiresIn).Select(_ => audit))
                        .Subscribe(
                            x =>
                            {
                                // The lock is freed before the value goes on, so the Do further
                                // down runs NotifyUpdate with the lock already free.
                                if (!released) { released = true; _auditSemaphore.Release(); }
                                observer.OnNext(x);
                            },
                            ex =>
                            {
                                if (!released) { released = true; _auditSemaphore.Release(); }
                                observer.OnError(ex);
                            },
                            () =>
                            {
                                if (!released) { released = true; _auditSemaphore.Release(); }
                                observer.OnCompleted();
                            });

                    return Disposable.Empty;
                }))
                .Switch()
                .Do(audit => NotifyUpdate(audit));

        }

        void NotifyUpdate(AuditData audit)
        {
            // Publishes the audit first, then each group, and after each group its points. A null
            // Groups or Points list is skipped, not treated as an error.
            _updateSubject.OnNext(audit);

            audit.Groups?.ForEach(group =>
            {
                _updateSubject.OnNext(group);
                group.Points?.ForEach(point =>
                {
                    _updateSubject.OnNext(point);
                });
            });
        }

        void NotifyUpdate(AuditPointPictureData pictureData)
        {
            _updateSubject.OnNext(pictureData);
        }

        void NotifyUpdate(AuditCollection auditCollection)
        {
            _updateSubject.OnNext(auditCollection);
        }

        void NotifyUpdate(CodedObjectTaskList auditTasks)
        {
            _updateSubject.OnNext(auditTasks);
        }

        #endregion

        #endregion

        #region Keys

        /// <summary>
        /// With username u1, audit 42 and customer G, this gives "u1_AuditData_42-G".
        /// </summary>
        public string CreateKey(Guid customerGuid, long auditId)
        {
            return $"{_userProvider.Username}_AuditData_{auditId}-{customerGuid}";
        }

        public string CreateAuditCollectionKey(Guid customerId, long codedObjectId)
        {
            return $"{_userProvider.Username}_AuditCollection_{codedObjectId}-{customerId}";
        }

        public string CreateAuditPointPictureKey(Guid customerId, long auditPointId, long fileId)
        {
            // The file id is part of the key, so each picture of a point is a separate entry.
            return $"{_userProvider.Username}_AuditPointPicture_{auditPointId}-{fileId}-{customerId}";
        }

        public string CreateAuditPointTasksKey(Guid customerId, long auditPointId)
        {
            return $"{_userProvider.Username}_AuditPointTasks_{auditPointId}-{customerId}";
        }

        #endregion

        #region AuditPointPictureData

        public IObservable<AuditPointPictureData> SetAuditPointPictureData(Guid customerId, long auditPointId, AuditPointPictureData pictureData)
        {
            string k = CreateAuditPointPictureKey(customerId, auditPointId, pictureData.FileId);
            return _cache.InsertObject(k, pictureData, _expiresIn)
                .Select(x => pictureData)
                .Do(a => NotifyUpdate(a));
        }

        public IObservable<AuditPointPictureData> GetAuditPointPictureDataAndFetchLatest(Guid customerId, long auditPointId, long fileId, Func<IObservable<AuditPointPictureData>> fetch)
        {
            string k = CreateAuditPointPictureKey(customerId, auditPointId, fileId);
            return _cache.NotifyingGetAndFetchLatest(k, fetch, _fetchPredicate, DateTimeOffset.UtcNow.Add(_expiresIn), pictureData => NotifyUpdate(pictureData));
        }

        public IObservable<Unit> DeleteAuditPointPictureData(Guid customerId, long auditPointId, long fileId)
        {
            string k = CreateAuditPointPictureKey(customerId, auditPointId, fileId);
            // Invalidating removes the entry, so a later ModifyAuditPointPictureData for the same
            // key gets null and not an error.
            return _cache.InvalidateObject<AuditPointPictureData>(k);
        }

        #region Modify AuditPointPictureData

        public IObservable<AuditPointPictureData> ModifyAuditPointPictureData(Guid customerId, long auditPointId, long fileId, Action<AuditPointPictureData> modification)
        {
            return ModifyAuditPointPictureData(customerId, auditPointId, fileId, pictureData =>
            {
                modification(pictureData);
                return Observable.Return(pictureData);
            });
        }

        public IObservable<AuditPointPictureData> ModifyAuditPointPictureData(Guid customerId, long auditPointId, long fileId, Func<AuditPointPictureData, IObservable<AuditPointPictureData>> modification)
        {
            string key = CreateAuditPointPictureKey(customerId, auditPointId, fileId);

            return Observable.FromAsync(ct => _auditPointPictureDataSemaphore.WaitAsync(ct))
                .Select(unit => Observable.Create<AuditPointPictureData>(observer =>
                {
                    bool released = false;
                    // Unlike ModifyAudit, a missing picture is not an error: the modification
                    // receives null and may build a new object.
                    _cache.GetObject<AuditPointPictureData>(key)
                        .Catch<AuditPointPictureData, KeyNotFoundException>(ex =>
                        {
                            return Observable.Return((AuditPointPictureData)null);
                        })
                        .SelectMany(pictureData => modification(pictureData))
                        .SelectMany(pictureData =>
                        {
                            // A null result from the modification is passed on and nothing is
                            // stored.
                            if (pictureData == null) return Observable.Return(pictureData);

                            // When the modification changes FileId, the copy is stored under the
                            // key built from the new file id, so later lookups made with that id
                            // find it.
                            if (fileId != pictureData.FileId)
                            {
                                string newKey = CreateAuditPointPictureKey(customerId, auditPointId, pictureData.FileId);
                                return _cache.InsertObject(newKey, pictureData, _expiresIn)
                                .Select(_ => _cache.InvalidateObject<AuditPointPictureData>(key))
                                .Select(_ => pictureData);
                            }

                            return _cache.InsertObject(key, pictureData, _expiresIn).Select(_ => pictureData);
                        })
                        .Subscribe(
                            x =>
                            {
                                if (!released) { released = true; _auditPointPictureDataSemaphore.Release(); }
                                observer.OnNext(x);
                            },
                            ex =>
                            {
                                if (!released) { released = true; _auditPointPictureDataSemaphore.Release(); }
                                observer.OnError(ex);
                            },
                            () =>
                            {
                                if (!released) { released = true; _auditPointPictureDataSemaphore.Release(); }
                                observer.OnCompleted();
                            });

                    return Disposable.Empty;
                }))
                .Switch()
                .Do(pictureData => NotifyUpdate(pictureData));

        }

        #endregion

        #endregion

        #region AuditCollection

        /// <summary>
        /// The modification returns true when it changed the collection, and only then is the
        /// collection written back. It is never called when the collection is missing and
        /// IgnoreNotFound lets the missing key through as null.
        /// </summary>
        public IObservable<AuditCollection> ModifyAuditCollection(Guid customerId, long codedObjectId, Func<AuditCollection, bool> modification, NotFoundBehaviorEnum notFoundBehabior)
        {
            string key = CreateAuditCollectionKey(customerId, codedObjectId);

            return Observable.FromAsync(ct => _auditCollectionSemaphore.WaitAsync(ct))
                .Select(unit => Observable.Create<AuditCollection>(observer =>
                {
                    _cache.GetObject<AuditCollection>(key)
                        .Catch<AuditCollection, KeyNotFoundException>(ex =>
                        {
                            // IgnoreNotFound turns a missing collection into a null result; any
                            // other setting passes the KeyNotFoundException on to the subscriber.
                            if (notFoundBehabior == NotFoundBehaviorEnum.IgnoreNotFound)
                            {
                                return Observable.Return((AuditCollection)null);
                            }
                            else
                            {
                                return Observable.Throw<AuditCollection>((KeyNotFoundException)ex);
                            }
                        })
                        .Select(auditCollection =>
                        {
                            // A null collection is never passed to the modification and counts as
                            // not updated.
                            bool updated = auditCollection != null && modification(auditCollection);
                            return new UpdateInfo<AuditCollection>(auditCollection, updated);
                        })
                        .Select(auditCollectionUpdateInfo =>
                        {
                            if (auditCollectionUpdateInfo.Updated)
                            {
                                return _cache.InsertObject(key, auditCollectionUpdateInfo.Object, _expiresIn).Select(_ => auditCollectionUpdateInfo.Object);
                            }
                            else
                            {
                                return Observable.Return(auditCollectionUpdateInfo.Object);
                            }
                        })
                        .Switch()
                        .Subscribe(
                            x =>
                            {
                                // The inner sequence yields one value (the insert or the Return),
                                // so this handler frees the lock once before passing the value on.
                                _auditCollectionSemaphore.Release();
                                observer.OnNext(x);
                            },
                            ex =>
                            {
                                _auditCollectionSemaphore.Release();
                                observer.OnError(ex);
                            },
                            () => { observer.OnCompleted(); });

                    return Disposable.Empty;
                }))
                .Switch()
                .Do(audit => NotifyUpdate(audit));

        }

        #endregion

        #region AuditPointTasks

        public IObservable<CodedObjectTaskList> SetAuditPointTasks(Guid customerGuid, long auditPointId, CodedObjectTaskList tasks)
        {
            var k = CreateAuditPointTasksKey(customerGuid, auditPointId);
            return _cache.InsertObject(k, tasks, _expiresIn)
                .Select(x => tasks)
                .Do(a => NotifyUpdate(a));
        }

        public IObservable<CodedObjectTaskList> FetchAuditPointTasks(Guid customerId, long auditPointId, Func<IObservable<CodedObjectTaskList>> fetch)
        {
            string k = CreateAuditPointTasksKey(customerId, auditPointId);
            // Same shape as FetchLatestAudit: each fetched list is stored and published through
            // SetAuditPointTasks.
            return fetch()
                .Select(tasks => SetAuditPointTasks(customerId, auditPointId, tasks))
                .Switch();
        }

        public IObservable<CodedObjectTaskList> GetAuditPointTasksAndFetchLatest(Guid customerId, long auditPointId, Func<IObservable<CodedObjectTaskList>> fetch)
        {
            string k = CreateAuditPointTasksKey(customerId, auditPointId);
            return _cache.NotifyingGetAndFetchLatest(k, fetch, _fetchPredicate, DateTimeOffset.UtcNow.Add(_expiresIn), tasks => NotifyUpdate(tasks));
        }
        #endregion
        /// <summary>
        /// Pairs a collection with the modification's answer, so the next step can choose between
        /// writing it back and returning it unchanged.
        /// </summary>
        class UpdateInfo<T>
        {
            public UpdateInfo(T obj, bool flush)
            {
                Object = obj;
                Updated = flush;
            }

            public T Object { get; set; }
            public bool Updated { get; set; }
        }
    }
}
