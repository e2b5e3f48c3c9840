/*
 * Holds the application name as a compile-time constant.
 */
namespace Caltevia.Manager.Mobile.Forms
{
    public static class AppConstants
    {
        public const string APPLICATIONNAME = "CalteviaManager";
    }
}
