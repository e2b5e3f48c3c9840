using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    public static class TapHelper
    {
        /// <summary>
        /// A tap on the view calls the item's Tapped while the item accepts taps.
        /// </summary>
        public static void RegisterTapped(View view, ITappableVM item)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await item.Tapped(), () => item.CanTap)
            });
        }
    }
}
