/*
 * Exception for a failed delayed update; each constructor chains down to the last, which hands
 * message and inner exception to Exception.
 */
using System;

namespace Caltevia.Manager.Mobile.Operations
{
    public class DelayedUpdateFailedException : Exception
    {
        /// <summary>
        /// Chains with a null inner exception, keeping the default message.
        /// </summary>
        public DelayedUpdateFailedException() : this(null)
        {
        }

        public DelayedUpdateFailedException(Exception innerException) : this("Delayed update action failed.", innerException)
        {
        }

        public DelayedUpdateFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
