/*
 * Holds an OAuth2 authority, client id and client secret as settable properties.
 */
namespace Caltevia.Manager.Mobile.Authorization
{
    public class OAuth2ClientIdentity
    {
        public string Authority { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }
    }
}
