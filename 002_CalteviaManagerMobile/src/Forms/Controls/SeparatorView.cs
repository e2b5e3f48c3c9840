using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A thin horizontal line between sections or rows.
    /// </summary>
    public class SeparatorView : ContentView
    {
        public SeparatorView()
        {
            Content = new BoxView { HeightRequest = 1, Color = Color.FromHex("#DDDDDD"), HorizontalOptions = LayoutOptions.FillAndExpand };
        }
    }
}
