/*
 * View model for one energy meter on a coded-object energy page: it holds the meter's last reading
 * and history, and drives a popup for adding a new reading or correcting today's reading. Add and
 * Edit set a mode flag and push a MeterReadingPopup bound to this instance, and SaveMeterReading
 * then calls Insert, Update or Overwrite through the LocalRepository with the parent's CodedObject
 * Id and CustomerId. A MeterReadingWarningException from an insert is turned into warning text and
 * a retry mode in retryStatus, and the popup is reopened for a second save. Refresh re-raises
 * change notifications for the derived properties after each state change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Globalization;
using Xamarin.Forms;
using Caltevia.Manager.Mobile.Services;
using Rg.Plugins.Popup.Services;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Model.RestModel;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Caltevia.Manager.Mobile.Forms.Extensions;

namespace Caltevia.Manager.Mobile.Forms.Features.CodedObject
{
	public class EnergyMeterVM : INotifyPropertyChanged
	{
		readonly CodedObjectEnergyPageModel parent;
		readonly LocalRepository repo;
		double? lastReading;
		DateTime? lastReadingDate;
		/// <summary>
		/// Carries the result of a failed insert into the next save; it goes back to Normal on
		/// cancel or after a successful save.
		/// </summary>
		RetryStatus retryStatus = RetryStatus.Normal;
		bool showHistory;
		string newReadingBind;
		string readingWarning;
		string editReadingBind;
		bool isAddingNew;
		bool isEditing;
		bool isSaving;

		public bool ShowHistory
		{
			get { return showHistory; }
			set { showHistory = value; OnPropertyChanged(nameof(ShowHistory)); }
		}

		public bool HasHistory
		{
			// False when History is null or empty.
			get { return History?.Any() ?? false; }
		}

		public EnergyMeterVM(CodedObjectEnergyPageModel parent, LocalRepository repo)
		{
			this.parent = parent;
			this.repo = repo;
		}

		public long Id { get; set; }
		public string Name { get; set; }
		public long? ReadingId { get; set; }

		public double? LastReading
		{
			get { return lastReading; }
			set { lastReading = value; OnPropertyChanged(nameof(LastReading)); }
		}

		public string LastReadingStr
		{
			get { return LastReading != null ? LastReading.Value.ToString() : ""; }
		}

		public string LastReadingDateStr
		{
			// ToLocalTime treats an Unspecified-kind value as UTC, and "d" gives the current
			// culture's short date pattern.
			get { return LastReadingDate != null ? LastReadingDate.Value.ToLocalTime().ToString("d") : ""; }
		}

		public DateTime NewReadingDate { get; set; } = DateTime.Today;

		public string NewReadingBind
		{
			get { return newReadingBind; }
			// Each change of the entry text re-evaluates CanSave, so the save button follows the
			// input.
			set { newReadingBind = value; OnPropertyChanged(nameof(CanSave)); }
		}

		public bool HasReadingWarning
		{
			get { return !string.IsNullOrEmpty(ReadingWarning); }
		}

		public string ReadingWarning
		{
			get { return readingWarning; }
			set { readingWarning = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasReadingWarning)); OnPropertyChanged(nameof(EntryLineColor)); }
		}

		public Color EntryLineColorOnError
		{
			get
			{
				return Color.Orange;
			}
		}

		/// <summary>
		/// Null leaves the entry's default line color; the orange error color is used only while a
		/// warning is set.
		/// </summary>
		public Color? EntryLineColor
		{
			get
			{
				if (!HasReadingWarning)
				{
					return null;
				}
				else
				{
					return EntryLineColorOnError;
				}
			}
		}

		public double NewReading
		{
			get
			{
				// Commas become dots, so both "12,5" and "12.5" parse as 12.5 under the invariant
				// culture. Null or unparsable text gives 0, because TryParse sets the out value to
				// 0 on failure; "1,234.5" becomes "1.234.5" and also gives 0.
				double.TryParse(NewReadingBind?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
				return value;
			}
		}

		/// <summary>
		/// Checks the text of the active mode; if both flags are set the edit text wins, and with
		/// neither set the null text makes this false.
		/// </summary>
		public bool BindingIsNumeric
		{
			get
			{
				string bindingValue = null;
				if (IsAddingNew)
				{
					bindingValue = NewReadingBind;
				}
				if(IsEditing)
				{
					bindingValue = EditReadingBind;
				}

				if (double.TryParse(bindingValue?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
				{
					return true;
				}
				return false;
			}
		}

		public string EditReadingBind
		{
			get { return editReadingBind; }
			set
			{
				editReadingBind = value;
				OnPropertyChanged(nameof(EditReadingBind));
				OnPropertyChanged(nameof(CanSave));
			}
		}

		public double EditReading
		{
			get
			{
				if (double.TryParse(EditReadingBind?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
				{
					return value;
				}
				return default(double);
			}
		}

		public DateTime? LastReadingDate
		{
			get { return lastReadingDate; }
			set { lastReadingDate = value; OnPropertyChanged(nameof(LastReadingDate)); }
		}

		public DateTime? ReadingUpdatedAt { get; set; }

		public bool IsAddingAllowed
		{
			get { return !IsEditingAllowed; }
		}

		public bool IsEditingAllowed
		{
			get
			{
				// Compares calendar dates of App.Time and the last reading, so editing is possible
				// only on the day of the last reading; adding is allowed exactly when this is
				// false.
				return LastReadingDate != null && App.Time.GetTime().Date == LastReadingDate.Value.Date;
			}
		}

		public bool IsAddingNew
		{
			get { return isAddingNew; }
			// The setters call Refresh so every flag derived from the mode updates together.
			set { isAddingNew = value; Refresh(); }
		}

		public bool IsEditing
		{
			get { return isEditing; }
			set { isEditing = value; Refresh(); }
		}

		public bool IsAddingOrEditing
		{
			get
			{
				return IsAddingNew || IsEditing;
			}
		}

		public bool IsSaving
		{
			get { return isSaving; }
			set { isSaving = value; Refresh(); }
		}

		public bool CanSave
		{
			get
			{
				bool result;
				// Outside add mode the edit text is checked. For example "-3" parses but fails the
				// >= 0 test, and "abc" fails BindingIsNumeric; saving is also blocked while a save
				// is running.
				if (IsAddingNew)
				{
					result = BindingIsNumeric && NewReading >= 0 && !IsSaving;
				}
				else
				{
					result = BindingIsNumeric && EditReading >= 0 && !IsSaving;
				}
				return result;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public Command Edit
		{
			get
			{
				return new GMAsyncCommand(async () =>
				{
					// A null LastReading gives an empty string. The text is formatted in the
					// current culture, which the comma-to-dot parsing accepts back.
					EditReadingBind = LastReading.ToString();
					IsEditing = true;
					await PopupNavigation.Instance.PushAsync(new MeterReadingPopup()
					{
						BindingContext = this
					});
				});
			}
		}

		public Command Add
		{
			get
			{
				return new GMAsyncCommand(async () =>
				{
					IsAddingNew = true;
					await PopupNavigation.Instance.PushAsync(new MeterReadingPopup() {
						BindingContext = this
					});
				});
			}
		}

		public Command CancelMeterReading
		{
			get
			{
				return new GMAsyncCommand(async () =>
				{
					IsAddingNew = false;
					IsEditing = false;
					ReadingWarning = null;
					// Clearing the retry mode makes the next save a plain insert again.
					retryStatus = RetryStatus.Normal;
					await PopupNavigation.Instance.SafePopAsync();
					Refresh();
				});
			}
		}

		public Command SaveMeterReading
		{
			get
			{
				return new GMAsyncCommand(async (object o) =>
				{
					if (CanSave)
					{
						bool wasSuccess = true;
						try
						{
							IsSaving = true;
							// Overwrite is checked first because after a DateOverwrite warning the
							// view is still in add mode.
							if (retryStatus == RetryStatus.Overwrite)
							{
								await Overwrite();
							}
							else if (IsEditing)
							{
								await Update();
							}
							else if (IsAddingNew)
							{
								wasSuccess = await Insert();
							}
							// The popup closes even after a failed insert; it is reopened below
							// with the warning shown.
							await PopupNavigation.Instance.SafePopAsync();
						} finally
						{
							// Clears the saving flag even when the repository call throws, so
							// CanSave can become true again; the exception still propagates and
							// retryStatus is left as it was.
							IsSaving = false;
						}
						if (wasSuccess)
						{
							retryStatus = RetryStatus.Normal;
							Refresh();
						}
						else
						{
							await PopupNavigation.Instance.PushAsync(new MeterReadingPopup()
							{
								BindingContext = this
							});
						}
					}
				}, (object o) => CanSave);
			}
		}

		private async Task Update()
		{
			// ReadingId must be set, either by a successful Insert or from the server's warning.
			await repo.UpdateMeterReading(Id, ReadingId.Value, parent.CodedObject.Id, parent.CodedObject.CustomerId, EditReading);
			LastReading = EditReading;
			IsEditing = false;
		}

		private async Task Overwrite()
		{
			// Writes the new value onto the existing reading whose id came from the DateOverwrite
			// warning.
			await repo.UpdateMeterReading(Id, ReadingId.Value, parent.CodedObject.Id, parent.CodedObject.CustomerId, NewReading);
			LastReading = NewReading;
			IsAddingNew = false;
		}

		async Task<bool> Insert()
		{
			try
			{
				// True only on a retry after a warning other than DateOverwrite.
				bool ignoreWarnings = retryStatus == RetryStatus.IgnoreWarnings;
				await repo.InsertMeterReading(Id, NewReading, parent.CodedObject.Id, parent.CodedObject.CustomerId, ignoreWarnings);

				// Refresh
				var enList = await repo.GetEnergyMeters(parent.CodedObject.Id, parent.CodedObject.CustomerId, false);
				// The meters are reloaded to get the new reading's id and history; if the meter is
				// not found, ReadingId becomes null and the current History is kept.
				var en = enList?.FindMeterById(Id);
				ReadingId = en?.LastReading?.Id;
				LastReading = NewReading;
				// Dating the reading now makes IsEditingAllowed true for the rest of the day.
				LastReadingDate = App.Time.GetTime();
				History =
					en?.History?
						.Select(h => new MeterReadingVM {
							ReadingDate = h.ReadingDate,
							Reading = h.Value
						})
						.ToList()
						?? History;
				IsAddingNew = false;

				return true;
			}
			catch (MeterReadingWarningException e)
			{
				// Only warning exceptions are caught here; any other failure reaches the save
				// command.
				ReadingWarning = GetWarningText(e.Warning.Type);

				if (e.Warning.Type == MeterReadingWarningType.DateOverwrite)
				{
					// Server knows which reading to overwrite, use it
					retryStatus = RetryStatus.Overwrite;
					ReadingId = e.Warning.ExistingReadingId;
				}
				else
				{
					retryStatus = RetryStatus.IgnoreWarnings;
				}

				return false;
			}
		}

		string GetWarningText(MeterReadingWarningType warningType)
		{
			var warningName = Enum.GetName(typeof(MeterReadingWarningType), warningType);
			// DateOverwrite gets instructions about overwriting, every other warning type gets
			// instructions to fix the value; the result reads "<warning>. <instructions>.".
			var instructionStr = warningType == MeterReadingWarningType.DateOverwrite ?
					"CodedObjectEnergyView_MeterReadingWarning_DateOverwrite_Instructions" :
					"CodedObjectEnergyView_MeterReadingWarning_Fix_Instructions";
			// The resource key is built from the enum name, for example
			// "CodedObjectEnergyView_MeterReadingWarning_DateOverwrite". Renaming an enum
			// member needs a matching resource key.
			return $"{parent.R($"CodedObjectEnergyView_MeterReadingWarning_{warningName}")}. {parent.R(instructionStr)}.";
		}

		/// <summary>
		/// Raises notifications for the mode, save and last-reading properties; History and
		/// ReadingWarning raise their own.
		/// </summary>
		void Refresh() {
			OnPropertyChanged(nameof(IsEditing));
			OnPropertyChanged(nameof(IsAddingNew));
			OnPropertyChanged(nameof(IsAddingOrEditing));
			OnPropertyChanged(nameof(IsAddingAllowed));
			OnPropertyChanged(nameof(IsEditingAllowed));
			OnPropertyChanged(nameof(CanSave));
			OnPropertyChanged(nameof(LastReading));
			OnPropertyChanged(nameof(LastReadingStr));
			OnPropertyChanged(nameof(LastReadingDate));
			OnPropertyChanged(nameof(LastReadingDateStr));
			OnPropertyChanged(nameof(IsSaving));
		}

		public List<MeterReadingVM> History
		{
			get { return history; }
			set { history = value; OnPropertyChanged(nameof(History)); }
		}
		List<MeterReadingVM> history = new List<MeterReadingVM>();

		/// <summary>
		/// Normal inserts, IgnoreWarnings inserts again with warnings ignored, Overwrite updates
		/// the existing reading instead of inserting.
		/// </summary>
		private enum RetryStatus
		{
			Normal,
			IgnoreWarnings,
			Overwrite
		}
	}
}
