/*
 * Builds API requests against BaseUrl and sends them through one HttpClient, timing each send and
 * turning the HTTP response into a GMApiResponse. Callers create a request, add headers, then call
 * an ExecuteRequestAsync overload. The untyped overload keeps only raw bytes, while the typed one
 * may deserialize JSON into Data. Error statuses come back as response objects and are not thrown
 * here.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Caltevia.Manager.Mobile.ServerIntegration.RestClient
{
    public class GMRestClient : IRestClient
    {
        /// <summary>
        /// One HttpClient serves this client for its whole lifetime and is not disposed here.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "http client is shared")]
        private System.Net.Http.HttpClient _httpClient;

        public GMRestClient()
        {
            _httpClient = new HttpClient();
            // A send that runs past three minutes ends in TaskCanceledException, which the retry
            // policies treat as retryable.
            _httpClient.Timeout = TimeSpan.FromMinutes(3);
        }

        public string BaseUrl { get; set; }

        public IGMApiRequest CreateRequest(string resource, string method, object body = null)
        {
            // Example: BaseUrl B and resource "meters" give "B/meters".
            var request = new GMApiRequest(BaseUrl + "/" + resource, method);

            // On GET the body object becomes query parameters, a string becomes text content, and
            // anything else becomes JSON.
            if (body != null)
            {
                if (request.Method == HttpMethod.Get)
                {
                    request.AddQueryParameters(body);
                }
                else if (body is string)
                {
                    request.SetTextContent(body as string);
                }
                else
                {
                    request.SetJsonContent(body);
                }
            }

            return request;
        }

        public IGMApiRequest CreateUploadRequest(string resource, string method, byte[] body, object queryParameters = null)
        {
            var request = new GMApiRequest(BaseUrl + "/" + resource, method);

            // Both calls accept null: no query parameters are added, and a null body leaves the
            // request without content.
            request.AddQueryParameters(queryParameters);

            request.SetByteContent(body);

            return request;
        }

        public async Task<IGMApiResponse> ExecuteRequestAsync(IGMApiRequest restRequest, CancellationToken token)
            => await ExecuteWithTransferRateCalculation<GMApiResponse>(restRequest, token, async (response, requestSize, roundTripTime) =>
            {
                return await GMApiResponse.Create(response, requestSize, roundTripTime);
            }).ConfigureAwait(false);

        public async Task<IGMApiResponse<TResult>> ExecuteRequestAsync<TResult>(IGMApiRequest restRequest, CancellationToken token)
            => await ExecuteWithTransferRateCalculation<GMApiResponse<TResult>>(restRequest, token, async (response, requestSize, roundTripTime) =>
            {
                return await GMApiResponse<TResult>.Create(response, requestSize, roundTripTime);
            }).ConfigureAwait(false);

        /// <summary>
        /// Shared by both ExecuteRequestAsync overloads; createResponse decides which response type
        /// is built.
        /// </summary>
        private async Task<T> ExecuteWithTransferRateCalculation<T>(IGMApiRequest restRequest, CancellationToken cancellationToken, Func<HttpResponseMessage, long, long, Task<T>> createResponse)
        {
            // An HttpRequestMessage can be sent only once, so a retry must build a new request
            // rather than resend this one.
            var request = GetRequestImpl(restRequest);
            
            long size = 0;
            var roundTripTimer = Stopwatch.StartNew();
            // With the default completion option, SendAsync waits until the response body is
            // buffered, so the measured time includes the download.
            var httpResponse = await _httpClient.SendAsync(request.HttpRequest, cancellationToken).ConfigureAwait(false);
            var roundTripTime = roundTripTimer.ElapsedMilliseconds;
            size = request.HttpRequest.GetRequestSize();
            return await createResponse(httpResponse, size, roundTripTime).ConfigureAwait(false);
        }

        /// <summary>
        /// Only GMApiRequest works, because its wrapped HttpRequestMessage is what gets sent; any
        /// other IGMApiRequest type throws.
        /// </summary>
        private GMApiRequest GetRequestImpl(IGMApiRequest apiRequest)
        {
            var request = apiRequest as GMApiRequest;
            if (!(apiRequest is GMApiRequest))
            {
                throw new Exception("Unexpected request type!");
            }

            return request;
        }
    }
}
