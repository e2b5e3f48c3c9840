/*
 * Shows the icon of a long-term planning status. It loads an image file whose name is built from
 * the current Status, and rebuilds it each time the status changes.
 */
using Caltevia.Manager.Mobile.Model;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// The icon of a long-term planning action: one image per status, e.g. ltp_inprogress.png.
    /// </summary>
    public class LTPImage : Image
    {
        /// <summary>
        /// Every change to Status reloads the image through Update.
        /// </summary>
        public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(LongTermPlanningStatus), typeof(LTPImage),
            default(LongTermPlanningStatus), propertyChanged: (b, o, n) => ((LTPImage)b).Update());

        public LTPImage()
        {
            // The property-changed callback runs only when Status is set, so the constructor loads
            // the image for the default status itself.
            Update();
        }

        public LongTermPlanningStatus Status
        {
            get { return (LongTermPlanningStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        void Update()
        {
            // The enum name goes into the file name in lower case, so InProgress gives
            // "ltp_inprogress.png".
            Source = ImageSource.FromFile($"ltp_{Status}.png".ToLowerInvariant());
        }
    }
}
