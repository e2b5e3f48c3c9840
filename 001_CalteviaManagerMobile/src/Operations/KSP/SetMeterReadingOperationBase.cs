using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Services;

namespace Caltevia.Manager.Mobile.Operations.KSP
{
    /// <summary>
    /// Base class for both insert and update operations.
    /// </summary>
    public abstract class SetMeterReadingOperationBase : Operation
    {
        /// <summary>
        /// Id of the coded object the meter belongs to.
        /// </summary>
        public readonly long CodedObjectId;

        /// <summary>
        /// Id of the customer the coded object belongs to.
        /// </summary>
        public readonly Guid CustomerId;

        /// <summary>
        /// The newly read value
        /// </summary>
        public readonly double NewValue;

        /// <summary>
        /// Holds the values shared by insert and update operations; they are readonly so a queued
        /// operation keeps what it was created with.
        /// </summary>
        protected SetMeterReadingOperationBase(long codedObjectId, Guid customerId, double newValue, ICurrentUserProvider currentUserProvider)
        {
            CodedObjectId = codedObjectId;
            CustomerId = customerId;
            NewValue = newValue;
            this.currentUserProvider = currentUserProvider;
        }

        /// <summary>
        /// Uses GetObject rather than GetObjectOrDefault, so a missing key shows up as the cache's
        /// failure rather than null; callers that go offline handle that on their own.
        /// </summary>
        protected async Task<EnergyMeterList> GetMeterListFromCache(ObjectCache cache, string cacheKey)
        {
            return await cache.GetObject<EnergyMeterList>(cacheKey);
        }

        protected readonly ICurrentUserProvider currentUserProvider;
    }
}
