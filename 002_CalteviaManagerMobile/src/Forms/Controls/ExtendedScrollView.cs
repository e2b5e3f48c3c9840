using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A scroll view tagged with the key of the filter its page keeps.
    /// </summary>
    public class ExtendedScrollView : ScrollView
    {
        public string FilterKey { get; set; }
    }
}
