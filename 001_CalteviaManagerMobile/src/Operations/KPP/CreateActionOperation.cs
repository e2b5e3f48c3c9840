/*
 * Adds a long-term planning action for a coded object, either directly through the API or, when
 * offline, as a local entry plus a queued DelayedKPPActionCreation. Both paths load the cached
 * ActionCollection (or start an empty one), append a KPPAction and write it back with
 * InsertStaleObject. The online path builds the entry from the server's response, so it gets a
 * real Id, and then adds a matching task to the audit point's cached task list. The offline path
 * builds the entry from the create model alone and leaves task lists and audit data untouched.
 */
#pragma warning disable 1591

using System;
using System.Linq;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using System.Globalization;

namespace Caltevia.Manager.Mobile.Operations.KPP
{
    public class CreateActionOperation : Operation
    {
        // CodedObject, when operation is created.
        // Use this to retrieve the cached copy of the action list
        // and also to update task lists for auditpoint.
        public LongTermPlanActionCreateModel Action { get; set; }
        /// <summary>
        /// Supplies only the currency symbol appended to the task's cost text; the number itself is
        /// formatted with the thread's current culture.
        /// </summary>
        readonly CultureInfo culture;

        public CreateActionOperation(LongTermPlanActionCreateModel action, CultureInfo culture) 
        {
            Action = action;
            this.culture = culture;
        }


        public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
        {
            string actionCacheKey = cache.CreateKeyForActionCollection(Action.ObjectId, Action.CustomerId);

            // Add to  cached copy
            var actionCache = await GetActionCollection(cache, actionCacheKey);

            // Add
            var newAction = await api.CreateLongTermPlanAction(Action);
            // The entry is added only after the API call returns, so a failing create throws
            // before the cached collection is written.
            actionCache.Actions.Add(new KPPAction
            {
                Id = newAction.Id,
                Name = newAction.Name,
                CostEstimate = newAction.CostEstimate,
                EndDate = newAction.EndDate,
                StartDate = newAction.StartDate,
                Status = newAction.Status,
                AuditPointId = newAction.AuditPointId
            });
            await cache.InsertStaleObject(actionCacheKey, actionCache);
            // Runs after the collection is stored; the server Id of the new action becomes the
            // task's ProjectId.
            await UpdateAuditPointTasks(cache, Action, newAction.Id);
        }

        /// <summary>
        /// Returns the cached collection for the key, or a new empty one when nothing is cached, so
        /// callers can add to it without a null check.
        /// </summary>
        private async Task<ActionCollection> GetActionCollection(ObjectCache cache, string actionCacheKey)
        {
            var actionCache = await cache.GetObjectOrDefault<ActionCollection>(actionCacheKey);

            if (actionCache == null)
                actionCache = new ActionCollection();

            return actionCache;
        }

        public override async Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            string actionCacheKey = cache.CreateKeyForActionCollection(Action.ObjectId, Action.CustomerId);
            var actionCache = await GetActionCollection(cache, actionCacheKey);

            //  Add

            actionCache.Actions.Add(new KPPAction
            {
                CostEstimate = Action.CostEstimate,
                Name = Action.Name,
                StartDate = new DateTime(Action.ScheduledYear, 1, 1),
                EndDate = new DateTime(Action.ScheduledYear, 12, 31),
                Status = LongTermPlanningStatus.ExecutionConsidered,
                AuditPointId = Action.AuditPointId
            });
          
            // The entry added above has no Id, spans 1 January to 31 December of ScheduledYear and
            // has status ExecutionConsidered; DelayedKPPActionCreation's rollback finds it again
            // by name, cost, that status and the start year.
            await cache.InsertStaleObject(actionCacheKey, actionCache);

            // The queued action carries the whole create model so the server call can be replayed
            // later.
            return new DelayedKPPActionCreation (Action);
        }


        /// <summary>
        /// Acts only when the model is a LongTermPlanActionCreateModel with an AuditPointId;
        /// otherwise it returns without touching the cache. Id is the server Id of the created
        /// action.
        /// </summary>
        protected async Task UpdateAuditPointTasks(ObjectCache cache, CodedObjectTaskCreateModel model, long Id)
        {
           
            LongTermPlanActionCreateModel kppModel = model as LongTermPlanActionCreateModel;
            if (kppModel != null)
            {
                //Tasks for audit point
                if (kppModel.AuditPointId.HasValue)
                {
                    string cacheKey = cache.CreateKeyForAuditPointTasks(kppModel.AuditPointId.Value, kppModel.CustomerId);

                    var taskList = await cache.GetObjectOrDefault<CodedObjectTaskList>(cacheKey);
                    if (taskList == null)
                    {
                        taskList = new CodedObjectTaskList();
                    }

                    // Example: a CostEstimate of 1234.5 formatted with "#.00" becomes 1234.50,
                    // followed by a space and the culture's currency symbol.
                    string currency = culture.NumberFormat.CurrencySymbol;
                    CodedObjectTask task = new CodedObjectTask()
                    {
                         CodedObject = "",
                        CustomerId = kppModel.CustomerId,
                       
                        ObjectId = kppModel.ObjectId,                       
                        Description = kppModel.Description,
                        Status = kppModel.StatusForNewTask,                      
                        Deadline = new DateTime(kppModel.ScheduledYear, 12, 31),
                        EstimatedStartsAt = new DateTime(kppModel.ScheduledYear, 1, 1),                       
                        AdditionalDescription = kppModel.CostEstimate.ToString("#.00") + " " + currency,
                        FinishedAt = new DateTime(kppModel.ScheduledYear, 12, 31),                        
                        ServiceArea = "",                       
                        Process = TaskType.LongTermPlanning,
                        ProjectId = Id,
                    };

                    taskList.Tasks.Add(task);
                    await cache.InsertObject(cacheKey, taskList);


                    // AuditId may be null even when AuditPointId is set; audit data is then left as is.
                    string auditKey = kppModel.AuditId.HasValue ? cache.CreateKeyForAuditData(kppModel.AuditId.Value, kppModel.CustomerId) : null;
                    AuditData audit = auditKey == null ? null : await cache.GetObjectOrDefault<AuditData>(auditKey);
                    if (audit != null)
                    {
                        // Raises ProcedureCount by one on every point with the matching Id in any
                        // group, then writes the audit data back under the same key.
                        audit.Groups.SelectMany(grp => grp.Points).Where(point => point.Id == kppModel.AuditPointId.Value).ForEach(point => point.ProcedureCount++);
                        await cache.InsertObject(auditKey, audit);
                    }


                }

            }
        }

        }
    }
