/*
 * Base for audit edits that keep cached AuditData in step with the server. Subclasses supply
 * ApplyLocalChanges, ExecuteApiOperation and RollbackLocalChanges. Each Handle helper loads the
 * audit data by key, runs one hook on it and writes it back. Online, the local change is applied
 * first, then the API call and AfterExecuteApiOperation; on any exception the rollback hook runs
 * and the exception is rethrown. Offline, only the local change is applied, and a
 * DelayedModifyAuditOperation wrapping this instance is returned.
 */
using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Operations.LAP
{
    public abstract class ModifyAuditOperation : Operation
    {
        /// <summary>
        /// Shared finished task for hooks that have nothing to await.
        /// </summary>
        public static readonly Task CompletedTask = Task.FromResult(true);


        public long AuditId { get; set; }
        public Guid CustomerId { get; set; }

        protected ModifyAuditOperation(long auditId, Guid customerId)
        {
            AuditId = auditId;
            CustomerId = customerId;
        }

        protected abstract Task ApplyLocalChanges(ObjectCache cache, AuditData audit);
        public abstract Task ExecuteApiOperation(GMApiClient api);
        public abstract Task RollbackLocalChanges(ObjectCache cache, AuditData cachedAudit);

        protected async Task HandleLocalChanges(ObjectCache cache, string auditCacheKey)
        {
            AuditData cachedAudit = await cache.GetObject<AuditData>(auditCacheKey);
            await ApplyLocalChanges(cache, cachedAudit);
            await cache.InsertObject(auditCacheKey, cachedAudit);
        }

        protected async Task HandleAfterExecution(ObjectCache cache, string auditCacheKey)
        {
            AuditData cachedAudit = await cache.GetObject<AuditData>(auditCacheKey);

            await AfterExecuteApiOperation(cache, cachedAudit);
            await cache.InsertObject(auditCacheKey, cachedAudit);
        }

        protected async Task HandleRollback(ObjectCache cache, string auditCacheKey)
        {
            AuditData cachedAudit = await cache.GetObject<AuditData>(auditCacheKey);

            await RollbackLocalChanges(cache, cachedAudit);
            await cache.InsertObject(auditCacheKey, cachedAudit);
        }

        public override async Task ExecuteOnline(ObjectCache cache, ServerIntegration.GMApiClient api)
        {
            string cacheKey = cache.CreateKeyForAuditData(AuditId, CustomerId);

            // This runs outside the try, so if applying local changes throws, no rollback is
            // attempted.
            await HandleLocalChanges(cache, cacheKey);

            try
            {
                await ExecuteApiOperation(api);

                await HandleAfterExecution(cache, cacheKey);
            }
            catch (Exception)
            {
                // Rollback also runs when HandleAfterExecution fails after the server call has
                // succeeded.
                await HandleRollback(cache, cacheKey);
                throw;
            }
        }

        public override async Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            string cacheKey = cache.CreateKeyForAuditData(AuditId, CustomerId);

            AuditData cachedAudit = await cache.GetObject<AuditData>(cacheKey);
            await ApplyLocalChanges(cache, cachedAudit);
            await cache.InsertObject(cacheKey, cachedAudit);
            return new DelayedModifyAuditOperation(this);
        }

        /// <summary>
        /// No-op by default; subclasses override it to fold server results into the cached audit.
        /// </summary>
        public virtual Task AfterExecuteApiOperation(ObjectCache cache, AuditData cachedAudit)
        {
            return CompletedTask;
        }
    }
}
