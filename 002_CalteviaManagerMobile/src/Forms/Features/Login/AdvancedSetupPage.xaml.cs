/*
 * Code-behind for a page whose add-address handler asks the bound page model to add an address,
 * then scrolls the address list to its last item.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Caltevia.Manager.Mobile.Forms.Features.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedSetupPage : Pages.Shared.CalteviaContentPage
    {
        public AdvancedSetupPage()
        {
            InitializeComponent();
        }

        public AdvancedSetupPageModel PageModel => BindingContext as AdvancedSetupPageModel;

        void AddAddress(object sender, EventArgs e)
        {
            PageModel?.AddAddress();

            // Takes the last item after adding, so the scroll targets the new entry if the model
            // appends; Cast throws if any item is not an AddressItemVM.
            var lastAddress = addressList?.ItemsSource?.Cast<AddressItemVM>().LastOrDefault();
            addressList?.ScrollTo(lastAddress, ScrollToPosition.MakeVisible, true);
        }
    }
}
