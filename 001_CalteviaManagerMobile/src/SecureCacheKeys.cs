/*
 * Supplies the fixed cache key under which the auth token is stored.
 */
namespace Caltevia.Manager.Mobile
{
    public static class SecureCacheKeys
    {
        public static string CreateKeyForAuthToken()
        {
            return "authtoken";
        }
    }
}
