/*
 * Batches usage log messages in the object cache and uploads them together once a threshold is
 * met. Online execution goes through SendMessages, which holds a static lock while it appends this
 * operation's message to the cached collection. It then asks ShouldSendMessages whether to upload,
 * and it clears the cache only after AddUsageLogs returns. Offline execution leaves the cache
 * untouched and returns a DelayedInsertUsageLogOperation built from this operation.
 */
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using Newtonsoft.Json;
using System;
using Nito.AsyncEx;
using System.Linq;

namespace Caltevia.Manager.Mobile.Operations
{
    [OfflineActionMessage("OfflineOperationAddedToQueue", false, IgnoreMessage = true)]
    public class InsertUsageLogOperation : Operation
    {
        /// <summary>
        /// Static, so every instance shares it. It stops the read-append-write of the cached
        /// collection and the clear after upload from interleaving between concurrent sends.
        /// </summary>
        private static readonly AsyncLock messageQueueLock = new AsyncLock();

        private const int MAX_OBJECT_CACHE_COUNT = 10;
        /// <summary>
        /// Compared with the time since the cached last-activity record, not with the age of the
        /// oldest queued message.
        /// </summary>
        private static readonly TimeSpan MAX_OBJECT_CACHE_TIME = TimeSpan.FromMinutes(10);

        [JsonProperty]
        private UsageLogMessage message;

        public InsertUsageLogOperation(UsageLogMessage message)
        {
            this.message = message;
        }

        public override Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            return Task.FromResult((DelayedOnlineAction)new DelayedInsertUsageLogOperation(this));
        }

        public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
        {
            await SendMessages(cache, api);
        }

        public async Task SendMessages(ObjectCache cache, GMApiClient api)
        {
            using (await messageQueueLock.LockAsync())
            {
                var cachedLogs = await CacheLogMessage(cache, message);
                if (cachedLogs == null) return;

                // The new message is already stored, so a batch held back here stays cached for a
                // later call.
                var shouldSend = await ShouldSendMessages(cache, cachedLogs.Messages);
                if (shouldSend == false) return;

                // If the upload throws, the clear is skipped and the messages remain cached for
                // the next send.
                await api.AddUsageLogs(cachedLogs.Messages);

                // clear cache file
                await ClearLogMessageCache(cache);
            }
        }

        private static async Task ClearLogMessageCache(ObjectCache cache)
        {
            await UpdateLogMessageCache(cache, new UsageLogMessagesCollection());
        }

        /// <summary>
        /// Loads the cached collection, or a new empty one when none exists. It appends the
        /// message, writes the whole list back and returns the collection for the send check.
        /// </summary>
        private static async Task<UsageLogMessagesCollection> CacheLogMessage(ObjectCache cache, UsageLogMessage message)
        {
            var logs = await cache.GetOrCreateObject(cache.CreateKeyForUsageLogging(), () => new UsageLogMessagesCollection());
            logs.Messages.Add(message);
            await UpdateLogMessageCache(cache, logs);
            return logs;
        }

        private static async Task UpdateLogMessageCache(ObjectCache cache, UsageLogMessagesCollection logs)
        {
            var cacheKey = cache.CreateKeyForUsageLogging();
            // The callback replaces the stored list with the given one, so passing an empty
            // collection empties the cache entry.
            await cache.UpdateCachedObject<UsageLogMessagesCollection>(cacheKey, logMessages =>
            {
                logMessages.Messages = logs.Messages;
                return true;
            });
        }

        private static async Task<DateTime> LastActivityTime(ObjectCache cache)
        {
            var cacheKey = cache.CreateKeyForLastActivityTime();
            // When no activity record exists, one is created with the current time, so the elapsed
            // time starts near zero.
            var lastActivity = await cache.GetOrCreateObject(cacheKey, () => new UserLastActivity
            {
                LastActivity = DateTime.UtcNow
            });
            return lastActivity.LastActivity;
        }

        private static async Task<bool> ShouldSendMessages<T>(ObjectCache cache, System.Collections.Generic.IList<T> objects) where T : UsageLogMessage
        {
            var lastActivity = await LastActivityTime(cache);
            var timeSinceLastActivity = DateTime.UtcNow - lastActivity;
            // request immediate logging for cases when there is priority data for sending
            var containsImmediateLogging = objects.Any(l => l.RequestImmediateLogging);

            // Sends when there is at least one message and either the count reaches 10, more than
            // 10 minutes have passed since the last activity, or any message requests immediate
            // logging. For example, 9 messages with activity 5 minutes ago and no priority flag
            // give false, while a 10th message gives true.
            return objects.Count > 0 && ((objects.Count >= MAX_OBJECT_CACHE_COUNT || timeSinceLastActivity > MAX_OBJECT_CACHE_TIME) || containsImmediateLogging);
        }
    }
}
