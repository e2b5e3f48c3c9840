/*
 * Checks that a BackendAddress made from a bare host, or from the host with a "#." prefix, gives
 * https endpoints on its idp. and api. subdomains, the API under /api/v1.
 */
using Caltevia.Manager.Mobile.Model;
using Xunit;

namespace Caltevia.Manager.Mobile.Tests
{
    public class BackendAddressTests
    {
        [Theory]
        [InlineData("example.org", "https://idp.example.org", "https://api.example.org/api/v1")]
        [InlineData("#.example.org", "https://idp.example.org", "https://api.example.org/api/v1")]
        public void EndpointsFollowTheAddressForm(string addressString, string idp, string api)
        {
            var address = new BackendAddress(addressString, "g");

            Assert.Equal(idp, address.IdpAddress);
            Assert.Equal(api, address.ApiAddress);
        }
    }
}
