/*
 * Wraps the Akavache local-machine blob cache with per-type expiry rules and per-user keys.
 * Callers build a key with one of the CreateKeyFor methods, then read or write through the Get,
 * Fetch, Insert or Invalidate methods, which look up the policy for the stored type. The cache
 * store and the policy table are static, so every instance shares them; each instance contributes
 * only its user and connection providers. Reads that fail JSON deserialization on a "Path 'Value."
 * message fall back to decoding the raw bytes as BSON and rewriting the entry.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Akavache;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Operations;
using Newtonsoft.Json;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile
{
	public class ObjectCache
	{
		public ObjectCache(ICurrentUserProvider currentUserProvider, IConnectionStatusProvider connectionStatusProvider)
		{
			this.currentUserProvider = currentUserProvider;
			this.connectionStatusProvider = connectionStatusProvider;
		}
		private class WrapperObj<T>
		{
			/// <summary>
			/// Holds the payload when an entry was stored as BSON inside an object with a Value
			/// property; GetFromOldAkavache deserializes into this shape.
			/// </summary>
			public T Value { get; set; }
		}

		/// <summary>
		/// Per-type timing: RefreshCacheAfter is the age after which GetAndBackgroundRefresh
		/// refetches, and MaximumAge becomes the entry's absolute expiration when it is stored.
		/// </summary>
		private class TypeBasedCachePolicy
		{
			public Type Type;
			public TimeSpan RefreshCacheAfter;
			public TimeSpan MaximumAge;

			/// <summary>
			/// Registers a copy of this policy's timings for T and returns this original policy,
			/// not the copy, so a chain of CloneFor calls gives every listed type the timings of
			/// the first SetupPolicy. A type registered twice makes Dictionary.Add throw.
			/// </summary>
			public TypeBasedCachePolicy CloneFor<T>()
			{
				TypedCachePolicies.Add(typeof(T), new TypeBasedCachePolicy() { Type = typeof(T), RefreshCacheAfter = RefreshCacheAfter, MaximumAge = MaximumAge });
				return this;
			}
		}

		/// <summary>
		/// One store shared by all instances; separation between users comes only from the username
		/// prefix that CreateKey puts into most keys.
		/// </summary>
		static readonly IBlobCache cache = BlobCache.LocalMachine;
		/// <summary>
		/// Filled once by the static constructor and only read afterwards, through
		/// EnsurePolicyForType.
		/// </summary>
		static readonly Dictionary<Type, TypeBasedCachePolicy> TypedCachePolicies = new Dictionary<Type, TypeBasedCachePolicy>();

		readonly ICurrentUserProvider currentUserProvider;
		readonly IConnectionStatusProvider connectionStatusProvider;

		static ObjectCache()
		{
            // After this chain, PortfolioServiceRequestCounts and MeterReadingDatesByCodedObjectId
            // refetch after 30 minutes and expire after 1 day, like CodedObjectTaskList.
            SetupPolicy<CodedObjectTaskList>(TimeSpan.FromMinutes(30), TimeSpan.FromDays(1))
                .CloneFor<PortfolioServiceRequestCounts>()
                .CloneFor<MeterReadingDatesByCodedObjectId>();

            SetupPolicy<FavoritePortfolios>(TimeSpan.FromHours(4), TimeSpan.FromDays(1));
            SetupPolicy<EnergyMeterList>(TimeSpan.FromHours(4), TimeSpan.FromDays(1));
            SetupPolicy<MaintenanceNoteSummary>(TimeSpan.FromMinutes(10), TimeSpan.FromDays(1));
            SetupPolicy<MaintenanceNote>(TimeSpan.FromMinutes(30), TimeSpan.FromDays(1));
            SetupPolicy<MaintenanceNoteCreationOptions>(TimeSpan.FromHours(8), TimeSpan.FromDays(1));
            SetupPolicy<MaintenanceTaskSummary>(TimeSpan.FromMinutes(10), TimeSpan.FromDays(1));
            SetupPolicy<MaintenanceTask>(TimeSpan.FromMinutes(30), TimeSpan.FromDays(1));
            SetupPolicy<ServiceRequestSummary>(TimeSpan.FromMinutes(10), TimeSpan.FromDays(1));
            SetupPolicy<ServiceRequest>(TimeSpan.FromMinutes(10), TimeSpan.FromDays(1));
            SetupPolicy<ServiceRequestSettings>(TimeSpan.FromHours(8), TimeSpan.FromDays(1));
            SetupPolicy<AuditCollection>(TimeSpan.FromHours(8), TimeSpan.FromDays(8))
                .CloneFor<AuditData>()
                .CloneFor<AuditPointPictureData>()
                .CloneFor<AuditSettings>()
                .CloneFor<AuditCreateModel>();
            SetupPolicy<ActionCollection>(TimeSpan.FromHours(8), TimeSpan.FromDays(1))
                .CloneFor<LongTermPlanningCostSummary>()
                .CloneFor<KPPActionDetails>()
                .CloneFor<ActionDocumentCollection>()
                .CloneFor<ActionParticipantCollection>()
                .CloneFor<ActionUserApproveStatus>();
            SetupPolicy<MobileVersion>(TimeSpan.FromDays(1), TimeSpan.FromDays(7));

            // A zero refresh interval means the refresh predicate is true for any entry created
            // before now, so a background refresh always refetches while online.
            SetupPolicy<DelayedRepositoryActionList>(TimeSpan.FromDays(0), TimeSpan.FromDays(7));

            SetupPolicy<LongTermPlanSettings>(TimeSpan.FromMinutes(20), TimeSpan.FromDays(1));
            SetupPolicy<NotificationList>(TimeSpan.FromDays(15), TimeSpan.FromDays(30));
        }

		/// <summary>
		/// Registers a policy for T and returns it so CloneFor can be chained. A duplicate type
		/// throws from Add, which fails the static constructor and with it the ObjectCache type.
		/// </summary>
		static TypeBasedCachePolicy SetupPolicy<T>(TimeSpan refreshCacheDuration, TimeSpan maximumAge) where T:ICacheable
		{
			TypeBasedCachePolicy policy = new TypeBasedCachePolicy { Type = typeof(T), RefreshCacheAfter = refreshCacheDuration, MaximumAge = maximumAge };
			TypedCachePolicies.Add(policy.Type, policy);
			return policy;
		}

		/// <summary>
		/// Every read or write that needs timings goes through here, so a type missing from the
		/// static constructor fails at call time with InvalidOperationException rather than being
		/// cached without limits.
		/// </summary>
		private TypeBasedCachePolicy EnsurePolicyForType(Type cachePolicyType)
		{
			TypeBasedCachePolicy policy;
			if (!TypedCachePolicies.TryGetValue(cachePolicyType, out policy)) {
				throw new InvalidOperationException("Unable to find cache policy for requested type " + cachePolicyType.Name);
			}
			return policy;
		}

		/// <summary>
		/// Returns false when nothing is cached under key or when modification returns false. Only
		/// when it returns true is the changed object written back, with a new CacheTime and no
		/// expiration.
		/// </summary>
		public async Task<bool> UpdateCachedObject<T>(string key, Func<T, bool> modification) where T:class, ICacheable
		{
			T obj = await GetObjectOrDefault<T>(key);
			if (obj == null) return false;
			if (modification(obj))
			{
				await StoreCacheable<T>(key, obj);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Joins the ids with dashes, e.g. itemId 42 gives objectId "42-&lt;customerId&gt;", and
		/// the final key is "&lt;username&gt;_&lt;typeName&gt;_42-&lt;customerId&gt;".
		/// </summary>
		private string CreateKey(string typeName, long itemId, Guid customerId)
		{
			return CreateKey(typeName, $"{itemId}-{customerId}");
		}

        private string CreateKey(string typeName, long itemId, long subItemId, Guid customerId)
        {
            return CreateKey(typeName, $"{itemId}-{subItemId}-{customerId}");
        }

		/// <summary>
		/// The service request id comes before the coded object id here, unlike the two-id
		/// overloads above.
		/// </summary>
		public string CreateKeyForServiceRequest(long codedObjectId, Guid customerId, long serviceRequestId)
		{
			return CreateKey("ServiceRequest", $"{serviceRequestId}-{codedObjectId}-{customerId}");
		}

		public string CreateKeyForMaintenanceNote(long codedObjectId, Guid customerId, long maintenanceNoteId)
		{
			return CreateKey("MaintenanceNote", $"{maintenanceNoteId}-{codedObjectId}-{customerId}");
		}

		public string CreateKeyForMaintenanceTask(long codedObjectId, Guid customerId, long maintenanceTaskId)
		{
			return CreateKey("MaintenanceTask", $"{maintenanceTaskId}-{codedObjectId}-{customerId}");
		}

        /// <summary>
        /// Uses 0 as the id, so CreateKeyForOwnTasks yields "&lt;username&gt;_OwnTasks_0".
        /// </summary>
        private string CreateKey(string typeName)
        {
            return CreateKey(typeName, 0);
        }

		public string CreateKeyForDelayedRepositoryActionQueue() => CreateKey("DelayedRepositoryActionQueue");

		public string CreateKeyForOwnTasks() => CreateKey("OwnTasks");

		public string CreateKeyForOldestMeterReadingDatesInHierarchy(long portfolioId, Guid customerId) => CreateKey($"OldestMeterReadingDatesInHierarchy", portfolioId, customerId);

		public string CreateKeyForOpenServiceRequestCount(long portfolioId, Guid customerId) => CreateKey($"OpenServiceRequestCount", portfolioId, customerId);

		public string CreateKeyForMostRecentlyUsed() => CreateKey("MostRecentlyUsed");

        public string CreateKeyForNotificationList() => CreateKey("NotificationList");

        /// <summary>
        /// Carries no username, so this entry is shared by all users of the device.
        /// </summary>
        public string CreateKeyForMigrationVersion() => $"migrationversion";

		/// <summary>
		/// objectId is formatted by string interpolation, so a Guid or a pre-joined id string both
		/// end up as the last segment.
		/// </summary>
		private string CreateKey(string objectType, object objectId)
		{
			return $"{currentUserProvider.Username}_{objectType}_{objectId}";
		}

        public string CreateKeyForFavoritePortfolios() => CreateKey("FavoritePortfolios");

        public string CreateKeyForEnergyMeterList(long codedObjectId, Guid customerId) => CreateKey("EnergyMeterList", codedObjectId, customerId);

		public string CreateKeyForCodedObjectTaskList(long codedObjectId, Guid customerId) => CreateKey("CodedObjectTaskList", codedObjectId, customerId);

        public string CreateKeyForServiceRequestSettings(long codedObjectId, Guid customerId) => CreateKey("ServiceRequestSettings", codedObjectId, customerId);

        public string CreateKeyForMaintenanceNoteCreationOptions(long codedObjectId, Guid customerId) => CreateKey("MaintenanceNoteCreationOptions", codedObjectId, customerId);

        public string CreateKeyForServiceRequestObjectSummary(long codedObjectId, Guid customerId) => CreateKey("ServiceRequestObjectSummary", codedObjectId, customerId);

        public string CreateKeyForServiceRequestPortfolioSummary(long portfolioId, Guid customerId) => CreateKey("ServiceRequestPortfolioSummary", portfolioId, customerId);

		public string CreateKeyForMaintenanceNoteObjectSummary(long codedObjectId, Guid customerId) => CreateKey("MaintenanceNoteObjectSummary", codedObjectId, customerId);

		public string CreateKeyForMaintenanceNotePortfolioSummary(long portfolioId, Guid customerId) => CreateKey("MaintenanceNotePortfolioSummary", portfolioId, customerId);

		public string CreateKeyForMaintenanceTaskObjectSummary(long codedObjectId, Guid customerId) => CreateKey("MaintenanceTaskObjectSummary", codedObjectId, customerId);

		public string CreateKeyForLongTermPlanningPortfolioSummary(long portfolioId, Guid customerId) => CreateKey("LongTermPlanningPortfolioSummary", portfolioId, customerId);

        public string CreateKeyForLongTermPlanningObjectSummary(long codedObjectId, Guid customerId) => CreateKey("LongTermPlanningObjectSummary", codedObjectId, customerId);

        public string CreateKeyForMaintenanceTaskPortfolioSummary(long portfolioId, Guid customerId) => CreateKey("MaintenanceTaskPortfolioSummary", portfolioId, customerId);

		public string CreateKeyForAuditCollection(long codedObjectId, Guid customerId) => CreateKey("AuditCollection", codedObjectId, customerId);

		public string CreateKeyForAuditData(long auditId, Guid customerId) => CreateKey("AuditData", auditId, customerId);

        public string CreateKeyForAuditSettings(long auditId, Guid customerId) => CreateKey("AuditSettings", auditId, customerId);

        /// <summary>
        /// Produces
        /// "&lt;username&gt;_AuditPointPicture_&lt;auditPointId&gt;-&lt;fileId&gt;-&lt;customerId&gt;".
        /// </summary>
        public string CreateKeyForAuditPointPicture(long auditPointId, long fileId, Guid customerId) => CreateKey("AuditPointPicture", auditPointId, fileId, customerId);

        public string CreateKeyForAuditPointTasks(long auditPointId, Guid customerId) => CreateKey("AuditPointTasks", auditPointId, customerId);

        public string CreateKeyForActionCollection(long codedObjectId, Guid customerId) => CreateKey("ActionCollection", codedObjectId, customerId);

        public string CreateKeyForAction(long actionId, Guid customerId) => CreateKey("ActionDetails", actionId, customerId);

        public string CreateKeyForActionAttachments(long actionId, Guid customerId) => CreateKey("ActionAttachments", actionId, customerId);

        public string CreateKeyForActionAnswers(long id, Guid customerId) => CreateKey("ActionAnswers", id, customerId);

        public string CreateKeyForActionStatus(long id, Guid customerId) => CreateKey("ActionStatus", id, customerId);

        /// <summary>
        /// Like the usage, device token and server id keys below, this one has no username prefix
        /// and is shared across users.
        /// </summary>
        public string CreateKeyForLatestMobileVersion() => "LatestMobileVersion";

        public string CreateKeyForLongTermPlanSettings(Guid customerId) => CreateKey("LongTermPlanSettings", customerId);

		/// <summary>
		/// Includes the username but not through CreateKey, so the format is
		/// "UserLastActivityTime_&lt;username&gt;".
		/// </summary>
		public string CreateKeyForLastActivityTime()
		{
			var username = currentUserProvider.Username;
			return "UserLastActivityTime_" + username;
		}

		public string CreateKeyForUsageLogging()
		{
			return "UsageLogging";
		}

		public string CreateKeyForDeviceNotificationToken()
		{
			return "DeviceNotificationToken";
		}

		public string CreateKeyForServerNotificationId()
		{
			return "ServerNotificationId";
		}

		/// <summary>
		/// Delegates to Akavache's GetOrCreateObject; only a JsonSerializationException whose
		/// message mentions "Path 'Value." is recovered, and any other one is rethrown.
		/// </summary>
		public async Task<T> GetOrCreateObject<T>(string key, Func<T> fetchFunc) where T : ICacheable
		{
           try
           {
               return await cache.GetOrCreateObject(key, fetchFunc);
           }
           catch (JsonSerializationException ex)
           {
               if (!ex.Message.Contains("Path 'Value."))
                   throw;

               // The raw bytes are decoded as a BSON wrapper and, if a value is found, stored back
               // unwrapped so the next read succeeds directly.
               var oldObject = await GetFromOldAkavache<T>(key);

               return oldObject;
           }
		}

		/// <summary>
		/// Same recovery as GetOrCreateObject, but the fallback value comes from an async fetch
		/// when the key is absent.
		/// </summary>
		public async Task<T> GetOrFetchObject<T>(string key, Func<Task<T>> fetchFunc) where T : ICacheable
		{
            try
            {
                return await cache.GetOrFetchObject(key, fetchFunc);
            }
            catch (JsonSerializationException ex)
            {
                if (!ex.Message.Contains("Path 'Value."))
                    throw;

                var oldObject = await GetFromOldAkavache<T>(key);

                return oldObject;
            }
		}

		/// <summary>
		/// Always calls fetchFunc, ignoring any cached entry. Any failure, including a missing
		/// policy or a storage error, surfaces as CannotFetchException wrapping the original
		/// exception.
		/// </summary>
		public async Task<T> FetchLatest<T>(string key, Func<Task<T>> fetchFunc) where T : ICacheable
		{
			try {
				var result = await fetchFunc();
				// A null result is returned to the caller but not stored, so an existing cached
				// entry stays.
				if (result != null) {
					var cachePolicy = EnsurePolicyForType(typeof(T));
					await StoreCacheable<T>(key, result, cachePolicy.MaximumAge);
				}
				return result;
			} catch (Exception ex) {
				throw new CannotFetchException (ex);
			}
		}

		public Task<T> GetAndBackgroundRefresh<T>(string key, Func<Task<T>> fetchFunc) where T : class, ICacheable
		{
			return GetAndBackgroundRefresh<T>(key, fetchFunc, typeof(T));
		}

		/// <summary>
		/// cachePolicyType lets a caller store T under another type's timings. The policy lookup
		/// runs first, so an unregistered type throws even when offline.
		/// </summary>
		public Task<T> GetAndBackgroundRefresh<T>(string key, Func<Task<T>> fetchFunc, Type cachePolicyType) where T : class, ICacheable
		{
			var policy = EnsurePolicyForType(cachePolicyType);
			if (connectionStatusProvider.ConnectionState == ConnectionState.Offline)
			{
				// Offline reads never fetch; the result is the cached object or null.
				return GetObjectOrDefault<T>(key);
			} else
			{
				// The expiration is absolute: with MaximumAge of 1 day, an entry written now
				// expires one day from now regardless of later reads.
				return GetAndBackgroundRefreshImpl(key, fetchFunc, policy.RefreshCacheAfter, DateTimeOffset.UtcNow + policy.MaximumAge);
			}
		}

		Task<T> GetAndBackgroundRefreshImpl<T>(string key, Func<Task<T>> fetchFunc, TimeSpan refreshInterval, DateTimeOffset? absoluteExpiration = null) where T : class, ICacheable
		{
			// GetAndFetchLatest emits the cached value if there is one, then, when the predicate
			// says so or nothing is cached, the fetched value.
			var fetch = cache.GetAndFetchLatest<T>(key,
				async () => {
					var obj = await fetchFunc();
					// Stamps freshly fetched objects so callers can tell they are not stale and
					// when they were obtained.
					obj.CacheTime = DateTimeOffset.UtcNow;
					obj.IsStale = false;
					return obj;
				},
				(createdAt) =>
				{
					// Example: with a 30-minute interval, an entry created at minute 0 is
					// refetched only after minute 30.
					return DateTime.UtcNow > createdAt.Add(refreshInterval);
				},
				absoluteExpiration
			);
			// The returned task completes on the first emitted value, so callers get cached data
			// without waiting for the network.
			TaskCompletionSource<T> tcs = new TaskCompletionSource<T>();
			T lastValue = null;
			fetch.Subscribe(
				mt => {
					// In case the cache returns an object first and a bit later an updated object through fetch,
					// we need to make sure that we update the object we originally returned...
					if (lastValue != null)
					{
						// Copies the fresher value into the object already handed to the caller,
						// so holders of the first result see the refreshed data.
						lastValue.Update(mt);
					}
					lastValue = mt;
					// TrySetResult ignores every call after the first, so only the first emission
					// completes the task.
					tcs.TrySetResult(mt);
				},
				ex => {
					// An error after a value has been delivered is ignored; TrySetException only
					// takes effect if nothing was emitted yet.
					tcs.TrySetException(ex);
				});
			return tcs.Task;
		}

		public async Task<T> GetObject<T>(string key)
		{
            try
            {
                return await cache.GetObject<T>(key);
            }
            catch (KeyNotFoundException)
            {
                // Lets KeyNotFoundException pass unchanged to callers such as GetObjectOrDefault,
                // which map it to null.
                throw;
            }
            catch (JsonSerializationException ex)
            {
                if (!ex.Message.Contains("Path 'Value."))
                    throw;

                var oldObject = await GetFromOldAkavache<T>(key);

                return oldObject;
            }
		}

		/// <summary>
		/// Turns a missing key into null; deserialization failures that cannot be recovered still
		/// throw.
		/// </summary>
		public async Task<T> GetObjectOrDefault<T>(string key) where T : class, ICacheable
		{
			try {
				return await GetObject<T>(key);
			} catch (KeyNotFoundException) {
				return null;
			}
		}

		/// <summary>
		/// Removes the key for any type.
		/// </summary>
		public async Task DeleteObject(string key)
		{
			await cache.Invalidate(key);
		}

		/// <summary>
		/// Stores with the type's MaximumAge as expiration; throws if T has no registered policy.
		/// </summary>
		public async Task InsertObject<T>(string key, T value) where T : ICacheable
		{
			var cachePolicyType = typeof(T);
			var cachePolicy = EnsurePolicyForType(cachePolicyType);
			await StoreCacheable<T>(key, value, cachePolicy.MaximumAge);
		}

		/// <summary>
		/// Stores with no expiration and needs no policy, so any ICacheable type is accepted.
		/// </summary>
		public async Task InsertObjectPermanently<T>(string key, T value) where T : ICacheable
		{
			await StoreCacheable<T>(key, value);
		}

		/// <summary>
		/// Marks the value stale before storing it without expiration; CacheTime is still reset to
		/// now.
		/// </summary>
		public async Task InsertStaleObject<T>(string key, T value) where T : ICacheable
		{
			value.IsStale = true;
			await StoreCacheable<T>(key, value);
		}

		/// <summary>
		/// Uses Akavache's typed invalidation for T.
		/// </summary>
		public async Task InvalidateObject<T>(string key) where T : ICacheable
		{
			await cache.InvalidateObject<T>(key);
		}

		/// <summary>
		/// Both overloads set CacheTime to the write time on the caller's object before serializing
		/// it.
		/// </summary>
		static async Task StoreCacheable<T>(string key, T value) where T : ICacheable
		{
			value.CacheTime = DateTimeOffset.UtcNow;
			await cache.InsertObject<T>(key, value);
		}

		static async Task StoreCacheable<T>(string key, T value, TimeSpan maximumAge) where T : ICacheable
		{
			value.CacheTime = DateTimeOffset.UtcNow;
			await cache.InsertObject<T>(key, value, maximumAge);
		}

		/// <summary>
		/// Keeps the device notification token and server notification id across a full clear: both
		/// are read first, everything is invalidated, then they are written back.
		/// </summary>
		public async Task ClearCache()
		{
            var devNot = await GetObjectOrDefault<DeviceNotificationToken>(CreateKeyForDeviceNotificationToken());
            // Read as DeviceNotificationToken, the same type used for the device token entry.
            var servNotifId = await GetObjectOrDefault<DeviceNotificationToken>(CreateKeyForServerNotificationId());

            // Must run after the two reads above; reading afterwards would find nothing to
            // restore.
            await cache.InvalidateAll();

            // Written directly to the store, so CacheTime is left as it was and no expiration is
            // set.
            if (devNot != null)
                await cache.InsertObject(CreateKeyForDeviceNotificationToken(), devNot);
            if (servNotifId != null)
                await cache.InsertObject(CreateKeyForServerNotificationId(), servNotifId);
		}

        /// <summary>
        /// Recovery path for the "Path 'Value." deserialization failures caught in the Get methods
        /// above.
        /// </summary>
        async Task<T> GetFromOldAkavache<T>(string key)
        {
            // Get throws KeyNotFoundException if the key is absent.
            var value = await cache.Get(key);

            var br = new Newtonsoft.Json.Bson.BsonReader(new System.IO.MemoryStream(value));
            var serializer = new JsonSerializer();

            var wrappedObject = serializer.Deserialize<WrapperObj<T>>(br);

            // An empty wrapper or a null Value is not written back; the caller then receives
            // default(T).
            if (wrappedObject != null && wrappedObject.Value != null)
            {
                await cache.InsertObject(key, wrappedObject.Value);
                return wrappedObject.Value;
            }

            return default(T);
        }
    }
}
