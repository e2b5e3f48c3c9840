/*
 * Android label renderer that loads the label's FontFamily as a typeface from the app assets and
 * applies it to the native view. Each loaded typeface is kept in a static cache keyed by the
 * family string, so later labels with the same family reuse it.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Caltevia.Manager.Mobile.Droid.CustomRenderers
{
    class FontLabelRenderer : LabelRenderer
    {
        public FontLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // Labels without a FontFamily keep the default typeface, and no cache entry is made.
            if (e.NewElement?.FontFamily == null)
            {
                return;
            }

            Typeface typeface;
            if (fontCache.ContainsKey(e.NewElement.FontFamily))
            {
                typeface = fontCache[e.NewElement.FontFamily];
            }
            else
            {
                // On a miss, the asset is loaded and stored in one expression, so the next lookup
                // hits the cache.
                typeface = fontCache[e.NewElement.FontFamily] = Typeface.CreateFromAsset(Context.Assets, e.NewElement.FontFamily);
            }

            Control.Typeface = typeface;
        }

        static Dictionary<string, Typeface> fontCache = new Dictionary<string, Typeface>();
    }
}
