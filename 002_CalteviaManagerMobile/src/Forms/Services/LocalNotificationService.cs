/*
 * Stores an incoming notification locally as unread, then broadcasts "NEW-NOTIFICATION" through
 * MessagingCenter so listeners can refresh.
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
    public class LocalNotificationService
    {
        private readonly LocalRepository repo;
        private IDebugLogger logger;

        public LocalNotificationService(LocalRepository repo, IDebugLogger logger)
        {
            this.repo = repo;
            this.logger = logger;
        }

        public async Task ReceiveNotification(GMNotification notification)
        {
            // Receipt time is set to now, the notification is marked unread and the server id is
            // cleared, whatever the payload carried.
            notification.ReceivedAt = DateTime.UtcNow;
            notification.ReadAt = null;
            notification.ServerId = Guid.Empty;
            await repo.SaveNotification(notification);
            logger.Log("Notification saved");
            // The message is sent only after the save has completed, so listeners that read the
            // repository find the new entry.
            MessagingCenter.Send(this, "NEW-NOTIFICATION");
        }

        public void ReadNotification()
        {
            
        }
    }
}
