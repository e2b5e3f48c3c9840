/*
 * Changes the value of a stored meter reading. Online, the API update comes first, and its result
 * then becomes LastReading of the cached meter found by MeterId. Offline, the cached meter is
 * found by ReadingId; the value, update time and author of its LastReading are saved into a
 * DelayedMeterReadingUpdate and then overwritten locally. The delayed action later resends the
 * update or restores those saved values.
 */
#pragma warning disable 1591

using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.ServerIntegration;
using Newtonsoft.Json;
using Caltevia.Manager.Mobile.Localization;
using System.Collections.Generic;

namespace Caltevia.Manager.Mobile.Operations.KSP
{
	/// <summary>
	/// Changes the value of an existing reading of a meter, also one that the cached meter list
	/// does not hold (another user's reading of the same day).
	/// </summary>
	[OnlineActionMessage("KSP_MeterReading_Updated", false)]
	public class UpdateMeterReadingOperation : SetMeterReadingOperationBase
	{
		/// <summary>
		/// The reading to update
		/// </summary>
		[JsonProperty]
		long ReadingId { get; set; }

		/// <summary>
		/// Kept with the operation through [JsonProperty], like ReadingId above.
		/// </summary>
		[JsonProperty]
		long MeterId { get; set; }

		public UpdateMeterReadingOperation(long readingId, long meterId, long codedObjectId, Guid customerId, double newValue, ICurrentUserProvider currentUserProvider)
			: base(codedObjectId, customerId, newValue, currentUserProvider)
		{
			ReadingId = readingId;
			MeterId = meterId;
		}

		public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
		{
			string cacheKey = cache.CreateKeyForEnergyMeterList(CodedObjectId, CustomerId);
			var meters = await GetMeterListFromCache(cache, cacheKey);
			// The server update is sent even when the meter is missing from the cached list; only
			// the cache write depends on finding it.
			var meter = meters.FindMeterById(MeterId);
			var reading = await api.UpdateEnergyMeterReading(MeterId, CustomerId, ReadingId, NewValue);
			if(meter != null)
			{
				var readingToUpdate = meter;

				readingToUpdate.LastReading = reading;

				await cache.InsertObject(cacheKey, meters);
			}
		}

		public override async Task<DelayedOnlineAction> ExecuteOffline (ObjectCache cache)
		{
			string cacheKey = cache.CreateKeyForEnergyMeterList(CodedObjectId, CustomerId);
			EnergyMeterList meters;
			// Any failure to read the cached list becomes UnableToExecuteOfflineException, with
			// the original error as its cause.
			try
			{
				meters = await GetMeterListFromCache(cache, cacheKey);
			}
			catch (Exception e)
			{
				throw new UnableToExecuteOfflineException(e);
			}

			// Looked up by ReadingId, not MeterId; if no cached meter holds the reading, nothing
			// is queued.
			var meter = meters.FindMeterByReadingId(ReadingId);
			if (meter == null)
				throw new UnableToExecuteOfflineException(new InvalidOperationException("No cached meter holds reading " + ReadingId));

			// The old values are saved before the overwrite below, so rollback restores what was
			// cached before this edit.
			var modification = new DelayedMeterReadingUpdate (this, meter.Id,
				meter.LastReading.Value, meter.LastReading.UpdatedDate, meter.LastReading.UpdatedBy);

			// Update the cached reading to match the action we schedule as delayed operation
			meter.LastReading.Value = NewValue;
			meter.LastReading.UpdatedDate = DateTime.UtcNow;
			meter.LastReading.UpdatedBy = currentUserProvider.DisplayName;

			await cache.InsertObject (cacheKey, meters);

			return modification;
		}

		/// <summary>
		/// Carries everything needed to replay the update, plus the old value, update time and
		/// author for rollback.
		/// </summary>
		public class DelayedMeterReadingUpdate : DelayedOnlineAction
		{
			public long ReadingId { get; set; }
			public long CodedObjectId { get; set; }
			public Guid CustomerId { get; set; }
			public double NewValue { get; set; }

