/*
 * Backs the advanced setup page, where the user edits the list of backend server addresses. Each
 * time the page appears, the stored addresses are reloaded into AddressItems, at least one
 * editable row is guaranteed, and a footer row is appended last. The commands only change rows in
 * memory. Nothing is persisted until SaveAddresses writes the non-empty addresses through the
 * backend address manager, reconciles the current address, shows a toast and pops the page.
 */
using Caltevia.Manager.Model;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Services;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using FreshMvvm;
using Rg.Plugins.Popup.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Features.Login
{
    public class AdvancedSetupPageModel : FreshBasePageModel
    {
        private readonly IBackendAddressManager backendAddressManager;
        private readonly IToast toaster;

        public ICommand AddressUpdatedCommand { get; private set; }
        public ICommand ClearAddressCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }
        public ICommand ClosePageCommand { get; private set; }

        public BindableCollection<AddressItemVM> AddressItems { get; set; } = new BindableCollection<AddressItemVM>();

        public AdvancedSetupPageModel(IBackendAddressManager backendAddressManager)
        {
            this.backendAddressManager = backendAddressManager;
            toaster = DependencyService.Get<IToast>();
            AddressUpdatedCommand = new Command(AddressUpdated);
            ClearAddressCommand = new Command(ClearAddress);
            SaveCommand = new GMAsyncCommand(SaveAddresses);
            ClosePageCommand = new GMAsyncCommand(ClosePage);
        }

        public string R(string key)
        {
            return App.CurrentApp.Translations.GetText(key);
        }

        private string serverAddress;
        public string ServerAddress
        {
            get
            {
                return this.serverAddress;
            }
            set
            {
                serverAddress = value;
                // The error flag follows emptiness: setting "" turns it on, and any non-empty
                // string turns it off.
                ShowServerAddressError = value.Length == 0;
                this.RaisePropertyChanged();
            }
        }

        private bool showServerAddressError;
        public bool ShowServerAddressError
        {
            get
            {
                return this.showServerAddressError;
            }
            set
            {
                showServerAddressError = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Runs on every appearance, so unsaved row edits are replaced by the stored list whenever
        /// the page reappears.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            await RefreshList();
        }

        private async Task RefreshList()
        {
            // The projection is lazy, so AddressItemVM objects are only created when AddRange
            // enumerates it after the Clear.
            var list = (await backendAddressManager.GetAddresses()).Select(x => new AddressItemVM(x));
            AddressItems.Clear();
            AddressItems.AddRange(list);

            // With nothing stored, one blank row is added so the user always has a field to type
            // in.
            if (!AddressItems.Any())
            {
                AddressItems.Add(new AddressItemVM());
            }

            // The footer is added last, and AddAddress relies on this by inserting at Count - 1.
            AddressItems.Add(new AddressItemVM { Type = AddressItemVM.ItemType.Footer });
        }

        public ICommand AddServer
        {
            get
            {
                return new Command(() =>
                {
                    AddressItems.Add(new AddressItemVM());
                });
            }
        }

        public bool AddAddress()
        {
            // Adding is refused while the last address row is still blank, so only one empty row
            // can be pending. With no address rows at all, the insert goes ahead.
            var lastAddressItem = AddressItems.LastOrDefault(x => x.Type == AddressItemVM.ItemType.Address);
            if (lastAddressItem != null && string.IsNullOrWhiteSpace(lastAddressItem.Address))
            {
                return false;
            }

            // Inserts just before the last item (the footer). For example, [A, B, Footer] has
            // Count 3, so the new row goes in at index 2, giving [A, B, new, Footer].
            AddressItems.Insert(AddressItems.Count - 1, new AddressItemVM
            {
                Guid = Guid.NewGuid().ToString()
            });
            return true;
        }

        private void AddressUpdated(object param)
        {
            if (!(param is AddressItemVM item))
            {
                return;
            }
            // A row whose text was emptied is removed, but only while more than one address row
            // exists, so one row always stays.
            if (string.IsNullOrEmpty(item.Address))
            {
                if (AddressItems.Count(x => x.Type == AddressItemVM.ItemType.Address) > 1)
                {
                    AddressItems.Remove(item);
                }
            }
        }

        private void ClearAddress(object param)
        {
            if (!(param is AddressItemVM item))
            {
                return;
            }
            // When only one address row is left, it is blanked instead of removed, keeping an
            // input field on screen.
            if (AddressItems.Count(x => x.Type == AddressItemVM.ItemType.Address) == 1)
            {
                item.Address = "";
            }
            else
            {
                AddressItems.Remove(item);
            }
        }

        private async Task SaveAddresses()
        {
            var currentAddresses = await backendAddressManager.GetAddresses();
            // This is computed before SetAddresses, because afterwards the store would no longer
            // be empty.
            bool setCurrentAddress = !currentAddresses.Any();

            var addresses = AddressItems
                    .Where(x => !string.IsNullOrEmpty(x.Address))
                    .Select(x => new BackendAddress(x.Address, x.Guid))
                    .ToList();
            await backendAddressManager.SetAddresses(addresses);

            // On a first save, the first saved address becomes the current one.
            if (setCurrentAddress && addresses.Any())
            {
                await backendAddressManager.SetCurrent(addresses.First());
            }
            else
            {
                var currentAddress = await backendAddressManager.GetCurrent();
                if (currentAddress != null)
                {
                    // The current address is matched by Guid. If its row was deleted, the current
                    // address is cleared. If only its text changed, the updated entry is set as
                    // current. Otherwise it is left alone.
                    var match = addresses.FirstOrDefault(x => x.Guid == currentAddress.Guid);
                    if (match == null)
                    {
                        await backendAddressManager.SetCurrent(null);
                    }
                    else if (match.AddressString != currentAddress.AddressString)
                    {
                        await backendAddressManager.SetCurrent(match);
                    }
                }
            }
            toaster.ShowToast(R("LoginView_Advanced_SettingsSaved"));
            await ClosePage();
        }

        private async Task ClosePage()
        {
            await CoreMethods.PopPageModel(false, true);
        }
    }
}
