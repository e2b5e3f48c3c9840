/*
 * Puts a text label to the left of a platform check box and keeps the box showing the bindable
 * IsChecked value, which flows both ways. A user's click either writes straight to IsChecked or,
 * with a command set, is handed to the command as the requested state while the box snaps back.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
    /// <summary>
    /// A check box with a text. With a Command, a tap runs the command and the box keeps showing
    /// IsChecked (the command decides the new state); without one, a tap toggles IsChecked.
    /// </summary>
    public class CheckBox : StackLayout
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox),
            false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CheckBox)b).box.IsChecked = (bool)n);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CheckBox));

        readonly Xamarin.Forms.CheckBox box = new Xamarin.Forms.CheckBox { Color = CalteviaMobileTheme.PrimaryColor };
        readonly Label label = new Label { VerticalOptions = LayoutOptions.Center };

        public CheckBox()
        {
            Orientation = StackOrientation.Horizontal;
            box.CheckedChanged += OnBoxChanged;
            Children.Add(label);
            Children.Add(box);
        }

        public string Text
        {
            get { return label.Text; }
            set { label.Text = value; }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        void OnBoxChanged(object sender, CheckedChangedEventArgs e)
        {
            // Setting box.IsChecked from the property callback, or from the reset below, raises
            // this event again with the current value; this check ends those echoes.
            if (e.Value == IsChecked)
                return;

            if (Command == null)
            {
                IsChecked = e.Value;
                return;
            }

            // Snapping back before executing leaves IsChecked untouched, so it changes only if the
            // command changes the bound source.
            box.IsChecked = IsChecked;
            if (Command.CanExecute(e.Value))
                Command.Execute(e.Value);
        }
    }
}
