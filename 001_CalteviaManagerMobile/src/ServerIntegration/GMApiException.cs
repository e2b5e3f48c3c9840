/*
 * Exception for failed API calls that carries the HTTP status and the error body, and uses the
 * body's Error text as the exception message.
 */
using System;
using System.Net;

namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public class GMApiException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public GMApiErrorAM Error { get; private set; }

        /// <summary>
        /// True for any status outside the request-error list, such as 500 or 0, and false for 404.
        /// The retry policies use IsRetryableErrorCode instead.
        /// </summary>
        public bool IsRetryable => !StatusCode.IsRequestError() || StatusCode == (HttpStatusCode)0;

        public GMApiException(HttpStatusCode errorCode) : this(errorCode, new GMApiErrorAM())
        {
        }

        public GMApiException(HttpStatusCode errorCode, GMApiErrorAM error) : this(errorCode, error, null)
        {
        }

        /// <summary>
        /// error must not be null, because its Error text is read for the base message.
        /// </summary>
        public GMApiException(HttpStatusCode errorCode, GMApiErrorAM error, Exception innerExeption) : base(error.Error, innerExeption)
        {
            StatusCode = errorCode;
            Error = error;
        }

        private GMApiException()
        {
            // Leave empty on purpose...
        }

        private GMApiException(string message)
        {
        }

        private GMApiException(string message, Exception innerException)
        {
        }
    }
}
