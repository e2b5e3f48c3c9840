/*
 * Asks the server to copy an audit point and puts the returned copy into the cached audit data, in
 * the group that holds the original point. ExecuteOnline calls the API first, then adds the point
 * through HandleAfterExecution, then runs HandleLocalChanges, which does nothing here. On any
 * failure, rollback removes the copy if one was received, and the exception is rethrown.
 */
using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Model;
using System.Collections.Generic;
using System.Linq;

namespace Caltevia.Manager.Mobile.Operations.LAP
{
    public class DuplicateAuditPointOperation : ModifyAuditOperation
    {
        public long AuditPointId { get; set; }
        public AuditPoint NewPoint { get; set; }

        public DuplicateAuditPointOperation(long auditId, long auditPointId, Guid customerId) : base(auditId, customerId)
        {
            AuditPointId = auditPointId;
        }

        /// <summary>
        /// The API call comes first because the copy's Id only exists once the server has answered;
        /// no local change is made before then.
        /// </summary>
        public override async Task ExecuteOnline(ObjectCache cache, ServerIntegration.GMApiClient api)
        {
            string cacheKey = cache.CreateKeyForAuditData(AuditId, CustomerId);
            try
            {
                await ExecuteApiOperation(api);

                await HandleAfterExecution(cache, cacheKey);
                await HandleLocalChanges(cache, cacheKey);
            }
            catch
            {
                await HandleRollback(cache, cacheKey);
                throw;
            }
        }

        public async override Task ExecuteApiOperation(ServerIntegration.GMApiClient api)
        {
            NewPoint = await api.DuplicateAuditPoint(AuditPointId, CustomerId);
        }

        public override Task AfterExecuteApiOperation(ObjectCache cache, AuditData cachedAudit)
        {
            // First throws InvalidOperationException when no cached group contains the original
            // point.
            cachedAudit.Groups
                .First(g => g.Points.Any(p => p.Id == AuditPointId))
                .Points.Add(NewPoint);

            return base.AfterExecuteApiOperation(cache, cachedAudit);
        }

        public override Task RollbackLocalChanges(ObjectCache cache, AuditData cachedAudit)
        {
            // NewPoint is still null when the API call failed, so nothing was added and nothing
            // needs removing.
            if (NewPoint != null)
            {
                var group = cachedAudit.Groups.First(g => g.Points.Any(p => p.Id == AuditPointId));

                AuditPoint newPoint = group.Points.FirstOrDefault(p => p.Id == NewPoint.Id);
                group.Points.Remove(newPoint);
            }
            return CompletedTask;
        }

        protected override Task ApplyLocalChanges(ObjectCache cache, AuditData audit)
        {
            return CompletedTask;
        }
    }
}
