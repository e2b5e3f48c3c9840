using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// An entry whose underline the platform renderer hides or tints.
    /// </summary>
    public class GMEntry : Entry
    {
        public bool HideUnderline { get; set; }

        public static readonly BindableProperty LineColorProperty = BindableProperty.Create(nameof(LineColor), typeof(Color?), typeof(GMEntry));

        public Color? LineColor
        {
            get { return (Color?)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }
    }
}
