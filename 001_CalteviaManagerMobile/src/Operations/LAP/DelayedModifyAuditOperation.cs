using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Operations.LAP
{
    /// <summary>
    /// General class for delayed operations that block normal usage of application.  
    /// When connection is resumed or app is restarted with network connection
    /// an operation will be ran that will attempt to carry out the delayed task.
    /// Depending on types of errors that occurred during the operation app can be
    /// discarded (or ran again in the case of network errors).
    /// 
    /// If an error occurs during modification that cannot be resolved offline
    /// the changes are reverted to point before modification occurred.
    /// </summary>
    public class DelayedModifyAuditOperation : DelayedOnlineAction
    {
        /// <summary>
        /// Lets Newtonsoft.Json store this private field, so the pending change survives being
        /// saved offline.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        private readonly ModifyAuditOperation operation;

        /// <param name="operation">A class that encompasses all needed info required to carry out the originally intended changes.</param>
        public DelayedModifyAuditOperation(ModifyAuditOperation operation)
        {
            this.operation = operation;
        }

        /// <inheritdoc/>
        public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
        {
            try
            {
                // With nothing to replay, the action counts as done.
                if (operation == null)
                {
                    return Success();
                }

                // The server call comes first, so if it throws, the cached audit is left
                // untouched.
                await operation.ExecuteApiOperation(api);

                string cacheKey = cache.CreateKeyForAuditData(operation.AuditId, operation.CustomerId);
                AuditData cachedAudit = await cache.GetObject<AuditData>(cacheKey);

                await operation.AfterExecuteApiOperation(cache, cachedAudit);

                // Writes back the audit object passed to the previous step, under the same key.
                await cache.InsertObject(cacheKey, cachedAudit);
                return Success();
            }
            catch (GMApiException e)
            {
                // Only API failures become a result, with IsRetryable copied from the exception;
                // any other exception propagates to the caller.
                return new DelayedOnlineActionResult(false, null, null) { IsRetryable = e.IsRetryable };
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <inheritdoc/>
        public override async Task RollbackOfflineAction(ObjectCache cache)
        {
            string cacheKey = cache.CreateKeyForAuditData(operation.AuditId, operation.CustomerId);
            AuditData cachedAudit = await cache.GetObject<AuditData>(cacheKey);

            await operation.RollbackLocalChanges(cache, cachedAudit);

            await cache.InsertObject(cacheKey, cachedAudit);
        }
    }
}
