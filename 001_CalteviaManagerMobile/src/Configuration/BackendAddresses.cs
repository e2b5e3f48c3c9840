/*
 * Holds default identity provider and API base addresses, their host prefixes, and a display title
 * for the default backend.
 */
namespace Caltevia.Manager.Mobile.Configuration
{
	public static class BackendAddresses
    {
        public const string DefaultIdpAddress = "https://idp.propertyhub.example";
        public const string DefaultApiAddress = "https://api.propertyhub.example/api/v1";

		public const string DefaultIdpPrefix = "idp";
		public const string DefaultApiPrefix = "api";

		public const string DefaultAddressTitle = "propertyhub.example";
	}
}
