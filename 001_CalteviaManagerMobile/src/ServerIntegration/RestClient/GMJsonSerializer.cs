/*
 * Shared JSON settings that omit null properties. DefaultSerializer builds a new serializer from
 * them on each call, so changing the public field affects later calls.
 */
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.ServerIntegration.RestClient
{
    public class GMJsonSerializer
    {
        public static JsonSerializerSettings DefaultSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public static JsonSerializer DefaultSerializer()
        {
            return JsonSerializer.CreateDefault(DefaultSettings);
        }
    }
}
