/*
 * Wraps a text entry as a bindable address field. Typing non-empty text copies it into Address and
 * then runs AddressUpdatedCommand with the view's binding context. Setting Address from a binding
 * writes the value back into the entry. ClearAddressCommand likewise receives the binding context
 * when the clear handler runs.
 */
using System;
using System.Windows.Input;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressItem
    {
        /// <summary>
        /// Pushes each new bound value into the entry. The entry's TextChanged then calls
        /// AddressCompleted, which returns early because the text already equals Address, so an
        /// incoming value does not fire AddressUpdatedCommand.
        /// </summary>
        public static readonly BindableProperty AddressProperty =
            BindableProperty.Create(
                nameof(Address),
                typeof(string),
                typeof(AddressItem),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    ((AddressItem)bindable).entry.Text = (string)newValue;
                });

        public static readonly BindableProperty AddressUpdatedCommandProperty =
            BindableProperty.Create(
                nameof(AddressUpdatedCommand),
                typeof(ICommand),
                typeof(AddressItem),
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ClearAddressCommandProperty =
            BindableProperty.Create(
                nameof(ClearAddressCommand),
                typeof(ICommand),
                typeof(AddressItem),
                defaultBindingMode: BindingMode.TwoWay);

        public string Address 
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value); 
        }

        public ICommand AddressUpdatedCommand 
        {
            get => (ICommand)GetValue(AddressUpdatedCommandProperty); 
            set => SetValue(AddressUpdatedCommandProperty, value); 
        }

        public ICommand ClearAddressCommand 
        {
            get => (ICommand)GetValue(ClearAddressCommandProperty); 
            set => SetValue(ClearAddressCommandProperty, value); 
        }

        public AddressItem()
        {
            InitializeComponent();
            entry.TextChanged += Entry_TextChanged;
        }

        /// <summary>
        /// Empty text, including a cleared entry, is not copied into Address and runs no command.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(!string.IsNullOrEmpty(e.NewTextValue))
            {
                AddressCompleted(sender, null);
            }
        }

        private void AddressCompleted(object sender, FocusEventArgs a)
        {
            // This guard breaks the loop between the entry and the Address property-changed
            // callback.
            if (entry.Text == Address)
                return;

            Address = entry.Text;
            // The command receives the binding context rather than the text, so the new value must
            // be read from Address.
            AddressUpdatedCommand?.Execute(BindingContext);
        }

        private void ClearClicked(object sender, EventArgs a)
        {
            ClearAddressCommand?.Execute(BindingContext);
        }
    }
}
