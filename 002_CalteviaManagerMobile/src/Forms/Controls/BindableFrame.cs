using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A frame with a fill colour: FillColor paints its background.
    /// </summary>
    public class BindableFrame : Frame
    {
        public Color FillColor
        {
            get { return BackgroundColor; }
            set { BackgroundColor = value; }
        }
    }
}
