using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Caltevia.Manager.Mobile.Forms.Controls
{
	/// <summary>
	/// An observable collection with range operations
	/// </summary>
	/// <typeparam name="T">The type parameter.</typeparam>
	public class BindableCollection<T> : ObservableCollection<T>
	{
		/// <summary>
		/// NotifyOnChange starts true, so a new collection raises events like a plain
		/// ObservableCollection until a caller turns them off.
		/// </summary>
		public BindableCollection()
		{
			NotifyOnChange = true;
		}

		/// <summary>
		/// Raises the <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/> event using the provided arguments.
		/// </summary>
		/// <param name="e">Arguments of the event being raised.</param>
		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			// While NotifyOnChange is false, property notices are dropped rather than queued, so
			// nothing is replayed when it is turned back on.
			if (NotifyOnChange)
				base.OnPropertyChanged(e);
		}

		/// <summary>
		/// Raises the <see cref="ObservableCollection&lt;T&gt;.CollectionChanged"/> event with the provided arguments.
		/// </summary>
		/// <param name="e">Arguments of the event being raised.</param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (NotifyOnChange)
				base.OnCollectionChanged(e);
		}

		/// <summary>
		/// Gets or sets a value indicating whether to notify on change.
		/// </summary>
		/// <value><c>true</c> if notify on change; otherwise, <c>false</c>.</value>
		public bool NotifyOnChange { get; set; }

		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="items">Items.</param>
		public virtual void AddRange(IEnumerable<T> items)
		{
			if (items == null || !items.Any())
				return;
			// The caller's setting is kept so a collection that was already silent stays silent,
			// and the final notices below are then dropped too.
			var notifyChanged = NotifyOnChange;
			var list = new List<T>();
			try
			{
				NotifyOnChange = false;
				foreach (var item in items)
				{
					Add(item);
					list.Add(item);
				}
			}
			finally
			{
				// Restored in finally so an exception from Add does not leave notices switched off
				// for good.
				NotifyOnChange = notifyChanged;
			}

			OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
			// One Add notice lists every item; with no index given, listeners must not rely on a
			// start position.
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list));
		}

		/// <summary>
		/// Removes the range.
		/// </summary>
		/// <param name="items">Items.</param>
		public virtual void RemoveRange(IEnumerable<T> items)
		{
			if (items == null || !items.Any())
				return;
			var notifyChanged = NotifyOnChange;
			var list = new List<T>();
			try
			{
				NotifyOnChange = false;
				foreach (var item in items)
				{
					// Remove drops only the first equal item and skips absent ones, yet the item
					// is still reported in the Remove notice.
					Remove(item);
					list.Add(item);
				}
			}
			finally
			{
				NotifyOnChange = notifyChanged;
			}
			OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list));
		}

		/// <summary>
		/// Inserts the range at the specified index.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="items">Items.</param>
		public virtual void InsertRange(int index, IEnumerable<T> items)
		{
			// An empty sequence is not skipped here, so it still raises the three notices.
			if (items == null)
				return;
			var notifyChanged = NotifyOnChange;
			var list = new List<T>();
			try
			{
				NotifyOnChange = false;
				foreach (var item in items)
				{
					// Index advances per item, so items keep their order: inserting A, B at 2 puts
					// A at 2 and B at 3.
					Insert(index++, item);
					list.Add(item);
				}
			}
			finally
			{
				NotifyOnChange = notifyChanged;
			}
			OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list, index - list.Count));
		}
	}
}
