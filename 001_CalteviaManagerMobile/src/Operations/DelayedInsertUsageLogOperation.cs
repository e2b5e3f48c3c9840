/*
 * Defers sending a usage-log insert until connectivity returns, replaying the wrapped operation's
 * messages, turning API errors into a failed result flagged as retryable or not, and needing no
 * offline rollback.
 */
using System;
using System.Threading.Tasks;
using Akavache;
using Caltevia.Manager.Mobile.ServerIntegration;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Operations
{
    public class DelayedInsertUsageLogOperation : DelayedOnlineAction
    {
        /// <summary>
        /// Marked for JSON so the private wrapped operation is saved along with this action.
        /// </summary>
        [JsonProperty]
        private InsertUsageLogOperation operation;

        public DelayedInsertUsageLogOperation(InsertUsageLogOperation logOperation)
        {
            operation = logOperation;
        }

        public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
        {
            try
            {
                await operation.SendMessages(cache, api).ConfigureAwait(false);

                return Success();
            }
            catch (GMApiException e)
            {
                // Only API exceptions become failed results; others propagate.
                return new DelayedOnlineActionResult(false, null, null)
                {
                    IsRetryable = e.IsRetryable
                };
            }
        }

        public override Task RollbackOfflineAction(ObjectCache cache)
        {
            // Nothing to undo, so this completes immediately.
            return Task.FromResult(0);
        }
    }
}
