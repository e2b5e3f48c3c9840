using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// An arrow that points down while closed and up while IsToggled; a tap on it toggles IsToggled.
    /// </summary>
    public class OpenCloseButton : ContentView
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(OpenCloseButton),
            false, propertyChanged: (b, o, n) => ((OpenCloseButton)b).Content.Rotation = (bool)n ? 180 : 0);

        public OpenCloseButton()
        {
            Content = new Label { Text = "\u25BE", TextColor = CalteviaMobileTheme.PrimaryColor, VerticalOptions = LayoutOptions.Center };
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsToggled = !IsToggled) });
        }

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }
    }
}
