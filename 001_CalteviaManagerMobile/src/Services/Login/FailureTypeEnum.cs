/*
 * Login failure kinds. InvalidLogin is zero and the default.
 */
namespace Caltevia.Manager.Mobile.Services.Login
{
    public enum FailureTypeEnum
    {
        InvalidLogin,
        ConnectionError,
        Unknown
    }
}
