/*
 * Callback that receives data-updated arguments when offline operations are executed.
 */
namespace Caltevia.Manager.Mobile.Services
{
    public interface IOfflineOperationListener
    {
        void OfflineOperationsExecuted( DataUpdatedArgs args );
    }
}
