/*
 * Wraps a backend address, or a footer entry, as a bindable list item that raises PropertyChanged
 * when Address changes.
 */
using System;
using System.ComponentModel;
using Caltevia.Manager.Mobile.Model;

namespace Caltevia.Manager.Mobile.Forms.Features.Login
{
	public class AddressItemVM : INotifyPropertyChanged
	{
		public enum ItemType
		{
			Address,
			Footer
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private string address;
		/// <summary>
		/// Defaults to Address, the enum's zero member, unless set.
		/// </summary>
		public ItemType Type { get; set; }
		public string Address
		{
			get => address;
			set
			{
				if (address != value)
				{
					address = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Address)));
				}
			}
		}
		public string Guid { get; set; }
		/// <summary>
		/// A new, unsaved item gets a freshly generated id.
		/// </summary>
		public AddressItemVM()
		{
			Guid = System.Guid.NewGuid().ToString();
		}
		public AddressItemVM(Model.BackendAddress address)
		{
			// A null address leaves both Guid and Address null.
			Guid = address?.Guid;
			Address = address?.AddressString;
		}
	}
}
