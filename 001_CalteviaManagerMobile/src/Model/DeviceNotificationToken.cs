/*
 * Cached wrapper around a single device token string.
 */
using Newtonsoft.Json;

namespace Caltevia.Manager.Mobile.Model
{
    public class DeviceNotificationToken : Cacheable
    {
        public string DeviceToken { get; set; }
    }
}
