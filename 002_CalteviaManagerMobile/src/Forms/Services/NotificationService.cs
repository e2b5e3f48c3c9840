/*
 * Turns a JSON notification payload into a GMNotification with the given or a new id. Unread
 * notifications are handed to LocalNotificationService for storage. If the container cannot supply
 * that service, one is built by hand; if that also fails, nothing is stored but the parsed
 * notification is still returned.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using Caltevia.Manager.Mobile.Api;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    public class NotificationService : INotificationService
    {

        public NotificationService(IDebugLogger logger)
        {
            this.logger = logger;
        }

        private IDebugLogger logger;

        public async Task<GMNotification> ProcessNotification(string message)
        {
            // Without a caller-supplied id, a random Guid is generated.
            return await ProcessNotification(message, Guid.NewGuid());
        }

        public async Task<GMNotification> ProcessNotification(string message, Guid notificationId)
        {
            var notif = JsonConvert.DeserializeObject<GMNotification>(message);
            // The supplied id replaces any id carried in the JSON.
            notif.Id = notificationId;
            LocalNotificationService service = null;
            try
            {
                // Resolution throws when the container has no usable registration. The catch then
                // builds the service directly.
                service = FreshIOC.Container.Resolve<LocalNotificationService>();
            }
            catch (Exception ex)
            {
                logger.Log("Booting notification service");
                service = BootNotificationService();
            }
            if (service != null)
            {
                // Notifications that arrive with ReadAt already set are returned without being
                // stored.
                if (notif.ReadAt == null)
                    await service.ReceiveNotification(notif);
            }
            return notif;
        }

        /// <summary>
        /// Returns null when LocalRepository cannot be resolved, and the caller treats null as
        /// "skip saving".
        /// </summary>
        private LocalNotificationService BootNotificationService()
        {
            try
            {
                return new LocalNotificationService(FreshIOC.Container.Resolve<LocalRepository>(), logger);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
    }
}
