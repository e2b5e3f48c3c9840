/*
 * Pairs a release version and a minimum mobile version, both kept as strings.
 */
namespace Caltevia.Manager.Model.RestModel.Common
{
    public class MobileVersionRm
    {
        public string MobileReleaseVersion { get; set; }
        public string MobileMinimumVersion { get; set; }
    }
}
