/*
 * Cached release and minimum app version strings.
 */
namespace Caltevia.Manager.Mobile.Model
{
    public class MobileVersion : Cacheable
    {
        public string MobileReleaseVersion { get; set; }
        public string MobileMinimumVersion { get; set; }
    }
}
