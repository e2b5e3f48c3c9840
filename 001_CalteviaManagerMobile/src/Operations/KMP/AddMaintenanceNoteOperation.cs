/*
 * Supplies the maintenance-note parts of AddCodedObjectTaskOperation. The constructor gives the
 * base the model and TaskType.MaintenanceNote. The overrides provide the server call, the
 * service-area lookup and the extra cached task list to update.
 */
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Operations.KMP
{
    public class AddMaintenanceNoteOperation : AddCodedObjectTaskOperation
    {
        public AddMaintenanceNoteOperation(MaintenanceNoteCreateModel model)
            : base(model, TaskType.MaintenanceNote)
        {
        }

        protected override async Task<long> ExecuteApiOperation(GMApiClient api, CodedObjectTaskCreateModel model)
        {
            // The cast works only when the base passes back a MaintenanceNoteCreateModel, as this
            // constructor supplies; any other model type throws InvalidCastException.
            return await api.CreateMaintenanceNote((MaintenanceNoteCreateModel)model);
        }

        protected override async Task<System.Collections.Generic.IList<NameIdObject>> GetServiceAreas(ObjectCache cache, CodedObjectTaskCreateModel model)
        {
            // Service areas come from the cached creation options, keyed by the coded object and
            // the customer of the note being created.
            var options = await cache.GetObject<MaintenanceNoteCreationOptions>(
                cache.CreateKeyForMaintenanceNoteCreationOptions(model.ObjectId, model.CustomerId));
            return options.ServiceAreas;
        }

        protected override async Task<Dictionary<string, CodedObjectTaskList>> GetAdditionalTaskListsToUpdate(ObjectCache cache, CodedObjectTaskCreateModel model)
        {
            var lists = new Dictionary<string, CodedObjectTaskList>();

            var ownTasksKey = cache.CreateKeyForOwnTasks();
            // When no own-task list is cached yet, an empty one is used, so the returned
            // dictionary always holds the own-tasks key.
            var ownTasks = await cache.GetObjectOrDefault<CodedObjectTaskList>(ownTasksKey) ?? new CodedObjectTaskList();
            lists.Add(ownTasksKey, ownTasks);

            return lists;
        }
    }
}
