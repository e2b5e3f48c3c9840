/*
 * Shows a value as text in a rounded, shadowless frame filled with the theme's primary colour.
 * Each bindable property pushes its new value straight into the single inner label through its
 * change callback, so the label always mirrors the last value set.
 */
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A small rounded label showing a count or grade.
    /// </summary>
    public class Badge : Frame
    {
        /// <summary>
        /// Any object may be bound, and its ToString text is shown; null leaves the label empty.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(Badge),
            propertyChanged: (b, o, n) => ((Badge)b).label.Text = n?.ToString());

        /// <summary>
        /// Large gives 18-point text and every other size gives 12. The label starts at 12 and
        /// white because a property's default value never runs its change callback.
        /// </summary>
        public static readonly BindableProperty BadgeSizeProperty = BindableProperty.Create(nameof(BadgeSize), typeof(BadgeSizes), typeof(Badge),
            BadgeSizes.Normal, propertyChanged: (b, o, n) => ((Badge)b).label.FontSize = (BadgeSizes)n == BadgeSizes.Large ? 18 : 12);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Badge),
            Color.White, propertyChanged: (b, o, n) => ((Badge)b).label.TextColor = (Color)n);

        readonly Label label = new Label { FontSize = 12, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };

        public Badge()
        {
            Content = label;
            Padding = new Thickness(6, 2);
            CornerRadius = 10;
            HasShadow = false;
            BackgroundColor = CalteviaMobileTheme.PrimaryColor;
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public BadgeSizes BadgeSize
        {
            get { return (BadgeSizes)GetValue(BadgeSizeProperty); }
            set { SetValue(BadgeSizeProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }
    }
}
