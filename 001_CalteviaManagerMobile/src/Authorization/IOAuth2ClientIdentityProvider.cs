/*
 * Supplies OAuth2 client identity settings through one synchronous getter.
 */
namespace Caltevia.Manager.Mobile.Authorization
{
    public interface IOAuth2ClientIdentityProvider
    {
        OAuth2ClientIdentity GetIdentitySettings();
    }
}
