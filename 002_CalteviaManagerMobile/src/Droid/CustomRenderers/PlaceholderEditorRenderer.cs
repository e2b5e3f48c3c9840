/*
 * Android editor renderer that copies a PlaceholderEditor's Placeholder into the native EditText's
 * Hint. It does this once when an element is attached, and again whenever the Placeholder bindable
 * property changes, so the hint follows the bound value.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Caltevia.Manager.Mobile.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using P = Xamarin.Forms.Platform.Android.Platform;

namespace Caltevia.Manager.Mobile.Droid.CustomRenderers
{
    class PlaceholderEditorRenderer : EditorRenderer
    {
        public PlaceholderEditorRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            // Runs only when an element is attached, not when the old one is detached.
            if(e.NewElement != null)
            {
                var element = e.NewElement as PlaceholderEditor;
                ((EditText)this.Control).Hint = element.Placeholder;
            }

        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Other property changes are left to the base renderer.
            if(e.PropertyName == PlaceholderEditor.PlaceholderProperty.PropertyName)
            {
                var element = this.Element as PlaceholderEditor;
                ((EditText)this.Control).Hint = element.Placeholder;
            }
        }
    }
}
