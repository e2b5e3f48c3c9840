using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.ServerIntegration;

namespace Caltevia.Manager.Mobile.Operations
{
    /// <summary>
    /// An operation that can modify data within a cache.
    /// It is used to perform operations offline.
    /// It can either execute offline or delay an online action, in which case even editing locally stored data is optional.
    /// </summary>
    [OfflineActionMessage("OfflineOperationAddedToQueue", false)]
    public abstract class Operation
    {
        /// <summary>
        /// Runs the change against the server and then updates the cache.
        /// </summary>
        public abstract Task ExecuteOnline(ObjectCache cache, GMApiClient api);
        /// <summary>
        /// Changes only local data and returns the action to replay or roll back once the
        /// connection returns.
        /// </summary>
        public abstract Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache);
    }

    /// <summary>
    /// An exception that is thrown when an Operation is attempted, but it cannot be performed.
    /// Note that retryable errors should be dealt with by the delayed actions until they are doomed to failing.
    /// This exception means that the device is completely in the dark, and can't even begin to process the request.
    /// </summary>
    public class UnableToExecuteOfflineException : Exception
    {
        /// <summary>
        /// Passes a null inner exception to the main constructor.
        /// </summary>
        public UnableToExecuteOfflineException() : this(null)
        {
        }

        public UnableToExecuteOfflineException(Exception innerException) : base("Unable to execute this action offline.", innerException)
        {
        }
    }
}
