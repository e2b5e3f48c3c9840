/*
 * Android entry renderers. The base renderer removes the native background (the underline) when a
 * GMEntry asks to hide it; otherwise it tints the background with the GMEntry's LineColor, or with
 * a fixed default colour. The numeric subclass runs all of that first, then switches the keyboard
 * to signed decimal numbers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Caltevia.Manager.Mobile.Forms.Controls;
using Android.Widget;
using Android.Content;
using Android.Graphics.Drawables;

namespace Caltevia.Manager.Mobile.Droid.CustomRenderers
{
    internal class GMEntryNumericRenderer : GMEntryRenderer
    {
        public GMEntryNumericRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Skips the input change when no native control has been created.
            if (Control == null)
            {
                return;
            }

            // The combined flags request a number keyboard that also allows a sign and a decimal
            // point.
            var inputFlags = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.NumberFlagDecimal;
            Control.SetRawInputType(inputFlags);
        }
    }

    internal class GMEntryRenderer : EntryRenderer
    {
        public GMEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // The as cast yields null when NewElement is null or is a plain Entry rather than a
            // GMEntry.
            var element = e.NewElement as GMEntry;

            // Once the background is null, the ?. tint calls below do nothing, so a hidden
            // underline stays hidden.
            if (element?.HideUnderline == true)
            {
                Control.Background = null;
            }

            if (element != null)
            {
                if (element.LineColor != null)
                {
                    Control.Background?.SetColorFilter(element.LineColor.Value.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
                else
                {
                    Control.Background?.SetColorFilter(Android.Graphics.Color.ParseColor("#1976d2"), Android.Graphics.PorterDuff.Mode.SrcAtop);
                }
            }
            else
            {
                // Plain Entry elements get the same default tint as a GMEntry without a LineColor.
                Control.Background?.SetColorFilter(Android.Graphics.Color.ParseColor("#1976d2"), Android.Graphics.PorterDuff.Mode.SrcAtop);
            }
        }
    }
}
