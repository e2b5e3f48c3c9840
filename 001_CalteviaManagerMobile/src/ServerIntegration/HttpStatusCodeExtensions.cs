/*
 * Sorts HTTP status codes into request errors, server errors and codes worth retrying, by
 * membership in three fixed lists. Status 0 is what GMApiNullResponse reports when there is no
 * real response. It counts as an error and as retryable, but not as a request error.
 */
using System.Linq;
using System.Net;

namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public static class HttpStatusCodeExtensions
    {
        static readonly HttpStatusCode[] serverErrorCodes = new[]
        {
            HttpStatusCode.InternalServerError,
            HttpStatusCode.NotImplemented,
            HttpStatusCode.BadGateway,
            HttpStatusCode.ServiceUnavailable,
            HttpStatusCode.GatewayTimeout,
            HttpStatusCode.HttpVersionNotSupported
        };

        static readonly HttpStatusCode[] requestErrorCodes = new[]
        {
            HttpStatusCode.BadRequest,
            HttpStatusCode.Unauthorized,
            HttpStatusCode.PaymentRequired,
            HttpStatusCode.Forbidden,
            HttpStatusCode.NotFound,
            HttpStatusCode.MethodNotAllowed,
            HttpStatusCode.NotAcceptable,
            HttpStatusCode.ProxyAuthenticationRequired,
            HttpStatusCode.RequestTimeout,
            HttpStatusCode.Gone,
            HttpStatusCode.LengthRequired,
            HttpStatusCode.PreconditionFailed,
            HttpStatusCode.RequestEntityTooLarge,
            HttpStatusCode.RequestUriTooLong,
            HttpStatusCode.UnsupportedMediaType,
            HttpStatusCode.RequestedRangeNotSatisfiable,
            HttpStatusCode.ExpectationFailed
        };

        /// <summary>
        /// Mixes transient server codes with some 4xx codes. 501 and 505 are server errors that are
        /// not retried, and 400 and 404 are request errors that are not retried either.
        /// </summary>
        static readonly HttpStatusCode[] retryableErrorCodes = new[]
        {
            HttpStatusCode.InternalServerError,
            HttpStatusCode.BadGateway,
            HttpStatusCode.ServiceUnavailable,
            HttpStatusCode.GatewayTimeout,

            HttpStatusCode.Unauthorized,
            HttpStatusCode.PaymentRequired,
            HttpStatusCode.Forbidden,
            HttpStatusCode.ProxyAuthenticationRequired,
            HttpStatusCode.RequestTimeout,
            HttpStatusCode.PreconditionFailed
        };

        public static bool IsRequestError(this HttpStatusCode statusCode)
        {
            return requestErrorCodes.Contains(statusCode);
        }

        public static bool IsErrorCode(this HttpStatusCode statusCode)
        {
            // A status in neither list, such as 409 Conflict or 200, is not an error here.
            return requestErrorCodes.Contains(statusCode) || serverErrorCodes.Contains(statusCode) || statusCode == (HttpStatusCode)0;
        }

        public static bool IsRetryableErrorCode(this HttpStatusCode statusCode)
        {
            // Example: 503 and 401 give true, while 501 and 404 give false.
            return retryableErrorCodes.Contains(statusCode) || statusCode == (HttpStatusCode)0;
        }
    }
}
