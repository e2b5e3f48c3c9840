/*
 * Contract for turning a message string into a GMNotification, optionally under a given
 * notification id.
 */
using Caltevia.Manager.Mobile.Model;
using System;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Forms.Services
{
    public interface INotificationService
    {
        Task<GMNotification> ProcessNotification(string message);
        Task<GMNotification> ProcessNotification(string message, Guid notificationId);
    }
}
