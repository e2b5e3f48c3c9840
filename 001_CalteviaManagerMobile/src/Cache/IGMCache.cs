/*
 * Groups the audit cache and the operation cache behind one dependency.
 */
using Caltevia.Manager.Mobile.Api;


namespace Caltevia.Manager.Mobile.Cache
{
	public interface IGMCache
	{
		IAuditCache   AuditCache { get; }
		IOperationCache OperationCache { get; }
	}
}
