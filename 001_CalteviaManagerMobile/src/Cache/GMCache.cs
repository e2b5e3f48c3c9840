/*
 * Groups the audit and operation caches behind IGMCache; both come from the constructor and remain
 * reassignable.
 */
namespace Caltevia.Manager.Mobile.Cache
{
    public class GMCache:IGMCache
    {
        public GMCache(IAuditCache auditCache,IOperationCache operationCache)
        {

            AuditCache = auditCache;
            OperationCache = operationCache;
        }

        public IAuditCache AuditCache { get; set; }
        public IOperationCache OperationCache { get; set; }
    }
}
