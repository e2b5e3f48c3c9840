/*
 * Returns a new, fixed OAuth2 client identity for Android on each call, with an empty authority,
 * the client id mobileAndroid and a constant client secret.
 */
using Caltevia.Manager.Mobile.Authorization;
using System;

namespace Caltevia.Manager.Mobile.Droid.Services
{
    public class AndroidOAuth2ClientIdentityProvider : IOAuth2ClientIdentityProvider
    {
        public OAuth2ClientIdentity GetIdentitySettings()
        {
            return new OAuth2ClientIdentity
            {
                Authority = String.Empty,
                ClientId = "mobileAndroid",
                ClientSecret = "YOUR_CLIENT_SECRET"
            };
        }
    }
}
