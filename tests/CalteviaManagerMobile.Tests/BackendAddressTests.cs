using Caltevia.Manager.Mobile.Model;
using Xunit;

namespace Caltevia.Manager.Mobile.Tests
{
    public class BackendAddressTests
    {
        [Theory]
        [InlineData("example.org", "https://idp.example.org", "https://api.example.org/api/v1")]
        [InlineData("#.example.org", "https://idp.example.org", "https://api.example.org/api/v1")]
        [InlineData("http://127.0.0.1:5080, http://127.0.0.1:5080/api/v1", "http://127.0.0.1:5080", "http://127.0.0.1:5080/api/v1")]
        public void EndpointsFollowTheAddressForm(string addressString, string idp, string api)
        {
            var address = new BackendAddress(addressString, "g");

            Assert.Equal(idp, address.IdpAddress);
            Assert.Equal(api, address.ApiAddress);
        }
    }
}
