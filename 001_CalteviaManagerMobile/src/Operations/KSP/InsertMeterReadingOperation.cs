/*
 * Records a new reading for one meter of a coded object and keeps the cached EnergyMeterList in
 * step. Online, it saves the value through the API using the cached meter's NightRate and stores
 * the returned reading. Offline, it stores a placeholder reading with Id -1 and returns a
 * DelayedMeterReadingInsertion holding the previous reading. That delayed action later sends the
 * same save and swaps the placeholder for the server's reading, or on rollback restores the
 * previous reading. UpdateMeterReadingToCache is shared by all three paths and keeps History
 * newest first.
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
    [OnlineActionMessage("KSP_MeterReading_Added", false)]
    public class InsertMeterReadingOperation : SetMeterReadingOperationBase
    {
        /// <summary>
        /// Private fields marked [JsonProperty], so they are kept when the operation is serialized.
        /// </summary>
        [JsonProperty]
        readonly long meterId;

        [JsonProperty]
        readonly bool ignoreWarnings;

        public InsertMeterReadingOperation(long meterId, long codedObjectId, Guid customerId, double newValue, bool ignoreWarnings, ICurrentUserProvider currentUserProvider)
            : base(codedObjectId, customerId, newValue, currentUserProvider)
        {
            this.meterId = meterId;
            this.ignoreWarnings = ignoreWarnings;
        }

        public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
        {
            string cacheKey = cache.CreateKeyForEnergyMeterList(CodedObjectId, CustomerId);
            EnergyMeterList energyMeterList = await GetMeterListFromCache(cache, cacheKey);
            EnergyMeter meter = energyMeterList.FindMeterById(meterId);
            // The meter must be in the cached list; its NightRate, not a caller value, decides the
            // rate sent to the server.
            EnergyMeterReading reading = await api.SaveEnergyMeterReading(meter.Id, CustomerId, NewValue, meter.NightRate, ignoreWarnings);
            await UpdateMeterReadingToCache(cache, meter, reading, cacheKey, energyMeterList);
        }

        public override async Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            string cacheKey = cache.CreateKeyForEnergyMeterList(CodedObjectId, CustomerId);
            EnergyMeterList energyMeterList = await GetMeterListFromCache(cache, cacheKey);
            // A missing list or meter makes the offline path throw UnableToExecuteOfflineException
            // instead of queuing anything.
            EnergyMeter meter = energyMeterList?.FindMeterById(meterId);

            if (meter == null)
                throw new UnableToExecuteOfflineException();

            // Captured before the cache update, which replaces LastReading; the delayed action
            // needs it for rollback.
            var oldReading = meter.LastReading;
            // Id -1 marks a reading that exists only locally, so UpdateMeterReadingToCache never
            // moves it into History.
            var newReading = new EnergyMeterReading
            {
                Id = -1,
                ReadingDate = DateTime.Now.Date,
                UpdatedDate = DateTime.Now,
                UpdatedBy = currentUserProvider.Username,
                Value = NewValue,
            };

            await UpdateMeterReadingToCache(cache, meter, newReading, cacheKey, energyMeterList);

            // meter.LastReading is now the placeholder set just above, so AddedReadingId is always
            // -1 here.
            return new DelayedMeterReadingInsertion(this, meter.Id, meter.NightRate, meter.LastReading.Id, oldReading, ignoreWarnings);
        }

        /// <summary>
        /// Moves the current LastReading to the front of History only when its Id is positive, then
        /// makes newReading the last reading and writes the whole list back. Example: a last
        /// reading with Id 57 replaced by a placeholder ends up as History[0]; when that
        /// placeholder (Id -1) is later replaced, it is dropped instead of archived.
        /// </summary>
        static async Task UpdateMeterReadingToCache(ObjectCache cache, EnergyMeter meter, EnergyMeterReading newReading, string cacheKey, EnergyMeterList energyMeterList)
        {
            if (meter.LastReading != null && meter.LastReading.Id > 0)
            {
                if (meter.History == null)
                    meter.History = new List<EnergyMeterReading>();

                meter.History.Insert(0, meter.LastReading);
            }
            meter.LastReading = newReading;

            await cache.InsertObject(cacheKey, energyMeterList);
        }

        public class DelayedMeterReadingInsertion : DelayedOnlineAction
        {
            public bool NightRate { get; set; }

            public long AddedReadingId { get; set; }

            public long CodedObjectId { get; set; }

            public double Value { get; set; }

            public Guid CustomerId { get; set; }

            public long MeterId { get; set; }

            public EnergyMeterReading OldReading { get; set; }

            public bool IgnoreWarnings { get; set; }

            /// <summary>
            /// Leaves every property at its default; values then come only through the public
            /// setters.
            /// </summary>
            public DelayedMeterReadingInsertion()
            {

            }

            public DelayedMeterReadingInsertion(InsertMeterReadingOperation parent, long meterId, bool nightRate, long addedReadingId, EnergyMeterReading oldReading, bool ignoreWarnings)
            {
                CodedObjectId = parent.CodedObjectId;
                OldReading = oldReading;
                NightRate = nightRate;
                AddedReadingId = addedReadingId;
                Value = parent.NewValue;
                CustomerId = parent.CustomerId;
                MeterId = meterId;
                IgnoreWarnings = ignoreWarnings;
            }

            /// <summary>
            /// Reports a single MeterReading update for the coded object.
            /// </summary>
            public override IEnumerable<UpdateInfo> GetUpdateInfo()
            {
                return new UpdateInfo[]
                {
                    new UpdateInfo(CodedObjectId, UpdateDataType.MeterReading)
                };
            }

            Task<EnergyMeterList> GetEnergyMeterListFromCache(ObjectCache cache, string cacheKey)
            {
                return cache.GetObjectOrDefault<EnergyMeterList>(cacheKey);
            }

            /// <summary>
            /// Replays the save with the stored value, NightRate and IgnoreWarnings. A retryable
            /// GMApiException gives RetryableError; any other GMApiException or other exception
            /// gives FatalError with the same insert-failed notification.
            /// </summary>
            public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
            {
                string cacheKey = cache.CreateKeyForEnergyMeterList(CodedObjectId, CustomerId);
                EnergyMeterReading reading;
                EnergyMeterList energyMeterList;

                try
                {
                    reading = await api.SaveEnergyMeterReading(MeterId, CustomerId, Value, NightRate, IgnoreWarnings);
                }
                catch (GMApiException e)
                {
                    if (e.IsRetryable)
                        return RetryableError(e);

                    return FatalError((notif, r) =>
                    {
                        notif.Message = string.Format(r.GetText("CodedObjectEnergy_Offline_InsertFailed"), Value, MeterId, CodedObjectId);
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
                        notif.Message = string.Format(r.GetText("CodedObjectEnergy_Offline_InsertFailed"), Value, MeterId, CodedObjectId);
                        notif.CodedObjectId = CodedObjectId;
                        notif.CustomerId = CustomerId;
                        notif.SourceObjectId = MeterId;
                        notif.SourceObjectType = SourceObjectType.Meter;
                    }, e);
                }

                // Read with GetObjectOrDefault: if the list is no longer cached, the cache step is
                // skipped and the action still succeeds.
                energyMeterList = await GetEnergyMeterListFromCache(cache, cacheKey);
                if (energyMeterList != null)
                {
                    var meter = energyMeterList.FindMeterById(MeterId);
                    // The cached LastReading is normally the -1 placeholder, so it is dropped
                    // rather than archived and the server reading takes its place.
                    await UpdateMeterReadingToCache(cache, meter, reading, cacheKey, energyMeterList);
                }

                return Success();
            }

            /// <summary>
            /// Puts the previous reading back as LastReading; does nothing if the list or the meter
            /// is no longer cached.
            /// </summary>
            public override async Task RollbackOfflineAction(ObjectCache cache)
            {
                string cacheKey = cache.CreateKeyForEnergyMeterList(CodedObjectId, CustomerId);
                EnergyMeterList energyMeterList = await GetEnergyMeterListFromCache(cache, cacheKey);
                EnergyMeter meter = energyMeterList?.FindMeterById(MeterId);

                if (meter == null)
                    return;

                meter.LastReading = OldReading;
                // The offline insert moved a previous reading with a positive Id to History[0];
                // removing the first entry with that Id undoes the move.
                if(meter.History != null && meter.History.Count > 0)
                {
                    var index = meter.History.FindIndex(m => m.Id == OldReading.Id);
                    if (index != -1)
                        meter.History.RemoveAt(index);
                }

                await cache.InsertObject(cacheKey, energyMeterList);
            }
        }
    }
}
#pragma warning restore 1591
