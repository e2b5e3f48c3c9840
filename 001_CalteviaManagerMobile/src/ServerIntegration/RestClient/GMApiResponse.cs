/*
 * Wraps an HTTP response together with its body and timing figures. GMApiResponse keeps the raw
 * bytes and decodes them to text on demand. GMApiResponse<TResult> deserializes the JSON bodies of
 * success or 409 responses into Data. The null variants stand in where there is no response at
 * all, and report status 0 and -1 for every figure. Each Create reads the whole body and then
 * fills in round-trip size, time, server time and transfer rate.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Extensions;
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.ServerIntegration.RestClient
{
    /// <summary>
    /// HttpStatusCodeExtensions counts status 0 as an error and as retryable.
    /// </summary>
    class GMApiNullResponse : IGMApiResponse
    {
        public HttpStatusCode StatusCode => (HttpStatusCode)0;

        public string RawContent => null;

        public byte[] RawBytes => null;

        public string ContentType => null;

        public long TransferRate => -1;

        public long RoundTripSize => -1;

        public long RoundTripTime => -1;

        public long ServerProcessingTime => -1;
    }

    class GMApiNullResponse<TResult> : GMApiNullResponse, IGMApiResponse<TResult>
    {
        public TResult Data => default;
    }

    class GMApiResponse : IGMApiResponse
    {
        /// <summary>
        /// Decodes RawBytes once, on the first RawContent read, and reuses the text afterwards.
        /// </summary>
        readonly Lazy<string> lazyStringContent;

        public HttpResponseMessage Response { get; }
        public HttpStatusCode StatusCode => Response.StatusCode;

        public long TransferRate { get; internal set; }
        public long RoundTripSize { get; internal set; }
        public long RoundTripTime { get; internal set; }
        public long ServerProcessingTime { get; internal set; }

        string InitStringContent()
        {
            // RawBytes is null when the typed response deserialized the body into Data, because
            // that path keeps no bytes.
            if (RawBytes == null)
            {
                return null;
            }

            // Always decodes as UTF-8, whatever charset the Content-Type names.
            return Encoding.UTF8.GetString(RawBytes, 0, RawBytes.Length);
        }

        public string RawContent => lazyStringContent.Value;
        public byte[] RawBytes { get; }
        public string ContentType => Response.Content?.Headers?.ContentType?.MediaType;

        protected GMApiResponse(HttpResponseMessage response, byte[] byteContent)
        {
            Response = response;
            RawBytes = byteContent;
            lazyStringContent = new Lazy<string>(InitStringContent);

            // -1 marks a figure as unknown until Create fills it in.
            TransferRate = -1L;
            RoundTripSize = -1L;
            RoundTripTime = -1L;
            ServerProcessingTime = -1L;
        }

        public async static Task<GMApiResponse> Create(HttpResponseMessage response, long requestSize, long roundTripTime)
        {
            var byteContent = await response.Content.ReadAsByteArrayAsync();
            var apiResponse = new GMApiResponse(response, byteContent);
            // Adds request bytes and response bytes, as counted by the message extension helpers.
            apiResponse.RoundTripSize = requestSize + response.GetResponseSize();
            apiResponse.RoundTripTime = roundTripTime;
            apiResponse.ServerProcessingTime = response.GetServerProcessingTime();
            apiResponse.TransferRate = CalculateTransferRate(apiResponse.RoundTripSize, apiResponse.RoundTripTime, apiResponse.ServerProcessingTime);
            return apiResponse;
        }

        /// <summary>
        /// Gives size per second of network time, with server time taken out of the round trip.
        /// Example: 50000 bytes over a 600 ms round trip with 100 ms of server time gives 50000 /
        /// 0.5 = 100000. An unknown server time (-1) makes the rate -1.
        /// </summary>
        protected static long CalculateTransferRate(long size, long time, long serverProsessingTime)
        {
            if (serverProsessingTime == -1)
            {
                return -1L;
            }

            return (long)(size / ((time - serverProsessingTime) / (double)1000));
        }
    }

    class GMApiResponse<TResult> : GMApiResponse, IGMApiResponse<TResult>
    {
        /// <summary>
        /// Compared with the media type by exact string equality; the media type excludes
        /// parameters such as charset.
        /// </summary>
        static readonly string[] JsonContentTypes = new string[] { "application/json", "text/json", "text/x-json", "text/javascript", "*+json"};

        public TResult Data { get; }

        /// <summary>
        /// Typed path: the base gets no bytes, so RawBytes and RawContent are null while Data holds
        /// the result.
        /// </summary>
        protected GMApiResponse(HttpResponseMessage response, TResult data) : base(response, null)
        {
            Data = data;
        }

        /// <summary>
        /// Raw path: Data keeps its default value and the body is in RawBytes.
        /// </summary>
        protected GMApiResponse(HttpResponseMessage response, byte[] byteContent) : base(response, byteContent)
        {
        }

        public async static Task<GMApiResponse<TResult>> Create(HttpResponseMessage response, long requestSize, long roundTripTime)
        {
            // 409 Conflict responses are deserialized the same way as success responses.
            var allowedErrorCodes = new HttpStatusCode[]
            {
                HttpStatusCode.Conflict
            };

            var contentType = response.Content.Headers?.ContentType?.MediaType;

            // Example: a 200 with application/json fills Data. A 404 with JSON, or a 200 with
            // text/plain, takes the raw branch and leaves Data at its default.
            if ((response.IsSuccessStatusCode || allowedErrorCodes.Contains(response.StatusCode))
                && contentType != null
                && JsonContentTypes.Contains(contentType))
            {
                var content = await ReadObjectFromContent(response);
                var apiResponse = new GMApiResponse<TResult>(response, content);
                apiResponse.RoundTripSize = requestSize + response.GetResponseSize();
                apiResponse.RoundTripTime = roundTripTime;
                apiResponse.ServerProcessingTime = response.GetServerProcessingTime();
                apiResponse.TransferRate = CalculateTransferRate(apiResponse.RoundTripSize, apiResponse.RoundTripTime, apiResponse.ServerProcessingTime);
                return apiResponse;
            }
            else
            {
                var byteContent = await response.Content.ReadAsByteArrayAsync();
                var apiResponse = new GMApiResponse<TResult>(response, byteContent);
                apiResponse.RoundTripSize = requestSize + response.GetResponseSize();
                apiResponse.RoundTripTime = roundTripTime;
                apiResponse.ServerProcessingTime = response.GetServerProcessingTime();
                apiResponse.TransferRate = CalculateTransferRate(apiResponse.RoundTripSize, apiResponse.RoundTripTime, apiResponse.ServerProcessingTime);
                return apiResponse;
            }
        }

        /// <summary>
        /// Deserializes straight from the response stream with the shared serializer, without
        /// building a string first.
        /// </summary>
        private async static Task<TResult> ReadObjectFromContent(HttpResponseMessage response)
        {
            using (var stream = await response.Content.ReadAsStreamAsync())
            using (var sr = new System.IO.StreamReader(stream))
            using (var jsonTextReader = new Newtonsoft.Json.JsonTextReader(sr))
            {
                return GMJsonSerializer.DefaultSerializer().Deserialize<TResult>(jsonTextReader);
            }
        }
    }
}
