/*
 * Adds a bearer token, the current culture name as Accept-Language, and the customer id header
 * when one is given, then returns the same request for chaining.
 */
using System;

namespace Caltevia.Manager.Mobile.ServerIntegration.RestClient
{
    public static class GMApiRequestExtensions
    {
        public static IGMApiRequest SetHeaders(this IGMApiRequest request, Guid? customerId, string accessToken, ILocalization localization)
        {
            request.AddHeader("Authorization", "Bearer " + accessToken);
            request.AddHeader("Accept-Language", localization.Culture.Name);

            if (customerId.HasValue)
            {
                request.AddHeader("X-CustomerId", customerId.ToString());
            }

            return request;
        }
    }
}
