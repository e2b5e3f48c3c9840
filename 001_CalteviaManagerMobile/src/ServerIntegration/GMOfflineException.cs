/*
 * Declares a serializable exception type that can carry an optional message and inner exception,
 * and that runtime serialization can rebuild.
 */
using System;

namespace Caltevia.Manager.Mobile.ServerIntegration
{
    [Serializable]
    class GMOfflineException : Exception
    {
        public GMOfflineException()
        {
        }

        public GMOfflineException(string message) : base(message)
        {
        }

        public GMOfflineException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Runtime serialization calls this constructor to restore the exception from stored
        /// SerializationInfo; the [Serializable] attribute alone does not supply it.
        /// </summary>
        protected GMOfflineException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
