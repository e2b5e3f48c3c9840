/*
 * Each response metric uses -1 as its not-supported value, so check for it before using a metric.
 * The header constant names the processing-time header.
 */
namespace Caltevia.Manager.Mobile.ServerIntegration.RestClient
{
    public static class ResponseConstants
    {
        public const long TRANSFERRATE_NOTSUPPORTED = -1;
        public const long ROUNDTRIPSIZE_NOTSUPPORTED = -1;
        public const long ROUNDTRIPTIME_NOTSUPPORTED = -1;
        public const long GM_PROCESSINGTIME_NOTSUPPORTED = -1;
        public const string GM_PROCESSINGTIME_HEADER = "X-GM-ProcessingTime";
    }
}
