/*
 * Push notification platforms, numbered from 1, so a default zero matches no member.
 */
namespace Caltevia.Manager.Model.RestModel.Common
{
    public enum NotificationPlatformRm
    {
        Wns = 1,
        Apns = 2,
        Mpns = 3,
        Gcm = 4,
        Adm = 5,
        Bdu = 6
    }
}
