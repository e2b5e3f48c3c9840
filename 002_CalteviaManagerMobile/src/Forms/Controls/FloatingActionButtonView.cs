/*
 * Wraps one image button as a round floating button whose size, fill colour and image come from
 * bindable properties, and forwards the button's click to a handler the page assigns. Clicked is a
 * settable delegate property rather than an event, so assigning it replaces any earlier handler.
 * The click is passed on with this view as sender.
 */
using System;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A round image button floating over a page; a click calls the Clicked handler the page sets.
    /// </summary>
    public class FloatingActionButtonView : ContentView
    {
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(FloatingActionButtonSize), typeof(FloatingActionButtonView),
            FloatingActionButtonSize.Normal, propertyChanged: (b, o, n) => ((FloatingActionButtonView)b).UpdateSize());

        /// <summary>
        /// The button starts with the same primary colour as this default, because a default value
        /// never runs the change callback.
        /// </summary>
        public static readonly BindableProperty ColorNormalProperty = BindableProperty.Create(nameof(ColorNormal), typeof(Color), typeof(FloatingActionButtonView),
            CalteviaMobileTheme.PrimaryColor, propertyChanged: (b, o, n) => ((FloatingActionButtonView)b).button.BackgroundColor = (Color)n);

        public static readonly BindableProperty ColorRippleProperty = BindableProperty.Create(nameof(ColorRipple), typeof(Color), typeof(FloatingActionButtonView),
            CalteviaMobileTheme.FabRippleColor);

        /// <summary>
        /// A null name clears the image; any other name is loaded as a file image source.
        /// </summary>
        public static readonly BindableProperty ImageNameProperty = BindableProperty.Create(nameof(ImageName), typeof(string), typeof(FloatingActionButtonView),
            propertyChanged: (b, o, n) => ((FloatingActionButtonView)b).button.Source = n == null ? null : ImageSource.FromFile((string)n));

        readonly ImageButton button = new ImageButton { BackgroundColor = CalteviaMobileTheme.PrimaryColor, Padding = 16 };

        public FloatingActionButtonView()
        {
            button.Clicked += (s, e) => Clicked?.Invoke(this, e);
            Content = button;
            // Called once here because the default Normal size never raises the change callback.
            UpdateSize();
        }

        public EventHandler Clicked { get; set; }

        public FloatingActionButtonSize Size
        {
            get { return (FloatingActionButtonSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public Color ColorNormal
        {
            get { return (Color)GetValue(ColorNormalProperty); }
            set { SetValue(ColorNormalProperty, value); }
        }

        public Color ColorRipple
        {
            get { return (Color)GetValue(ColorRippleProperty); }
            set { SetValue(ColorRippleProperty, value); }
        }

        public string ImageName
        {
            get { return (string)GetValue(ImageNameProperty); }
            set { SetValue(ImageNameProperty, value); }
        }

        void UpdateSize()
        {
            // Mini gives a 40-unit square with corner radius 20, and any other size gives 56 with
            // radius 28; a radius of half the side makes the button a circle.
            int size = Size == FloatingActionButtonSize.Mini ? 40 : 56;
            button.WidthRequest = button.HeightRequest = size;
            button.CornerRadius = size / 2;
        }
    }
}
