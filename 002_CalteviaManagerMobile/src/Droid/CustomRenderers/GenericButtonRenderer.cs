/*
 * Android button renderer that adds nothing to the base ButtonRenderer beyond its context
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Widget;

namespace Caltevia.Manager.Mobile.Droid.CustomRenderers
{
    public class GenericButtonRenderer : ButtonRenderer
    {
        public GenericButtonRenderer(Context context) : base(context) {}
    }
}
