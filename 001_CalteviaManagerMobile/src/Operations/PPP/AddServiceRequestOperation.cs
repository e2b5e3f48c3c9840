/*
 * Creates a service request through the API and then brings cached data in line with it. The
 * operation takes the generic flow of its base class for coded-object tasks and supplies the
 * request-specific parts: the API call, service areas from cached settings, count updates after
 * the request is added, and an extra task list for a linked audit point. All shared state lives in
 * the ObjectCache, under keys built per customer.
 */
using Caltevia.Manager.Mobile.Extensions;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Operations.PPP
{
	public class AddServiceRequestOperation:AddCodedObjectTaskOperation
	{
		public AddServiceRequestOperation(ServiceRequestCreateModel model)
			:base(model,TaskType.ServiceRequest)
		{
		}

		protected override async Task<long> ExecuteApiOperation(GMApiClient api, CodedObjectTaskCreateModel model)
		{
			// The cast relies on the model being the ServiceRequestCreateModel given to the
			// constructor.
			return await api.CreateServiceRequest((ServiceRequestCreateModel)model);
		}

		protected override async Task<IList<NameIdObject>> GetServiceAreas(ObjectCache cache, CodedObjectTaskCreateModel model)
		{
			var settingsKey = cache.CreateKeyForServiceRequestSettings(model.ObjectId, model.CustomerId);
			var settings = await cache.GetObject<ServiceRequestSettings>(settingsKey);
			// Service areas come from the cached settings for this object and customer.
			return settings.ServiceAreas;
		}

		protected override async void OnTaskAdded(ObjectCache cache, CodedObjectTaskCreateModel model)
		{
			// The base class's post-add work runs before the request-specific counts are changed.
			base.OnTaskAdded(cache, model);
			var key = cache.CreateKeyForFavoritePortfolios();
			var favorites = await cache.GetObjectOrDefault<FavoritePortfolios>(key);
			if (favorites == null)
			{
				//if favorites are not found then abort.
				return;
			}
			// Only related objects that already have an entry in a portfolio's counts are
			// incremented.
			var relatedObjects = favorites.GetObjectHierarchy(model.ObjectId, model.CustomerId);
			var portfolios = favorites.FindPortfoliosContainingObject(model.ObjectId, model.CustomerId);
			foreach(var portfolio in portfolios)
			{
				//update count data
				var pKey = cache.CreateKeyForOpenServiceRequestCount(portfolio.PortfolioId, model.CustomerId);
				var counts = await cache.GetObject<PortfolioServiceRequestCounts>(pKey);
				// Each portfolio holding the object gains one, so a count of 4 becomes 5 in every
				// such portfolio.
				counts.CountForPortfolio++;
				foreach(var obj in relatedObjects)
				{
					if(counts.CountForObjects.ContainsKey(obj.ObjectId))
					{
						counts.CountForObjects[obj.ObjectId]++;
					}
				}
				// Changed counts must be written back under the same key to take effect in the
				// cache.
				await cache.InsertObject(pKey, counts);
			}

			//update audit point info
			if (model is ServiceRequestCreateModel pppModel)
			{
				// Both IDs are needed, because the audit data is found by audit and the point by
				// its ID.
				if (pppModel.AuditId.HasValue && pppModel.AuditPointId.HasValue)
				{
					//update audit point count in auditdata
					var auditDataKey = cache.CreateKeyForAuditData(pppModel.AuditId.Value, pppModel.CustomerId);
					var data = await cache.GetObjectOrDefault<AuditData>(auditDataKey);
					if (data != null)
					{
						// Every point with a matching ID, across all groups, is incremented.
						data
							.Groups
							.SelectMany(grp=>grp.Points)
							.Where(point=>point.Id == pppModel.AuditPointId.Value)
							.ForEach(point=>
							{
								point.ServiceRequestCount++;
							});
						await cache.InsertObject(auditDataKey, data);
					}
				}
			}
		}

		protected override async Task<Dictionary<string, CodedObjectTaskList>> GetAdditionalTaskListsToUpdate(ObjectCache cache, CodedObjectTaskCreateModel model)
		{
			Dictionary<string, CodedObjectTaskList> result = await base.GetAdditionalTaskListsToUpdate(cache,model);

			//audit point task list
			var sModel = model as ServiceRequestCreateModel;
			if (sModel!=null)
			{
				if (sModel.AuditPointId.HasValue)
				{
					var auditpointKey = cache.CreateKeyForAuditPointTasks(sModel.AuditPointId.Value, sModel.CustomerId);
					var taskList = await cache.GetObjectOrDefault<CodedObjectTaskList>(auditpointKey);
					// An empty list is used when none is cached, so the audit point still gets an
					// entry.
					if (taskList == null)
						taskList = new CodedObjectTaskList();
					// Dictionary.Add throws if the base method already returned this key.
					result.Add(auditpointKey,taskList);
				}
			}
			return result;
		}
	}
}
