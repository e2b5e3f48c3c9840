/*
 * Sits between the app and the server for every piece of customer data: reads go through an object
 * cache keyed by customer and object, and writes go through Operation objects. A read either takes
 * the cache's GetAndBackgroundRefresh or its FetchLatest path, depending on a refresh flag. Either
 * way the API call is handed over as a factory, so the cache decides when the server is contacted.
 * When the connection state is Online, a write runs against the server at once. Otherwise it is
 * applied to the cache and its delayed action is appended to a queue persisted under one cache
 * key. ExecutePendingOfflineUpdates later replays that queue, rolling back failed actions,
 * re-queuing retryable ones and notifying a listener, while two static semaphores keep replays and
 * queue edits from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Operations;
using Caltevia.Manager.Mobile.Operations.KPP;
using Caltevia.Manager.Mobile.Operations.KMP;
using Caltevia.Manager.Mobile.Operations.KSP;
using Caltevia.Manager.Mobile.Operations.LAP;
using Caltevia.Manager.Mobile.Operations.PJP;
using Caltevia.Manager.Mobile.Operations.PPP;
using Caltevia.Manager.Model.RestModel.Common;
using Newtonsoft.Json;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.Services
{
    public class LocalRepository : ILocalRepositoryOperationsAdmin
    {
        /// <summary>
        /// Server client used by every read factory, every direct pass-through call and every
        /// online or replayed operation.
        /// </summary>
        private readonly GMApiClient api;
        /// <summary>
        /// Holds all cached read models and also the persisted list of delayed offline actions.
        /// </summary>
        private readonly ObjectCache cache;
        private readonly ICurrentUserProvider currentUserProvider;
        private readonly IConnectionStatusProvider connectionStatusProvider;
        private readonly IUserNotifier userNotifier;
        private readonly ILocalization localization;
        /// <summary>
        /// Computed once in the constructor; every read and write of the delayed action list goes
        /// through this key, so all queue methods see the same stored list.
        /// </summary>
        private readonly string ActionQueueCacheKey;
        /// <summary>
        /// Static, so it is shared by every instance in the process: only one replay of the offline
        /// queue runs at a time, and later callers wait their turn.
        /// </summary>
        private static readonly SemaphoreSlim offlineUpdatesSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Static lock around the read, change and write of the stored action list, taken by
        /// EnqueueDelayedRepositoryAction and by the replay's final save.
        /// </summary>
        private static readonly SemaphoreSlim enqueueSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// May be null; the replay calls it with ?. and skips the notification in that case.
        /// </summary>
        private IOfflineOperationListener offlineOperationListener;

        public LocalRepository(
            GMApiClient api, 
            ObjectCache cache, 
            ICurrentUserProvider currentUserProvider, 
            IConnectionStatusProvider connectionStatusProvider, 
            IUserNotifier userNotifier,
            ILocalization localization,
            IOfflineOperationListener offlineOperationListener)
        {
            this.api = api;
            this.cache = cache;
            this.currentUserProvider = currentUserProvider;
            this.connectionStatusProvider = connectionStatusProvider;
            this.userNotifier = userNotifier;
            this.localization = localization;
            // The queue key comes from the cache itself, so it is fixed for the lifetime of this
            // repository.
            this.ActionQueueCacheKey = cache.CreateKeyForDelayedRepositoryActionQueue();
            this.offlineOperationListener = offlineOperationListener;
        }

        #region Generic

        /// <summary>
        /// With refresh false the cached portfolios are served through GetAndBackgroundRefresh;
        /// with refresh true FetchLatest is used. Internal callers such as SetCodedObjectNames
        /// always take the non-refresh path.
        /// </summary>
        public Task<FavoritePortfolios> GetFavoritePortfolios(bool refresh = false)
        {
            var cacheKey = cache.CreateKeyForFavoritePortfolios();
            if (!refresh)
            {
                return cache.GetAndBackgroundRefresh(cacheKey, api.GetFavoritePortfolios);
            }
            else
            {
                return cache.FetchLatest(cacheKey, api.GetFavoritePortfolios);
            }
        }

        /// <summary>
        /// Uses the non-refresh favorites, so the lookup runs against whatever the cache returns;
        /// callers in this class treat FindCodedObject's result as possibly null.
        /// </summary>
        public async Task<CodedObject> FindFirstCodedObject(Guid customerId, long codedObjectId)
        {
            var favorites = await GetFavoritePortfolios();
            return favorites.FindCodedObject(customerId, codedObjectId);
        }

        #endregion

        #region GetTasks
        /// <summary>
        /// Loads tasks for several objects in two phases: cached lists first, then one server call
        /// per object that missed. Progress counts objects across both phases. For example, 5 ids
        /// with 3 cached report 1, 2, 3 during the cache phase and 4, 5 from the server. With
        /// refresh true, every id goes straight to the download queue and progress starts at 0.
        /// Result tasks are cached hits first, then downloads, not the input order. A duplicated id
        /// is loaded twice.
        /// </summary>
        public async Task<CodedObjectTaskList> GetCodedObjectTasks(
            CancellationToken ct,
            Guid customerId, 
            bool refresh = false, 
            Action<int> progressCallback = null,
            params long[] forCodedObjects)
        {
            var result = new CodedObjectTaskList();

            var downloadQueue = new List<long>();
            int progress = 0;
            if (!refresh)
            {
                progress += await LoadMultipleCodedObjectTasksFromCache(
                    ct, 
                    forCodedObjects, 
                    result.Tasks, 
                    downloadQueue, 
                    customerId, 
                    progressCallback, 
                    0);
            }
            else
            {
                // On a refresh the cache is skipped entirely, so every requested id is fetched and
                // re-cached.
                downloadQueue.AddRange(forCodedObjects);
            }

            if (downloadQueue.Count > 0)
            {
                // Starts from the count reached in the cache phase, so the callback keeps rising
                // instead of restarting at 1.
                await LoadMultipleCodedObjectTasksFromServer(ct, downloadQueue, customerId, result.Tasks, progressCallback, progress);
            }

            return result;
        }

        /// <summary>
        /// Single-object variant: the cache is read even when refresh is true, but its result is
        /// then replaced by a server load. It passes CancellationToken.None, so this load cannot be
        /// cancelled.
        /// </summary>
        public async Task<CodedObjectTaskList> GetCodedObjectTasks(Guid customerId, long codedObjectId, bool refresh = false)
        {
            CodedObjectTaskList list = await LoadTasksFromCache(customerId, codedObjectId);

            if (list == null || refresh)
            {
                list = await LoadTasksFromServer(CancellationToken.None, customerId, codedObjectId);
            }

            return list;
        }

        /// <summary>
        /// Returns null when nothing is stored under the object's task-list key; callers use that
        /// null to decide on a server load.
        /// </summary>
        private async Task<CodedObjectTaskList> LoadTasksFromCache(Guid customerId, long codedObjectId)
        {
            string cacheKey = cache.CreateKeyForCodedObjectTaskList(codedObjectId, customerId);
            var list = await cache.GetObjectOrDefault<CodedObjectTaskList>(cacheKey);
            return list;
        }

        /// <summary>
        /// Adds each cached list's tasks to the shared list and each miss to downloadQueue, in
        /// input order. It returns startProgress plus the number of cache hits. Cancellation is
        /// checked before each object, so a cancel can leave tasks partly filled.
        /// </summary>
        private async Task<int> LoadMultipleCodedObjectTasksFromCache(
            CancellationToken ct, 
            long[] forCodedObjects, 
            List<CodedObjectTask> tasks, 
            List<long> downloadQueue, 
            Guid customerId,
            Action<int> progressCallback = null,
            int startProgress = 0)
        {
            int loaded = startProgress;
            CodedObjectTaskList taskList;
            foreach (var codedObject in forCodedObjects)
            {
                ct.ThrowIfCancellationRequested();

                taskList = await LoadTasksFromCache(customerId, codedObject);
                if (taskList != null)
                {
                    tasks.AddRange(taskList.Tasks);
                    // Progress is only reported for hits; misses are reported later by the server
                    // phase.
                    progressCallback?.Invoke(++loaded);
                }
                else
                {
                    downloadQueue.Add(codedObject);
                }
            }
            return loaded;
        }

        /// <summary>
        /// Loads each queued object in turn and appends its tasks. There is no own cancellation
        /// check; a cancel surfaces as the exception thrown inside LoadTasksFromServer. Any
        /// exception propagates and leaves earlier objects' tasks already added.
        /// </summary>
        private async Task<int> LoadMultipleCodedObjectTasksFromServer(
            CancellationToken ct,
            List<long> downloadQueue, 
            Guid customerId, 
            List<CodedObjectTask> tasks, 
            Action<int> progressCallback = null,
            int startProgress = 0)
        {
            int loaded = startProgress;
            foreach(long codedObject in downloadQueue)
            {
                CodedObjectTaskList taskList = await LoadTasksFromServer(ct, customerId, codedObject);
                tasks.AddRange(taskList.Tasks);
                progressCallback?.Invoke(++loaded);
            }
            return loaded;
        }

        /// <summary>
        /// The server answer for one object can also contain tasks of other objects. The full
        /// answer is stored under the requested object's key, and the other tasks are grouped by
        /// ObjectId and stored stale under their own keys. For example, fetching object 10 and
        /// getting tasks for 10, 11, 11 and 12 stores all four under key 10, two under key 11 and
        /// one under key 12.
        /// </summary>
        private async Task<CodedObjectTaskList> LoadTasksFromServer(CancellationToken ct, Guid customerId, long codedObjectId)
        {
            CodedObjectTaskList tasks = await api.GetObjectTasks(ct, new long[] { codedObjectId }, customerId);

            // Names are filled before caching, so later cache reads already carry them.
            await SetCodedObjectNames(tasks);

            // Checked after the fetch and naming but before any cache write, so a cancelled load
            // stores nothing.
            ct.ThrowIfCancellationRequested();

            string cacheKey = cache.CreateKeyForCodedObjectTaskList(codedObjectId, customerId);
            await cache.InsertObject(cacheKey, tasks);

            // ToDictionary keys each grouping by object id; the requested object's own tasks are
            // excluded because they are already cached above.
            var grouppedTasks = tasks.Tasks.Where(cot => cot.ObjectId != codedObjectId).GroupBy(cot => cot.ObjectId).ToDictionary(gr => gr.Key);
            foreach (var t in grouppedTasks)
            {
                string childObjectCacheKey = cache.CreateKeyForCodedObjectTaskList(t.Key, customerId);
                var childObjectTasks = t.Value.ToList();
                var codedObjectTaskList = new CodedObjectTaskList { Tasks = childObjectTasks };
                await SetCodedObjectNames(codedObjectTaskList);
                // Child lists are inserted as stale rather than fresh.
                await cache.InsertStaleObject(childObjectCacheKey, codedObjectTaskList);
                // A cancel here stops after the current child, leaving earlier children already
                // cached.
                ct.ThrowIfCancellationRequested();
            }

            return tasks;
        }

        /// <summary>
        /// Mutates the given list in place: a task with a null or empty CodedObject gets the name
        /// of the matching favorite object. A task with no match is left with a null name, and
        /// tasks that already have a name are not touched.
        /// </summary>
        private async Task SetCodedObjectNames(CodedObjectTaskList tasklist)
        {
            var favorites = await GetFavoritePortfolios();

            foreach (var task in tasklist.Tasks)
            {
                if (String.IsNullOrEmpty(task.CodedObject))
                    task.CodedObject = favorites.FindCodedObject(task.CustomerId, task.ObjectId)?.Name;
            }
        }
        #endregion

        /// <summary>
        /// Both branches use the same factory, which fetches the user's own tasks and fills missing
        /// object names before the cache stores them. Only the cache method differs with
        /// forceRefresh.
        /// </summary>
        public Task<CodedObjectTaskList> GetOwnTasks(bool forceRefresh = false)
        {
            string cacheKey = cache.CreateKeyForOwnTasks();
            if (!forceRefresh)
            {
                return cache.GetAndBackgroundRefresh(cacheKey,
                    async () =>
                    {
                        var tasks = await api.GetOwnTasks();
                        await this.SetCodedObjectNames(tasks);
                        return tasks;
                    });
            }
            else
            {
                return cache.FetchLatest(cacheKey,
                    async () =>
                    {
                        var tasks = await api.GetOwnTasks();
                        await this.SetCodedObjectNames(tasks);
                        return tasks;
                    });
            }
        }

        /// <summary>
        /// Unlike most getters here, refresh has no default, so every caller chooses the cache path
        /// explicitly.
        /// </summary>
        public Task<EnergyMeterList> GetEnergyMeters(long codedObjectId, Guid customerId, bool refresh)
        {
            string cacheKey = cache.CreateKeyForEnergyMeterList(codedObjectId, customerId);

            if (!refresh)
            {
                return cache.GetAndBackgroundRefresh(cacheKey, 
                    () => api.GetEnergyMeters(codedObjectId, customerId));
            }
            else
            {
                return cache.FetchLatest(cacheKey,
                    () => api.GetEnergyMeters(codedObjectId, customerId));
            }
        }

        /// <summary>
        /// There is no forced-refresh variant; this always goes through GetAndBackgroundRefresh.
        /// </summary>
        public Task<MeterReadingDatesByCodedObjectId> GetOldestMeterReadingDatesInHierarchy(long portfolioId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForOldestMeterReadingDatesInHierarchy(portfolioId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetOldestMeterReadingDatesInHierarchy(portfolioId, customerId));
        }

        public Task<MaintenanceNoteCreationOptions> GetMaintenanceNoteCreationOptions(long codedObjectId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForMaintenanceNoteCreationOptions(codedObjectId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetMaintenanceNoteCreationOptions(codedObjectId, customerId));
        }

        /// <summary>
        /// codedObjectId only takes part in the cache key; the server call itself uses taskId and
        /// customerId.
        /// </summary>
        public async Task<MaintenanceNote> GetMaintenanceNote(
            long taskId,
            long codedObjectId,
            Guid customerId)
        {
            var noteCacheKey = cache.CreateKeyForMaintenanceNote(codedObjectId, customerId, taskId);

            //There could be a stronger check for availability, but there aren't cases where it would actually be needed right now.
            MaintenanceNote note = await cache.GetAndBackgroundRefresh(noteCacheKey,
                () => { return api.GetMaintenanceNote(taskId, customerId); });

            return note;
        }

        /// <summary>
        /// Bypasses the cache, so every call goes to the server.
        /// </summary>
        public Task<byte[]> GetMaintenanceNoteFileContent(long noteId, Guid customerId, long documentId, long fileId)
        {
            return api.GetMaintenanceNoteDocumentFile(noteId, documentId, fileId, customerId);
        }

        /// <summary>
        /// Returns the cache's task directly; the server call gets codedObjectId as well as the ids
        /// used for the key.
        /// </summary>
        public Task<MaintenanceTask> GetMaintenanceTask(
            long taskId,
            long codedObjectId,
            Guid customerId)
        {
            var taskCacheKey = cache.CreateKeyForMaintenanceTask(codedObjectId, customerId, taskId);

            Task<MaintenanceTask> task = cache.GetAndBackgroundRefresh(taskCacheKey,
                () => api.GetMaintenanceTask(taskId, customerId, codedObjectId));

            return task;
        }

        /// <summary>
        /// Settings are loaded first because the request's visibility flags and cost center are
        /// derived from them. Both come from the cache path, so they may be older values.
        /// </summary>
        public async Task<ServiceRequest> GetServiceRequest(
            long id,
            long codedObjectId,
            Guid customerId)
        {
            var settings = await GetServiceRequestSettings(codedObjectId, customerId);

            var requestCacheKey = cache.CreateKeyForServiceRequest(codedObjectId, customerId, id);

            //There could be a stronger check for availability, but there aren't cases where it would actually be needed right now.
            ServiceRequest request = await cache.GetAndBackgroundRefresh(requestCacheKey,
                () => { return api.GetServiceRequest(id, customerId); });

            ServiceRequest result = request;
            // The four visibility flags are assigned on every call from the current settings,
            // overriding whatever the returned request object carried.
            result.AdviceTypeVisible = settings.AdviceTypeEnabled;
            result.ServiceAreaVisible = settings.ServiceAreaEnabled;
            result.UrgencyVisible = settings.UrgencyEnabled;
            result.CostCenterVisible = settings.CostCenterEnabled;
            // For example, CreatorCostCenterId 7 with a settings entry of id 7 sets CostCenter to
            // that entry. If no entry has id 7, or the id is null, CostCenter is left as it came
            // back.
            if (result.CreatorCostCenterId.HasValue && settings.CostCenters.Any(cc => cc.Id == result.CreatorCostCenterId))
            {
                result.CostCenter = settings.CostCenters.First(cc => cc.Id == result.CreatorCostCenterId);
            }

            return result;
        }

        /// <summary>
        /// Bypasses the cache and fetches the file from the server on every call.
        /// </summary>
        public Task<byte[]> GetServiceRequestFileContent(long serviceRequestId, Guid customerId, long documentId, long fileId)
        {
            return api.GetServiceRequestDocumentFile(serviceRequestId, documentId, fileId, customerId);
        }

        public Task<ServiceRequestSettings> GetServiceRequestSettings(long codedObjectId, Guid customerId)
        {
            var settingsCacheKey = cache.CreateKeyForServiceRequestSettings(codedObjectId, customerId);

            return cache.GetAndBackgroundRefresh(settingsCacheKey,
                () => api.GetServiceRequestSettings(codedObjectId, customerId));
        }

        /// <summary>
        /// forceRefresh picks FetchLatest over GetAndBackgroundRefresh, as in the other getters.
        /// </summary>
        public Task<PortfolioServiceRequestCounts> GetOpenServiceRequestCount(long portfolioId, Guid customerId, bool forceRefresh = false)
        {
            var cacheKey = cache.CreateKeyForOpenServiceRequestCount(portfolioId, customerId);
            if (!forceRefresh)
            {
                return cache.GetAndBackgroundRefresh(cacheKey,
                    () => api.GetOpenServiceRequestCount(portfolioId, customerId));
            }
            else
            {
                return cache.FetchLatest(cacheKey,
                    () => api.GetOpenServiceRequestCount(portfolioId, customerId));
            }
        }

        /// <summary>
        /// Used as a cache factory: it starts from the stored collection, or an empty one, and
        /// replaces only the audits for the given status. Audits fetched earlier for other statuses
        /// are kept. It writes nothing itself; storing is left to the cache method that calls it.
        /// </summary>
        private async Task<AuditCollection> UpdateAuditsFromApi(long codedObjectId, Guid customerId, TaskStatus status)
        {
            string cacheKey = cache.CreateKeyForAuditCollection(codedObjectId, customerId);
            var  auditCollection = await cache.GetObjectOrDefault<AuditCollection>(cacheKey);
            auditCollection = auditCollection ?? new AuditCollection();
            var audits = await api.GetAudits(codedObjectId, customerId, status);
            auditCollection.SetAudits(status, audits);
            return auditCollection;
        }

        /// <summary>
        /// A null status throws InvalidOperationException at status.Value. The first request for a
        /// status that the cached collection has never fetched is forced onto FetchLatest, so it
        /// waits for the server instead of returning a collection without that status.
        /// </summary>
        public async Task<AuditCollection> GetAudits(long codedObjectId, Guid customerId, TaskStatus? status, bool refresh = false)
        {
            string cacheKey = cache.CreateKeyForAuditCollection(codedObjectId, customerId);
            AuditCollection cachedCollection = await cache.GetObjectOrDefault<AuditCollection>(cacheKey);
            cachedCollection = cachedCollection ?? new AuditCollection();
            if (!cachedCollection.IsFetched(status.Value))
            {
                //Needed query type hasn't been cached yet, must refresh
                refresh = true;
            }
            AuditCollection auditCollection;
            if (refresh)
            {
                auditCollection = await cache.FetchLatest(cacheKey,
                        () => this.UpdateAuditsFromApi(codedObjectId, customerId, status.Value));
            }
            else
            {
                auditCollection = await cache.GetAndBackgroundRefresh(cacheKey,
                        () => this.UpdateAuditsFromApi(codedObjectId, customerId, status.Value));
            }
            return auditCollection;
        }

        /// <summary>
        /// Cache-only read: never contacts the server and returns an empty collection when nothing
        /// is stored.
        /// </summary>
        public async Task<AuditCollection> GetAuditsFromCache(long codedObjectId, Guid customerId, TaskStatus? status)
        {
            string cacheKey = cache.CreateKeyForAuditCollection(codedObjectId, customerId);
            AuditCollection cachedCollection = await cache.GetObjectOrDefault<AuditCollection>(cacheKey);
            cachedCollection = cachedCollection ?? new AuditCollection();
            return cachedCollection;
        }

        /// <summary>
        /// Looks up the task in the object's cached task list first, then in the cached own-task
        /// list. It returns null if neither holds it and never calls the server.
        /// </summary>
        public async Task<CodedObjectTask> FindCodedObjectTask(long id, long codedObjectId, Guid customerId)
        {
            string taskCacheKey = cache.CreateKeyForCodedObjectTaskList(codedObjectId, customerId);
            var cachedTasks = await cache.GetObjectOrDefault<CodedObjectTaskList>(taskCacheKey);
            CodedObjectTask result = cachedTasks?.FindTask(customerId, codedObjectId, id);
            if (result != null)
            {
                return result;
            }

            var ownCacheKey = cache.CreateKeyForOwnTasks();
            var cachedOwnTasks = await cache.GetObjectOrDefault<CodedObjectTaskList>(ownCacheKey);
            result = cachedOwnTasks?.FindTask(customerId, codedObjectId, id);
            return result;
        }

        /// <summary>
        /// After fetching an audit's data, it also brings the cached audit list into line. The list
        /// is rewritten only when the listed audit exists and its status differs. For example, a
        /// list entry still marked with an older status than the fetched data gets the new status
        /// and the collection is saved again.
        /// </summary>
        private async Task<AuditData> GetAuditDataFromApi(long codedObjectId, long auditId, Guid customerId)
        {
            var auditData = await api.GetAuditData(auditId, customerId);
            if (auditData != null)
            {
                string cacheKey = cache.CreateKeyForAuditCollection(codedObjectId, customerId);
                var cachedCollection = await cache.GetObjectOrDefault<AuditCollection>(cacheKey);
                var listAudit = cachedCollection?.FindAudit(auditId); // Refresh status in collection cache to match.
                if (listAudit != null && listAudit.Status != auditData.Status)
                {
                    listAudit.Status = auditData.Status;
                    await cache.InsertObject(cacheKey, cachedCollection);
                }
            }
            return auditData;
        }

        /// <summary>
        /// Settings come from the cache path, then Auditor is replaced on every call with the
        /// current user's identity. The user info comes from a direct API call. When that returns
        /// null, the Auditor already on the settings object is left in place.
        /// </summary>
        public async Task<AuditSettings> GetAuditSettings(long codedObjectId, Guid customerId)
        {
            string cacheKey = cache.CreateKeyForAuditSettings(codedObjectId, customerId);
            AuditSettings settings;
            settings = await cache.GetAndBackgroundRefresh(cacheKey,
                    () => this.api.GetAuditSettings(codedObjectId, customerId));

            //Get the user's own data as an auditor. The user data is stored in the customer's hierarchy.
            //We need to find the user data for the relevant customer.
            var userInfo = await GetUserInfo(customerId);
            if (userInfo != null)
            {
                settings.Auditor = new Auditor
                {
                    UserGuid = userInfo.UserGuid,
                    FirstName = userInfo.FirstName,
                    LastName = userInfo.LastName
                };
            }

            return settings;
        }

        /// <summary>
        /// Keyed by customer only, so all objects of one customer share these settings.
        /// </summary>
        public Task<LongTermPlanSettings> GetLongTermPlanSettings(Guid customerId)
        {
            string cacheKey = cache.CreateKeyForLongTermPlanSettings(customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => this.api.GetLongTermPlanSettings(customerId));
        }

        public Task<ActionCollection> GetActions(long codedObjectId, Guid customerId, bool refresh = false)
        {
            string cacheKey = cache.CreateKeyForActionCollection(codedObjectId, customerId);

            if (!refresh)
            {
                return cache.GetAndBackgroundRefresh(cacheKey,
                    () => this.api.GetActions(codedObjectId, customerId));
            }
            else
            {
                return cache.FetchLatest(cacheKey,
                    () => this.api.GetActions(codedObjectId, customerId));
            }
        }

        /// <summary>
        /// Marks the details, attachments, participants and approval status of every action in the
        /// cached collection as stale; the collection entry itself is left as it is. It does
        /// nothing when no collection is cached.
        /// </summary>
        public async Task InvalidateActionCollection(long codedObjectId, Guid customerId)
        {
            string cacheKey = cache.CreateKeyForActionCollection(codedObjectId, customerId);
            var cachedCollection = await cache.GetObjectOrDefault<ActionCollection>(cacheKey);
            if (cachedCollection != null)
            {               
                foreach (var action in cachedCollection.Actions)
                {
                    await this.InvalidateActionDetails(action.Id, customerId);
                }
            }
        }

        /// <summary>
        /// These four keys are exactly the ones the GetAction* methods below read, so each of them
        /// sees a stale entry next time.
        /// </summary>
        public async Task InvalidateActionDetails(long actionId, Guid customerId)
        {
            string actionKey = cache.CreateKeyForAction(actionId, customerId);
            await this.MarkAsStale<KPPActionDetails>(actionKey);
            string attachmentKey = cache.CreateKeyForActionAttachments(actionId, customerId);
            await this.MarkAsStale<ActionDocumentCollection>(attachmentKey);
            string participantKey = cache.CreateKeyForActionAnswers(actionId, customerId);
            await this.MarkAsStale<ActionParticipantCollection>(participantKey);
            string statusKey = cache.CreateKeyForActionStatus(actionId, customerId);
            await this.MarkAsStale<ActionUserApproveStatus>(statusKey);
        }

        /// <summary>
        /// Re-inserts an existing entry with InsertStaleObject; a key with nothing cached stays
        /// empty rather than gaining a stale placeholder.
        /// </summary>
        private async Task MarkAsStale<T>(string key) where T : Cacheable
        {
            var obj = await cache.GetObjectOrDefault<T>(key);
            if (obj == null)
            {
                return;
            }
            await cache.InsertStaleObject(key, obj);
        }

        /// <summary>
        /// Same refresh switch as the other getters; the key matches the one
        /// InvalidateActionDetails marks stale.
        /// </summary>
        public Task<KPPActionDetails> GetActionDetails(long actionId, Guid customerId, bool refresh = false)
        {
            string cacheKey = cache.CreateKeyForAction(actionId, customerId);

            if (!refresh)
            {
                return cache.GetAndBackgroundRefresh(cacheKey,
                    () => this.api.GetActionDetails(actionId, customerId));
            }
            else
            {
                return cache.FetchLatest(cacheKey,
                    () => this.api.GetActionDetails(actionId, customerId));
            }
        }

        public Task<ActionDocumentCollection> GetActionAttachments(long actionId, Guid customerId, bool refresh = false)
        {
            string attachmentCacheKey = cache.CreateKeyForActionAttachments(actionId, customerId);
            if (!refresh)
            {
                return cache.GetAndBackgroundRefresh(attachmentCacheKey, 
                    () => this.api.GetActionDocuments(actionId, customerId));
            }
            else
            {
                return cache.FetchLatest(attachmentCacheKey, 
                    () => this.api.GetActionDocuments(actionId, customerId));
            }
        }

        /// <summary>
        /// File contents skip the cache and are fetched from the server on every call.
        /// </summary>
        public Task<KPPDocumentFileContents> GetActionAttachment(long id, Guid customerId, long documentId, long fileId)
        {
            return api.GetActionAttachedFile(id, customerId, documentId, fileId);
        }

        /// <summary>
        /// Cached under the action-answers key, the same key InvalidateActionDetails marks stale as
        /// participants.
        /// </summary>
        public Task<ActionParticipantCollection> GetActionAdvocators(long id, Guid customerId, bool refresh = false)
        {
            string answersCacheKey = cache.CreateKeyForActionAnswers(id, customerId);
            if (!refresh)
            {
                return cache.GetAndBackgroundRefresh(answersCacheKey,
                    () => this.api.GetActionParticipants(id, customerId));
            }
            else
            {
                return cache.FetchLatest(answersCacheKey,
                    () => this.api.GetActionParticipants(id, customerId));
            }
        }

        /// <summary>
        /// The status is per action and customer in the cache key; the API call returns the current
        /// user's approval status.
        /// </summary>
        public Task<ActionUserApproveStatus> GetActionStatusForCurrentUser(long id, Guid customerId, bool refresh = false)
        {
            string statusCacheKey = cache.CreateKeyForActionStatus(id, customerId);
            if (!refresh)
            {
                return cache.GetAndBackgroundRefresh(statusCacheKey,
                    () => this.api.GetUserApproveStatus(id, customerId));
            }
            else
            {
                return cache.FetchLatest(statusCacheKey,
                    () => this.api.GetUserApproveStatus(id, customerId));
            }
        }

        /// <summary>
        /// The summary getters from here on have no refresh flag and always use
        /// GetAndBackgroundRefresh, each with its own key for the object or portfolio level.
        /// </summary>
        public Task<ServiceRequestSummary> GetServiceRequestObjectSummary(long codedObjectId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForServiceRequestObjectSummary(codedObjectId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetServiceRequestObjectSummary(codedObjectId, customerId));
        }

        public Task<ServiceRequestSummary> GetServiceRequestPortfolioSummary(long portfolioId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForServiceRequestPortfolioSummary(portfolioId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetServiceRequestPortfolioSummary(portfolioId, customerId));
        }

        public Task<MaintenanceNoteSummary> GetMaintenanceNoteObjectSummary(long codedObjectId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForMaintenanceNoteObjectSummary(codedObjectId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetMaintenanceNoteObjectSummary(codedObjectId, customerId));
        }

        public Task<MaintenanceNoteSummary> GetMaintenanceNotePortfolioSummary(long portfolioId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForMaintenanceNotePortfolioSummary(portfolioId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetMaintenanceNotePortfolioSummary(portfolioId, customerId));
        }

        public Task<MaintenanceTaskSummary> GetMaintenanceTaskObjectSummary(long codedObjectId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForMaintenanceTaskObjectSummary(codedObjectId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetMaintenanceTaskObjectSummary(codedObjectId, customerId));
        }

        public Task<MaintenanceTaskSummary> GetMaintenanceTaskPortfolioSummary(long portfolioId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForMaintenanceTaskPortfolioSummary(portfolioId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetMaintenanceTaskPortfolioSummary(portfolioId, customerId));
        }

        public Task<LongTermPlanningCostSummary> GetLongTermPlanningCostObjectSummary(long codedObjectId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForLongTermPlanningObjectSummary(codedObjectId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetLongTermPlanningCostObjectSummary(codedObjectId, customerId));
        }

        public Task<LongTermPlanningCostSummary> GetLongTermPlanningCostPortfolioSummary(long portfolioId, Guid customerId)
        {
            var cacheKey = cache.CreateKeyForLongTermPlanningPortfolioSummary(portfolioId, customerId);
            return cache.GetAndBackgroundRefresh(cacheKey,
                () => api.GetLongTermPlanningCostPortfolioSummary(portfolioId, customerId));
        }

        /// <summary>
        /// Keyed without any customer, so one cached version entry serves every customer.
        /// </summary>
        public Task<MobileVersion> GetMobileVersion(bool refresh = false)
        {
            var key = cache.CreateKeyForLatestMobileVersion();
            if (!refresh)
            {
                return cache.GetAndBackgroundRefresh(key, () => api.GetMobileVersion());
            }
            else
            {
                return cache.FetchLatest(key, () => api.GetMobileVersion());
            }
        }


        /// <summary>
        /// Removes the notification list from the cache only; no server call is made.
        /// </summary>
        public async Task DeleteAllNotifications()
        {
            string cacheKey = cache.CreateKeyForNotificationList();
            await cache.DeleteObject(cacheKey);
        }

        /// <summary>
        /// Every cached notification gets a new ReadAt, including ones already read, and
        /// DateTime.UtcNow is read per item. It does nothing when no list is cached.
        /// </summary>
        public async Task MarkAllNotificationsAsRead()
        {
            string cacheKey = cache.CreateKeyForNotificationList();
            var cachedNotifications = await cache.GetObjectOrDefault<NotificationList>(cacheKey);
            if (cachedNotifications == null)
            {
                return;
            }
            foreach (var n in cachedNotifications.Notifications)
            {
                n.ReadAt = DateTime.UtcNow;
            }
            await cache.InsertObject(cacheKey, cachedNotifications);
        }

        public async Task<int> GetUnreadNotificationCount()
        {
            string cacheKey = cache.CreateKeyForNotificationList();
            var cachedNotifications = await cache.GetObjectOrDefault<NotificationList>(cacheKey);
            // Returns 0 when no list is cached or its Notifications is null; otherwise it counts
            // entries without ReadAt.
            return cachedNotifications?.Notifications?.Where(n => !n.ReadAt.HasValue).Count() ?? 0;
        }

        public async Task MarkNotificationAsRead(Guid id)
        {
            string cacheKey = cache.CreateKeyForNotificationList();
            // The update lambda returns false when no notification has the id and true after
            // stamping ReadAt; that result is handed back to UpdateCachedObject.
            await cache.UpdateCachedObject<NotificationList>(cacheKey, list =>
            {
                var notification = list.Notifications?.FirstOrDefault(n => n.Id == id);
                if (notification == null)
                {
                    return false;
                }
                notification.ReadAt = DateTime.UtcNow;
                return true;
            });
        }

        public async Task<IEnumerable<GMNotification>> GetNotifications(Func<GMNotification, bool> filter)
        {
            string key = cache.CreateKeyForNotificationList();
            var notifications = await cache.GetObjectOrDefault<NotificationList>(key);
            // Where is lazy, so the filter runs when the caller enumerates the result, not inside
            // this method. It returns an empty sequence when no list is cached.
            return notifications?.Notifications.Where(filter) ?? Enumerable.Empty<GMNotification>();
        }

        public async Task<List<GMNotification>> GetNotifications()
        {
            string key = cache.CreateKeyForNotificationList();
            var notifications = await cache.GetObjectOrDefault<NotificationList>(key);
            // Returns the cached list itself, or a fresh empty list when none is stored.
            return notifications?.Notifications ?? new List<GMNotification>();
        }

        public async Task SaveNotification(GMNotification notification)
        {
            string key = cache.CreateKeyForNotificationList();
            var notifications = await cache.GetObjectOrDefault<NotificationList>(key) ?? new NotificationList();
            // Notifications are unique by Id: a duplicate is ignored and nothing is written to the
            // cache.
            if (!notifications.Notifications.Any(n => n.Id == notification.Id))
            {
                notifications.Notifications.Add(notification);
                await cache.InsertObject(key, notifications);
            }
        }

        #region MeManager WebApi

        /// <summary>
        /// The methods in this region go straight to the server with no caching.
        /// </summary>
        public Task<IList<Customer>> GetCustomers()
        {
            return api.GetCustomers();
        }

        /// <summary>
        /// Read, enqueue and write are three cache steps, so enqueues, and a replay's save of what
        /// is left, run one at a time, and two at the same moment are both kept, in order.
        /// </summary>
        private async Task EnqueueDelayedRepositoryAction(DelayedOnlineAction dra)
        {
            await enqueueSemaphore.WaitAsync();
            try
            {
                var queue = await GetCachedDelayedRepositoryActionQueue();
                queue.Enqueue(dra);
                await this.UpdateCachedDelayedRepositoryActionQueue(queue);
            }
            finally
            {
                enqueueSemaphore.Release();
            }
        }

        /// <summary>
        /// Drains the given queue into a list in dequeue order and stores that list. The queue
        /// passed in is empty afterwards, so callers must not use it again.
        /// </summary>
        private Task UpdateCachedDelayedRepositoryActionQueue(DelayedRepositoryActionQueue draq)
        {
            var actionList = new DelayedRepositoryActionList();
            while (draq.Count > 0)
            {
                actionList.Add(draq.Dequeue());
            }
            return cache.InsertObject(ActionQueueCacheKey, actionList);
        }

        /// <summary>
        /// A stored list that fails JSON deserialization is treated as empty, and the next save
        /// replaces it.
        /// </summary>
        private async Task<DelayedRepositoryActionQueue> GetCachedDelayedRepositoryActionQueue()
        {
            DelayedRepositoryActionList delayedRepositoryActionList;
            try
            {
                delayedRepositoryActionList =
                    await cache.GetObjectOrDefault<DelayedRepositoryActionList>(ActionQueueCacheKey) ??
                    new DelayedRepositoryActionList();
            }
            catch (JsonSerializationException)
            {
                delayedRepositoryActionList = new DelayedRepositoryActionList();
            }

            return new DelayedRepositoryActionQueue(delayedRepositoryActionList);
        }

        public async Task<bool> HasDelayedOnlineActionsQueued()
        {
            var delayedActionQueue = await GetCachedDelayedRepositoryActionQueue();
            return (delayedActionQueue.Count > 0);
        }

        /// <summary>
        /// Observable.Return emits only on subscription, so the replay starts when someone
        /// subscribes, and each subscription starts a new one. Switch flattens the inner observable
        /// made from the replay task.
        /// </summary>
        public IObservable<ExecutionResults> ExecutePendingOperations()
        {
            return Observable.Return(Unit.Default)
                .Select(_ => ExecutePendingOfflineUpdates().ToObservable())
                .Switch();
        }

        public IObservable<bool> HasPendingOperations()
        {
            // Unlike ExecutePendingOperations, the queue read starts as soon as this is called,
            // not on subscription.
            return this.HasDelayedOnlineActionsQueued().ToObservable();
        }

        public async Task<ExecutionResults> ExecutePendingOfflineUpdates()
        {
            try
            {
                // Concurrent callers wait here and then run one after another; a later replay sees
                // only what the earlier one left in the stored queue.
                await offlineUpdatesSemaphore.WaitAsync();
                return await ExecutePendingOfflineUpdatesInternal();
            }
            finally
            {
                offlineUpdatesSemaphore.Release();
            }
        }

        /// <summary>
        /// Replays the stored queue in order. For example, with A, B and C queued: A succeeds, B
        /// fails retryable, C fails for good. Both B and C are rolled back, the user sees C's
        /// message, and only B remains. The result is one executed and two failed. If the
        /// connection drops after A, the loop stops and B and C stay queued.
        /// </summary>
        private async Task<ExecutionResults> ExecutePendingOfflineUpdatesInternal()
        {
            int executedTaskCount = 0;
            int failedCount = 0;
            var updatedDataTypes = new List<UpdateInfo>();
            DelayedRepositoryActionQueue delayedActionQueue = await GetCachedDelayedRepositoryActionQueue();
            // Fixing the count at load time keeps re-queued retryable actions from being tried
            // again in the same replay, and tells the final save where the actions added meanwhile
            // begin in the stored list.
            int loadedCount = delayedActionQueue.Count;
            // The listener is told about any replay that started with a non-empty queue, even when
            // every action failed.
            bool sendOfflineOperationsExecuted = delayedActionQueue.Count > 0;
            try
            {
                // Each loaded action is tried once per replay.
                for (int tried = 0; tried < loadedCount; tried++)
                {
                    DelayedOnlineAction delayedAction = delayedActionQueue.Dequeue();
                    DelayedOnlineActionResult actionResult = await delayedAction.ConnectionResumedAction(cache, api);
                    // Update info is collected for each tried action, whether it succeeded or not.
                    updatedDataTypes.AddRange(delayedAction.GetUpdateInfo() ?? new List<UpdateInfo>());
                    if (actionResult.IsSuccess)
                    {
                        ++executedTaskCount;
                    }
                    else
                    {
                        ++failedCount;
                        // A failed action's offline changes to the cache are undone before it is
                        // re-queued or dropped.
                        await delayedAction.RollbackOfflineAction(cache);
                        if (actionResult.IsRetryable)
                        {
                            // A retryable failure goes to the back of the queue and is tried
                            // again by the next replay.
                            delayedActionQueue.Enqueue(delayedAction);
                        }
                        else
                        {
                            // Non-retryable failures are dropped from the queue; the user gets a
                            // message built from the result using the current localized resources.
                            var notification = actionResult.GetResultNotification(localization.LocalizedResources);
                            userNotifier.ShowMessage(notification, true);
                        }
                    }

                    //Stop pending operations if connection lost
                    if (connectionStatusProvider.ConnectionState == ConnectionState.Offline)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // The queue is saved in a finally so that an exception from one action still
                // persists what is left. The action that threw has already been dequeued and is
                // not in the saved queue. Actions enqueued while the replay ran stand in the cache
                // after the loaded ones and are kept behind what is left.
                await enqueueSemaphore.WaitAsync();
                try
                {
                    foreach (var queuedMeanwhile in (await GetCachedDelayedRepositoryActionQueue()).Skip(loadedCount))
                    {
                        delayedActionQueue.Enqueue(queuedMeanwhile);
                    }
                    await UpdateCachedDelayedRepositoryActionQueue(delayedActionQueue);
                }
                finally
                {
                    enqueueSemaphore.Release();
                }
            }

            if (sendOfflineOperationsExecuted)
            {
                // Reached only when the loop and the save finished without an exception; an
                // exception skips this notification.
                offlineOperationListener?.OfflineOperationsExecuted(new DataUpdatedArgs(updatedDataTypes));
            }

            return new ExecutionResults(executedTaskCount, failedCount);
        }

        /// <summary>
        /// Only ConnectionState.Online takes the online path; any other state is treated as
        /// offline. Online, an exception from ExecuteOnline propagates and no success message is
        /// shown. Offline, the operation first changes the cache, then its message is shown, and
        /// then its delayed action is appended to the persisted queue for a later replay.
        /// </summary>
        private async Task Execute(Operation operation)
        {
            if (this.connectionStatusProvider.ConnectionState == ConnectionState.Online)
            {
                await operation.ExecuteOnline(cache, api);
                this.ShowActionMessage<OnlineActionMessageAttribute>(operation);
            }
            else
            { 
                var delayedAction = await operation.ExecuteOffline(cache);
                this.ShowActionMessage<OfflineActionMessageAttribute>(operation);
                await this.EnqueueDelayedRepositoryAction(delayedAction);
            }
        }

        /// <summary>
        /// Shows a message only when the operation carries attribute T, the attribute does not ask
        /// to ignore it, and its resource key is non-empty.
        /// </summary>
        private void ShowActionMessage<T>(Operation operation) where T : ActionMessageAttribute
        {
            T custom = operation.GetCustomAttribute<T>();
            if (custom != null && !custom.IgnoreMessage && !string.IsNullOrEmpty(custom.MessageResourceKey))
            {
                userNotifier.ShowResourceMessage(custom.MessageResourceKey, false);
            }
        }

        #region MThree Operations

        /// <summary>
        /// Every write below goes through Execute, so it runs online at once or is applied to the
        /// cache and queued when offline.
        /// </summary>
        public Task CreateServiceRequest(ServiceRequestCreateModel model)
        {
            return Execute(new AddServiceRequestOperation(model));
        }

        public Task UpdateServiceRequest(
            long id,
            long codedObjectId,
            Guid customerId,
            long? serviceAreaId,
            long? adviceTypeId,
            long? urgencyId,
            long? costCenterId)
        {
            return Execute(new UpdateServiceRequestOperation(id, codedObjectId, customerId, serviceAreaId, adviceTypeId, urgencyId, costCenterId));
        }

        public Task ReopenServiceRequest(long id, string comment, long codedObjectId, Guid customerId)
        {
            return Execute(new ReopenServiceRequestProgressOperation(id, comment, codedObjectId, customerId, currentUserProvider, cache));
        }

        public Task StartServiceRequestProgress(long id, string comment, long codedObjectId, Guid customerId)
        {
            return Execute(new StartServiceRequestProgressOperation(id, comment, codedObjectId, customerId, currentUserProvider, cache));
        }

        public Task FinishServiceRequestProgress(long id, string comment, long codedObjectId, Guid customerId)
        {
            return Execute(new FinishServiceRequestProgressOperation(id, comment, codedObjectId, customerId, currentUserProvider, cache));
        }

        public Task AddServiceRequestComment(long serviceRequestId, long codedObjectId, Guid customerId, string newComment, bool commentVisibleToAuthor)
        {
            return Execute(new AddServiceRequestCommentOperation(serviceRequestId, codedObjectId, customerId, newComment, commentVisibleToAuthor, currentUserProvider));
        }

        #endregion

        #region MFour Operations

        /// <summary>
        /// A reading id of -1 stands for a reading inserted offline that is still queued. Offline,
        /// the matching queued insertion for this object and meter is taken out and saved, its
        /// cache changes are undone, and a new insertion with the edited value is executed. The
        /// original IgnoreWarnings flag is kept. Offline with no match returns without doing
        /// anything; online, -1 throws ArgumentException.
        /// </summary>
        public async Task UpdateMeterReading(long meterId, long readingId, long codedObjectId, Guid customerId, double editReading)
        {
            if (readingId == -1)
            {
                if (connectionStatusProvider.ConnectionState == ConnectionState.Offline)
                {
                    var queue = await GetCachedDelayedRepositoryActionQueue();
                    var insertOp = queue.FirstOrDefaultAction<InsertMeterReadingOperation.DelayedMeterReadingInsertion>(x => x.CodedObjectId == codedObjectId && x.MeterId == meterId);
                    if (insertOp != null)
                    {
                        queue.Remove(insertOp);

                        // The queue is saved without the old insertion before the rollback and
                        // re-insert, so the old action is not replayed alongside the new one.
                        await UpdateCachedDelayedRepositoryActionQueue(queue);

                        await insertOp.RollbackOfflineAction(cache);

                        // Execute re-checks the connection, so the new insertion is queued at the
                        // back, or sent to the server if the state changed meanwhile.
                        await Execute(new InsertMeterReadingOperation(
                                          meterId,
                                          codedObjectId,
                                          customerId,
                                          editReading,
                                          insertOp.IgnoreWarnings,
                                          currentUserProvider));
                    }

                    return;
                }

                throw new ArgumentException(
                    $"Reading id is unexpectedly -1 for coded object id {codedObjectId}, meter id {meterId}");
            }

            // Any other reading id is a reading the server already knows, so a normal update
            // operation is executed.
            await Execute(new UpdateMeterReadingOperation(readingId, meterId, codedObjectId, customerId, editReading, currentUserProvider));
        }

        public Task InsertMeterReading(long meterId, double newReading, long codedObjectId, Guid customerId, bool ignoreWarnings)
        {
            // The operation's constructor takes the reading value after customerId, unlike this
            // method's own parameter order.
            return Execute(new InsertMeterReadingOperation(meterId, codedObjectId, customerId, newReading, ignoreWarnings, currentUserProvider));
        }

        #endregion

        #region MTwo Operations

        public Task CreateMaintenanceNote(MaintenanceNoteCreateModel model)
        {
            return Execute(new AddMaintenanceNoteOperation(model));
        }

        public Task FinishMaintenanceNote(long id, string comment, long codedObjectId, Guid customerId)
        {
            return Execute(new FinishMaintenanceNoteOperation(id, comment, codedObjectId, customerId));
        }

        #endregion

        #region MFive Operations

        public Task StartMaintenanceTaskProgress(long maintenanceTaskId, long codedObjectId, Guid customerId)
        {
            return Execute(new StartMaintenanceTaskProgressOperation(maintenanceTaskId, codedObjectId, customerId));
        }

        public Task FinishMaintenanceTaskProgress(long maintenanceTaskId, long codedObjectId, Guid customerId)
        {
            return Execute(new FinishMaintenanceTaskProgressOperation(maintenanceTaskId, codedObjectId, customerId));
        }

        public Task MarkMaintenanceObjectDone(long maintenanceTaskId, long maintenanceJobId, long codedObjectId, Guid customerId)
        {
            return Execute(new MarkMaintenanceJobDoneOperation(maintenanceTaskId, maintenanceJobId, codedObjectId, customerId));
        }

        public Task MarkMaintenanceObjectUnDone(long maintenanceTaskId, long maintenanceJobId, long codedObjectId, Guid customerId)
        {
            return Execute(new MarkMaintenanceJobUnDoneOperation(maintenanceTaskId, maintenanceJobId, codedObjectId, customerId));
        }

        #endregion

        #region MaintenanceTaskOperation

        /// <summary>
        /// Changes only the cached task through cache.UpdateTask; no server call is made and
        /// nothing is queued.
        /// </summary>
        public async Task SetTaskStatus(long taskId, long codedObjectId, Guid customerId, TaskStatus desiredStatus)
        {
            await cache.UpdateTask(taskId, codedObjectId, customerId, t =>
            {
                t.Status = desiredStatus;
            });
        }

        #endregion

        #region LCostOperations

        public async Task<AuditPoint> DuplicateAuditPoint(long auditId, long auditPointId, Guid customerId)
        {
            var operation = new DuplicateAuditPointOperation(auditId, auditPointId, customerId);
            await Execute(operation);
            // NewPoint is read after Execute, on either path, so it holds whatever the operation
            // set while running.
            return operation.NewPoint;
        }

        public async Task CreateAudit(AuditCreateModel model)
        {
            // The operation receives the cache in its constructor, in addition to the cache
            // Execute passes to it.
            await this.Execute(new AddAuditOperation(model, this.cache));
        }

        #endregion

        #region ActionOperations

        /// <summary>
        /// The four approval methods differ only in the operation type; each carries the approving
        /// process id and the reason text.
        /// </summary>
        public Task ApproveAction(long codedObjectId, long actionId, long approvingProcessId, Guid customerId, string reason)
        {
            return Execute(new ApproveActionOperation(codedObjectId, actionId, approvingProcessId, customerId, reason));
        }

        public Task DeclineAction(long codedObjectId, long actionId, long approvingProcessId, Guid customerId, string reason)
        {
            return Execute(new DeclineActionOperation(codedObjectId, actionId, approvingProcessId, customerId, reason));
        }

        public Task RecommendAction(long codedObjectId, long actionId, long approvingProcessId, Guid customerId, string reason)
        {
            return Execute(new RecommendActionOperation(codedObjectId, actionId, approvingProcessId, customerId, reason));
        }

        public Task DoNotRecommendAction(long codedObjectId, long actionId, long approvingProcessId, Guid customerId, string reason)
        {
            return Execute(new DoNotRecommendActionOperation(codedObjectId, actionId, approvingProcessId, customerId, reason));
        }

        public Task CreateLongTermPlanningAction(LongTermPlanActionCreateModel model)
        {
            // The current localization culture is passed to the operation.
            return this.Execute(new CreateActionOperation(model, this.localization.Culture));
        }

        #endregion

        #region UsageLog

        public async Task AddUsageLog(UsageLogMessage message)
        {
            // Goes through Execute like other writes, so usage logs made offline are queued and
            // replayed.
            await this.Execute(new InsertUsageLogOperation(message));
        }

        /// <summary>
        /// Calls the server directly: nothing is queued when offline and no cached favorites are
        /// changed here.
        /// </summary>
        public async Task SetFavorite(Guid customerGuid, long portfolioId, long objectId)
        {
            await api.SetFavorite(customerGuid, portfolioId, objectId);
        }

        public async Task RemoveFavorite(Guid customerGuid, long portfolioId, long objectId)
        {
            await api.RemoveFavorite(customerGuid, portfolioId, objectId);
        }

        public Task<List<CodedObjectWithFavoriteInfo>> GetRootCodedObjects(Guid customerGuid)
        {
            return api.GetRootCodedObjects(customerGuid);
        }

        public Task<CustomerDataRm<IList<CodedObjectWithFavoriteInfo>>> GetFacilities(Guid customerGuid)
        {
            return api.GetFacilities(customerGuid);
        }

        public Task<IList<CodedObjectWithFavoriteInfo>> GetBuildings(Guid customerGuid, long portfolioId, long facilityId)
        {
            return api.GetBuildings(customerGuid, portfolioId, facilityId);
        }

        /// <summary>
        /// Not cached; GetAuditSettings calls this on every request for its auditor data.
        /// </summary>
        public async Task<UserInfo> GetUserInfo(Guid customerGuid)
        {
            return await api.GetUserInfo(customerGuid);
        }

        #endregion

        #endregion
    }
}
