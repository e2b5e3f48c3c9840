/*
 * Holds the app's fixed colours as static readonly fields, each built once from a hex string when
 * the class is first used; general surface and text colours come first, then one colour per
 * status.
 */
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms
{
    /// <summary>
    /// The app's colours, read by code and by XAML through x:Static.
    /// </summary>
    public static class CalteviaMobileTheme
    {
        public static readonly Color PrimaryColor = Color.FromHex("#115098");
        public static readonly Color ContentBackground = Color.FromHex("#F2F4F7");
        public static readonly Color TabControlBackground = Color.FromHex("#0B3D75");
        /// <summary>
        /// Static initializers run in declaration order, so PrimaryColor must stay above this line;
        /// if it moved below, this field would copy an unset default Color.
        /// </summary>
        public static readonly Color DefaultBarBackgroundColor = PrimaryColor;
        public static readonly Color DisconnectedBarBackground = Color.FromHex("#6E6E6E");
        public static readonly Color EmptyBackground = Color.White;
        public static readonly Color FabRippleColor = Color.FromHex("#4F86C6");
        public static readonly Color TextColor = Color.FromHex("#4A4A4A");
        public static readonly Color TextColorDark = Color.FromHex("#1E1E1E");

        public static readonly Color OpenStatusColor = Color.FromHex("#D9534F");
        public static readonly Color InProgressStatusColor = Color.FromHex("#F0AD4E");
        public static readonly Color FinishedStatusColor = Color.FromHex("#5CB85C");
        public static readonly Color ApprovedStatusColor = Color.FromHex("#2E7D32");
        public static readonly Color DraftStatusColor = Color.FromHex("#9E9E9E");
        public static readonly Color DraftStatusFabColor = Color.FromHex("#757575");
        public static readonly Color UnknownStatusColor = Color.FromHex("#BDBDBD");
    }
}
