/*
 * Shows a field title next to a red asterisk that stays hidden until IsRequired is set true; Text
 * and IsRequired push their values into the two labels through change callbacks.
 */
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// The title of a form field, followed by a red asterisk while the field is required.
    /// </summary>
    public class FormFieldLabel : StackLayout
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FormFieldLabel),
            propertyChanged: (b, o, n) => ((FormFieldLabel)b).label.Text = (string)n);

        public static readonly BindableProperty IsRequiredProperty = BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(FormFieldLabel),
            false, propertyChanged: (b, o, n) => ((FormFieldLabel)b).requiredMark.IsVisible = (bool)n);

        readonly Label label = new Label();
        /// <summary>
        /// Hidden at the start because the default false never runs the IsRequired callback.
        /// </summary>
        readonly Label requiredMark = new Label { Text = "*", TextColor = Color.Red, IsVisible = false };

        public FormFieldLabel()
        {
            Orientation = StackOrientation.Horizontal;
            Spacing = 2;
            // Both labels take the FieldTitle style as a dynamic resource, so the asterisk matches
            // the title's look and both follow later changes to that resource.
            label.SetDynamicResource(StyleProperty, "FieldTitle");
            requiredMark.SetDynamicResource(StyleProperty, "FieldTitle");
            Children.Add(label);
            Children.Add(requiredMark);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }
    }
}
