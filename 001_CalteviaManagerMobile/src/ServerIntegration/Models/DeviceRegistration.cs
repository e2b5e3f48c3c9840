using System;

namespace Caltevia.Manager.Mobile.ServerIntegration.Models
{
    public class DeviceRegistration
    {
        /// <summary>
        /// Device platform/OS.
        /// </summary>
        public enum NotificationPlatform
        {
            /// <summary>
            /// Numbers are set explicitly and not in declaration order, so keep each value when
            /// adding or reordering members.
            /// </summary>
            Bdu = 6,
            Adm = 5,
            Apns = 2,
            Gcm = 4,
            Mpns = 3,
            Wns = 1,
            Fcm = 7
        }

        /// <summary>
        /// String representing <see cref="NotificationPlatform"/>.
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Push messaging handle (FCM token for Firebase).
        /// </summary>
        public string Handle { get; set; }

        public string[] Tags { get; set; }
    }
}
