/*
 * Keys for values kept in app properties: the logged-in user, connection state, developer mode,
 * last visited view and selected culture.
 */
namespace Caltevia.Manager.Mobile.Forms
{
    public static class AppPropertyConstants
    {
        public const string LOGGEDINUSERNAME = "LoggedInUsername";
        public const string LOGGEDINUSERID = "LoggedInUserId";
        public const string ISCONNECTIONAVAILABLE = "IsConnectionAvailable";
        public const string DEVELOPERMODE = "DeveloperMode";
        public const string LASTVISITEDVIEW = "LastVisitedView";
        public const string SELECTEDCULTURE = "SelectedCulture";

        /// <summary>
        /// The version-check key takes one of the two values that follow it.
        /// </summary>
        public const string VERSIONCHECKED = "VersionIsChecked";
        public const string VERSIONCHECKED_VALUE_CHECKED = "checked";
        public const string VERSIONCHECKED_VALUE_NOTCHECKED = "";
    }
}