			public long MeterId { get; set; } 
			public double OldValue { get; set; }
			public DateTime OldUpdatedDate { get; set; }
			public string OldUpdatedBy { get; set; }

			public DelayedMeterReadingUpdate()
			{
			}

			public DelayedMeterReadingUpdate(UpdateMeterReadingOperation parent, long meterId, double oldValue, DateTime oldUpdatedDate, string oldUpdatedBy)
			{
				CodedObjectId = parent.CodedObjectId;
				ReadingId = parent.ReadingId;
				CustomerId = parent.CustomerId;
				NewValue = parent.NewValue;

				MeterId = meterId;
				OldValue = oldValue;
				OldUpdatedDate = oldUpdatedDate;
				OldUpdatedBy = oldUpdatedBy;
			}

			public override IEnumerable<UpdateInfo> GetUpdateInfo()
			{
				return new UpdateInfo[]
				{
					new UpdateInfo(CodedObjectId, UpdateDataType.MeterReading)
				};
			}

			/// <summary>
			/// Sends the queued update; a retryable GMApiException gives RetryableError, and every
			/// other failure gives FatalError with the update-failed notification.
			/// </summary>
			public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
			{
				string cacheKey = cache.CreateKeyForEnergyMeterList(CodedObjectId, CustomerId);
				EnergyMeterReading reading;

				try
				{
					reading = await api.UpdateEnergyMeterReading(MeterId, CustomerId, ReadingId, NewValue);
				}
				catch(GMApiException e)
				{
					if (e.IsRetryable)
						return RetryableError(e);

					return FatalError((notif, r) =>
					{
						notif.Message = string.Format(r.GetText("CodedObjectEnergy_Offline_UpdateFailed"), NewValue, MeterId, CodedObjectId);
						notif.CodedObjectId = CodedObjectId;
						notif.CustomerId = CustomerId;
						notif.SourceObjectId = MeterId;
						notif.SourceObjectType = SourceObjectType.Meter;
					}, e);
				}
				catch (Exception e)
				{
					return FatalError((notif, r) =>
					{
						notif.Message = string.Format(r.GetText("CodedObjectEnergy_Offline_UpdateFailed"), NewValue, MeterId, CodedObjectId);
						notif.CodedObjectId = CodedObjectId;
						notif.CustomerId = CustomerId;
						notif.SourceObjectId = MeterId;
						notif.SourceObjectType = SourceObjectType.Meter;
					}, e);
				}

				// A missing list skips the cache step; a list in which no meter holds the reading
				// is still written back unchanged.
				var energyMeterList = await cache.GetObjectOrDefault<EnergyMeterList>(cacheKey);

				if(energyMeterList != null)
				{
					var meter = energyMeterList.FindMeterByReadingId(ReadingId);
					if (meter != null)
						meter.LastReading = reading;

					await cache.InsertObject(cacheKey, energyMeterList);
				}

				return Success ();
			}

			/// <summary>
			/// Writes the saved value, update time and author back into LastReading of the meter
			/// found by ReadingId, leaving its Id and reading date as they are. Does nothing if the
			/// list or meter is no longer cached.
			/// </summary>
			public override async Task RollbackOfflineAction(ObjectCache cache)
			{
				string cacheKey = cache.CreateKeyForEnergyMeterList(CodedObjectId, CustomerId);
				var energyMeterList = await cache.GetObjectOrDefault<EnergyMeterList>(cacheKey);
				var meter = energyMeterList?.FindMeterByReadingId(ReadingId);
				if (meter == null)
					return;

				meter.LastReading.Value = OldValue;
				meter.LastReading.UpdatedDate = OldUpdatedDate;
				meter.LastReading.UpdatedBy = OldUpdatedBy;

				await cache.InsertObject (cacheKey, energyMeterList);
			}
		}
	}
}

#pragma warning restore 1591
