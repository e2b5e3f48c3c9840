/*
 * Estimates the size of HTTP requests and responses from their headers, and reads a server timing
 * header. Header size counts the characters in names and values, and body size comes from the
 * Content-Length header rather than from reading the content.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Caltevia.Manager.Mobile.Extensions
{
    public static class HttpClientExtensions
    {

        public static long GetHeadersSize(this HttpHeaders headers)
        {
            if (headers == null) return 0;
            // Adds the character lengths of each name and all its values, without separators. For
            // example, "Accept: application/json" counts 6 + 16 = 22.
            return headers.Select(h => h.Key.Length + h.Value.Select(v => v.Length).Sum()).Sum();
        }

        public static long GetRequestSize(this HttpRequestMessage request)
        {
            // With no Content, contentHeaders is null and both content-based terms return 0, so
            // only the request's own headers are counted.
            var contentHeaders = request.Content?.Headers;
            return contentHeaders.GetContentLength() + contentHeaders.GetHeadersSize() + request.Headers.GetHeadersSize();
        }

        public static long GetResponseSize(this HttpResponseMessage response)
        {
            var contentHeaders = response.Content?.Headers;
            return contentHeaders.GetContentLength() + contentHeaders.GetHeadersSize() + response.Headers.GetHeadersSize();
        }

        public static long GetContentLength(this HttpContentHeaders headers)
        {
            if (headers == null) return 0L;
            long contentLength = 0L;
            if (headers.Contains("Content-Length"))
            {
                // If parsing fails, TryParse leaves contentLength at 0, so a malformed header
                // counts as an empty body.
                long.TryParse(headers.GetValues("Content-Length").FirstOrDefault(), out contentLength);   
            }
            return contentLength;

        }

        public static long GetServerProcessingTime(this HttpResponseMessage response)
        {
            long processingTime = 0L;
            // A missing header returns -1, while a present but unparsable value returns 0 from
            // TryParse, so callers can tell the two cases apart.
            if (response.Headers.Contains("X-GM-ProcessingTime"))
            {
                long.TryParse(response.Headers.GetValues("X-GM-ProcessingTime").FirstOrDefault(), out processingTime);
            } else
            {
                return -1;
            }
            return processingTime;
        }
    }
}
