/*
 * Creates an audit on the server and records the result in the local object cache.
 * ExecuteApiOperation sends the create model, builds an Audit from the returned model and appends
 * it to the cached audit collection for the coded object and customer. GetServiceAreas copies the
 * service areas from cached audit settings into plain name/id pairs.
 */
using System;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Model;
using System.Collections.Generic;
using System.Linq;

namespace Caltevia.Manager.Mobile.Operations.LAP
{
    public class AddAuditOperation : AddCodedObjectTaskOperation
    {
        public Audit AddedAudit;

        private ObjectCache cache;
        public AddAuditOperation(AuditCreateModel model, ObjectCache cache) : base(model, TaskType.Audit)
        {
            this.cache = cache;
        }

        protected override async Task<long> ExecuteApiOperation(GMApiClient api, CodedObjectTaskCreateModel model)
        {
            var rm = await api.CreateAudit((AuditCreateModel) model);
            AddedAudit = new Audit()
            {
                Id = rm.Id,
                Name = rm.Name,
                Auditor = $"{rm.Auditor.FirstName} {rm.Auditor.LastName}",
                Status = (Model.TaskStatus)rm.Status,
                StartDate = rm.StartDate,
                EndDate = rm.EndDate,
                ServiceAreas = rm.ServiceAreas.Select(x => x.Name).ToList()
            };
            // The model's ObjectId and CustomerId select the collection key, so the new audit
            // lands under the coded object it was created for.
            await AddAuditToCache(model.ObjectId, model.CustomerId);
            return rm.Id;
        }

        private async Task AddAuditToCache(long codedObjectId, Guid customerId)
        {
            string key = cache.CreateKeyForAuditCollection(codedObjectId, customerId);
            // When nothing is cached under the key, a fresh collection is used, so the first audit
            // for an object is still stored.
            var audits = await cache.GetObjectOrDefault<AuditCollection>(key) ?? new AuditCollection();
            audits.Audits.Add(AddedAudit);
            await cache.InsertObject(key, audits);
        }

        protected async override Task<IList<NameIdObject>> GetServiceAreas(ObjectCache cache, CodedObjectTaskCreateModel model)
        {
            // Unlike the collection lookup above, no default is supplied here, so the settings are
            // expected to be cached already.
            var settings = await cache.GetObject<AuditSettings>(cache.CreateKeyForAuditSettings(model.ObjectId, model.CustomerId));
            var areas = new List<NameIdObject>();
            // With no service areas the method returns an empty list.
            if (settings.ServiceAreas.Any())
            {
                foreach (var serviceArea in settings.ServiceAreas)
                {
                    areas.Add(new NameIdObject() { Id = serviceArea.Id, Name = serviceArea.Name });
                }
            }
            return areas;
        }
    }
}
