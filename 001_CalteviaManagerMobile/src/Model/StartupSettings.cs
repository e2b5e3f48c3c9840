/*
 * Holds a nullable notification Guid and string data, without deriving from Cacheable.
 */
namespace Caltevia.Manager.Mobile.Model
{
    using System;

    public class StartupSettings
    {
        public Guid? NotificationId { get; set; }

        public string NotificationData { get; set; }

    public StartupSettings()
        {
        }
    }
}
