/*
 * Contract for view models with a settable FromNotification flag.
 */
namespace Caltevia.Manager.Mobile.Forms.ViewModels
{
    public interface INotificationTarget
    {
        bool FromNotification { get; set; }
    }
}
