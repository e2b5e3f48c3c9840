/*
 * Gathers the key strings used to store and read the logged-in user's name and id, connection
 * availability, developer mode, the last visited view, the selected culture and the version-check
 * flag.
 */
namespace Caltevia.Manager.Mobile
{
    public static class AppPropertyConstants
    {
        public const string LOGGEDINUSERNAME = "LoggedInUsername";
        public const string LOGGEDINUSERID = "LoggedInUserId";
        public const string ISCONNECTIONAVAILABLE = "IsConnectionAvailable";
        public const string DEVELOPERMODE = "DeveloperMode";
        public const string LASTVISITEDVIEW = "LastVisitedView";
        public const string SELECTEDCULTURE = "SelectedCulture";
        // VERSIONCHECKED Value should be either empty string or "checked"
        public const string VERSIONCHECKED = "VersionIsChecked";
        /// <summary>
        /// Write and compare the version-check entry only through these two value constants.
        /// </summary>
        public const string VERSIONCHECKED_VALUE_CHECKED = "checked";
        public const string VERSIONCHECKED_VALUE_NOTCHECKED = "";
    }
}
