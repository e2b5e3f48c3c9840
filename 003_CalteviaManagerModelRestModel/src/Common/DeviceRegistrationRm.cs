using System;
using System.ComponentModel.DataAnnotations;

namespace Caltevia.Manager.Model.RestModel.Common
{
    /// <summary>
    /// Information about a device registration.
    /// </summary>
    public class DeviceRegistrationRm
    {
        /// <summary>
        /// Notification platform of this registration.
        /// </summary>
        [Required]
        public NotificationPlatformRm Platform { get; set; }

        /// <summary>
        /// Device handle received from the service.
        /// </summary>
        [Required]
        public String Handle { get; set; }

        /// <summary>
        /// Tags to be associated with this registration.
        /// </summary>
        public String[] Tags { get; set; }
    }
}
