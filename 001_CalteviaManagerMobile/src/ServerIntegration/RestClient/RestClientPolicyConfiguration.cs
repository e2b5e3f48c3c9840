/*
 * Registers two named Polly retry policies for REST calls: a fast exponential one for ordinary API
 * calls and a slower fixed schedule for file uploads. Both retry on network errors, on timeouts
 * that surface as TaskCanceledException, and on a GMApiException whose status IsRetryableErrorCode
 * accepts.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Polly;
using Polly.Retry;
using Polly.Registry;

namespace Caltevia.Manager.Mobile.ServerIntegration.RestClient
{
    public static class RestClientPolicyConfiguration
    {
        /// <summary>
        /// Keys under which callers fetch the policies from the registry.
        /// </summary>
        public const string APIRETRY_POLICY = "Foreground";
        public const string FILEUPLOADRETRY_POLICY = "FileUpload";

        public static PolicyRegistry Configure(PolicyRegistry registry)
        {
            // Five retries, where retry n waits 20 × 2^n ms: 40, 80, 160, 320 and 640 ms, about
            // 1.2 s of waiting in all.
            var wait = Policy
                   .Handle<HttpRequestException>()
                   .Or<TaskCanceledException>() // This will trigger a retry if timeout when writing content
                   .Or<GMApiException>(ex => ex.StatusCode.IsRetryableErrorCode())
                   .WaitAndRetryAsync(5,
                                      retryCount => TimeSpan.FromMilliseconds(10 * 2 * Math.Pow(2, retryCount)),
                                      (ex, timespan) =>
                                      {
                                      });

            var fileUploadRetry = Policy
                                   .Handle<HttpRequestException>()
                                   .Or<TaskCanceledException>() // This will trigger a retry if timeout when writing content
                                   .Or<GMApiException>(ex => ex.StatusCode.IsRetryableErrorCode())
                                   .WaitAndRetryAsync(new[]
                                    {
                                        TimeSpan.FromSeconds(3), // 1st retry after 3 seconds
                                        TimeSpan.FromSeconds(9), // 2nd retry after 9 seconds
                                        TimeSpan.FromSeconds(18) // 3rd retry after 18 seconds
                                    },
                                    (ex, timespan, context) =>
                                    {

                                    });

            // PolicyRegistry.Add throws if a key is already present, so Configure runs only once
            // per registry.
            registry.Add(APIRETRY_POLICY, wait);
            registry.Add(FILEUPLOADRETRY_POLICY, fileUploadRetry);

            return registry;
        }
    }
}
