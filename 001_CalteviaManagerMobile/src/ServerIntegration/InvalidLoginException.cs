/*
 * API exception with a fixed 401 status and an empty error body.
 */
using System.Net;

namespace Caltevia.Manager.Mobile.ServerIntegration
{
    public class InvalidLoginException : GMApiException
    {
        public InvalidLoginException() : base(HttpStatusCode.Unauthorized)
        {
        }
    }
}
