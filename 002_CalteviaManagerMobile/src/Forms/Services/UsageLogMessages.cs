/*
 * Builds usage log messages for logins, logoffs, page views, customer and object selections and
 * detail pages, and hands each one to the usage logger on a background task. Every message carries
 * the current user, the time, an optional customer and process, and a JSON Data payload from
 * GetData. The last logged customer and object are kept so that repeated selections are not logged
 * again. They are cleared at construction, login and logoff. A successful send stores the current
 * time as last activity in the cache, and LogLogIn compares against that time to decide whether a
 * new login is due.
 */
using FreshMvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;
using Xamarin.Forms;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.Forms.Features;
using Caltevia.Manager.Mobile.ServerIntegration;
using Caltevia.Manager.Mobile.Forms.Features.ObjectSelection;
using Caltevia.Manager.Mobile.Forms.Features.CodedObject;
using Caltevia.Manager.Mobile.Forms.Features.Portfolio;
using Caltevia.Manager.Mobile.Forms.Features.Login;
using Caltevia.Manager.Mobile.Forms.ViewModels;
using Newtonsoft.Json;
using Caltevia.Manager.Mobile.Forms.Controls;
using Caltevia.Manager.Mobile.Forms.Features.OwnTasks;
using Caltevia.Manager.Mobile.Forms.Features.Audit;

namespace Caltevia.Manager.Mobile.Forms.Services
{
	public class UsageLogMessages
	{
		public UsageLogMessages(
			ICurrentUserProvider user,
			IUsageLogging usageLogger,
			TimeService timeService,
			ObjectCache cache,
			IRuntimeInformation runtimeInfo,
			IConnectionStatusProvider connectionStatusProvider,
			IErrorLogger errorLogger)
		{
			this.user = user;
			this.usageLogger = usageLogger;
			this.timeService = timeService;
			this.cache = cache;
			this.runtimeInfo = runtimeInfo;
			this.connectionStatusProvider = connectionStatusProvider;
			this.errorLogger = errorLogger;
			// Start with empty selections so the first real customer or object differs from the
			// tracked values.
			ResetCustomerAndObjectSelections();
		}

		public async Task LogLogIn(bool forceLog = false, bool resumed = false)
		{
			// GetLastActivity creates the entry with the current time when it is missing, so a
			// first call without forceLog sees about zero elapsed time and logs nothing. For
			// example, a last activity 61 minutes ago exceeds the 60-minute limit and a login is
			// logged.
			var lastActivity = await GetLastActivity();
			// If the user has been inactive longer than the configured period, we can then assume our user has been logged
			// off the app and we want to send a new log in message to the logging service.
			if (DateTime.UtcNow - lastActivity.LastActivity > LOG_NEW_LOGIN_AFTER_USER_INACTIVE || forceLog)
			{
				ResetCustomerAndObjectSelections();
				var msg = CreateMessage();
				msg.LogType = UsageLogType.LogIn;
				msg.Data = new { AppVersion = runtimeInfo.DeviceVersion, Resumed = resumed };
				// Send is not awaited here, so the login message goes out in the background.
				Send(msg);
			}
		}

		public async Task LogLogOff()
		{
			ResetCustomerAndObjectSelections();
			var msg = CreateMessage();
			msg.LogType = UsageLogType.LogOff;
			msg.RequestImmediateLogging = true; // force logging
			// Unlike the other methods, logoff awaits the send task, so callers wait until the
			// logging attempt has finished.
			await Send(msg);
		}

		public void LogCodedObjectPage(Process process, CodedObjectVM cod, Page page)
		{
			// A null object logs an empty customer and content id 0; page must not be null.
			var customerId = cod?.CustomerId ?? Guid.Empty;
			var codId = cod?.Id ?? 0;

			var msg = CreateMessage(process, customerId);
			msg.ContentId = codId;
			msg.Customer = customerId;
			msg.LogType = UsageLogType.MobilePage;
			msg.Data = GetData(codId, cod?.Name, ObjectSelectionSource.Object, page.GetType().Name);
			Send(msg);
		}

		public async Task LogCustomerChange(CodedObjectVM covm, Page page)
		{
			// Logged only when the customer differs from the last one logged; the tracked object
			// id is left unchanged.
			if (covm != null && covm.CustomerId != currentCustomerId)
			{
				currentCustomerId = covm.CustomerId;
				var customerId = covm.CustomerId;
				var msg = CreateMessage(customer: customerId);
				msg.ContentId = covm.Id;
				msg.LogType = UsageLogType.CustomerSelection;
				// The customer name comes from the cached favourite portfolios and is null when no
				// favourite has that customer.
				msg.Data = GetData(covm.Id, covm.Name, ObjectSelectionSource.Object, page.GetType().Name, new { CustomerName = await FindCustomerName(covm.CustomerId) });
				Send(msg);
			}
		}

		public void LogCustomerChange(PortfolioVM pvm, Page page)
		{
			if (pvm != null && pvm.CustomerId != currentCustomerId)
			{
				currentCustomerId = pvm.CustomerId;
				var customerId = pvm.CustomerId;
				var msg = CreateMessage(customer: customerId);
				msg.ContentId = pvm.Id;
				msg.LogType = UsageLogType.CustomerSelection;
				msg.Data = GetData(pvm.Id, pvm.Name, ObjectSelectionSource.Porfolio, page.GetType().Name, new { CustomerName = pvm.CustomerName });
				Send(msg);
			}
		}

		public void LogObjectSelection(CodedObjectVM covm, Page page)
		{
			// This method leaves currentCustomerId untouched. An object whose customer differs
			// from the tracked one is therefore logged on every call until LogCustomerChange
			// records that customer.
			if (covm != null && (covm.CustomerId != currentCustomerId || covm.Id != currentCodedObjectId))
			{
				currentCodedObjectId = covm.Id;
				var customerId = covm.CustomerId;
				var msg = CreateMessage(customer: customerId);
				msg.ContentId = covm.Id;
				msg.LogType = UsageLogType.ObjectSelection;
				msg.Data = GetData(covm.Id, covm.Name, ObjectSelectionSource.Object, page.GetType().Name);
				Send(msg);
			}
		}

		public void LogObjectSelection(PortfolioVM pvm, Page page)
		{
			if (pvm != null && (pvm.CustomerId != currentCustomerId || pvm.Id != currentCodedObjectId))
			{
				// Portfolio and object ids share currentCodedObjectId, so a portfolio and an
				// object with the same id and customer count as the same selection.
				currentCodedObjectId = pvm.Id;
				var customerId = pvm.CustomerId;
				var msg = CreateMessage(customer: customerId);
				msg.ContentId = pvm.Id;
				msg.LogType = UsageLogType.ObjectSelection;
				msg.Data = GetData(pvm.Id, pvm.Name, ObjectSelectionSource.Porfolio, page.GetType().Name, new { CustomerName = pvm.CustomerName });
				Send(msg);
			}
		}

		public void LogObjectTask(CodedObjectVM covm, Page page, TaskStatus filter = TaskStatus.Unknown)
		{
			// Unlike LogTask, covm must not be null here.
			var customerId = covm.CustomerId;
			var msg = CreateMessage(customer: customerId);
			msg.ContentId = covm.Id;
			msg.LogType = UsageLogType.MobilePage;
			msg.Data = GetData(covm.Id, covm.Name, ObjectSelectionSource.Object, page.GetType().Name, new { Filter = GetFilterLogData(filter) });
			Send(msg);
		}

		public void LogTask(CodedObjectTaskVM task, Page page, TaskStatus filter = TaskStatus.Unknown)
		{
			// A null task logs an empty customer, id 0 and no name.
			var customerId = task?.CustomerId ?? Guid.Empty;

			var msg = CreateMessage(customer: customerId);
			msg.ContentId = task?.Id ?? 0;
			msg.LogType = UsageLogType.MobilePage;
			msg.Data = GetData(task?.Id ?? 0, task?.CodedObjectName, ObjectSelectionSource.NA, page.GetType().Name, new { Filter = GetFilterLogData(filter) });
			Send(msg);
		}

		public void LogPortfolioTask(PortfolioVM pvm, Page page, TaskStatus filter = TaskStatus.Unknown)
		{
			var customerId = pvm.CustomerId;
			var msg = CreateMessage(customer: customerId);
			msg.ContentId = pvm.Id;
			msg.LogType = UsageLogType.MobilePage;
			msg.Data = GetData(pvm.Id, pvm.Name, ObjectSelectionSource.Porfolio, page.GetType().Name, new { Filter = GetFilterLogData(filter) });
			Send(msg);
		}

		public void LogFavoritePortfolios(Page page)
		{
			LogStandalonePage(page);
		}

		public void LogSetting(Page page)
		{
			LogStandalonePage(page);
		}

		public void LogMap(Page page)
		{
			LogStandalonePage(page);
		}

		public void LogNotification(Page page)
		{
			LogStandalonePage(page);
		}

		public void LogEditFavorite(Page page)
		{
			LogStandalonePage(page);
		}

		public void LogDetailPage(AuditIdentifier audit, Process process, Page page)
		{
			// Audit detail pages use the audit id as content id and 0 as the object id.
			LogDetailPage(audit.Id, 0, audit.CodedObjectName, audit.CustomerId, process, page.GetType().Name);
		}

		public void LogDetailPage(CodedObjectTaskVM task, Process process, Page page)
		{
			LogDetailPage(task.Id, task.CodedObjectId, task.CodedObjectName, task.CustomerId, process, page.GetType().Name);
		}

		public void LogDetailPage(CodedObjectVM covm, Process process, Page page)
		{
			// Object detail pages have no content id; the object id goes into the data.
			LogDetailPage(0, covm.Id, covm.Name, covm.CustomerId, process, page.GetType().Name);
		}
		public void LogDetailPage(LongTermPlanningVM ltpvm, Process process, Page page)
		{
			LogDetailPage(ltpvm.Id, ltpvm.CodedObjectId, ltpvm.CodedObjectName, ltpvm.CustomerId, process, page.GetType().Name);
		}

		private void LogStandalonePage(Page page)
		{
			// Standalone pages carry no customer, content id 0 and source NA.
			var msg = CreateMessage();
			msg.LogType = UsageLogType.MobilePage;
			msg.Data = GetData(0, null, ObjectSelectionSource.NA, page.GetType().Name);
			Send(msg);
		}

		private void LogDetailPage(long id, long objectId, string objectName, Guid customerId, Process process, string pageName = null)
		{
			// The selection source comes from the navigation stack, not from the caller.
			var source = ResolveSelectionSource();
			var msg = CreateMessage(process, customerId);
			msg.ContentId = id;
			msg.LogType = UsageLogType.MobileDetailPage;
			msg.Data = GetData(objectId, objectName, source, pageName);
			Send(msg);
		}

		private static ObjectSelectionSource ResolveSelectionSource()
		{
			// Walks from the page below the current one down to the root, and the nearest
			// recognised page model decides. For example, the stack Root, PortfolioTasks, Detail
			// gives Porfolio at index 1; a one-page stack skips the loop and gives NA.
			var stack = App.CurrentApp.RootNavigationPage.CurrentPage.Navigation.NavigationStack;

			for (var i = stack.Count - 2; i >= 0; i--)
			{
				var model = stack[i].GetModel();
				if (model is OwnTasksPageModel)
				{
					return ObjectSelectionSource.Object;
				}
				else if (
					model is PortfolioTasksPageModel
					|| model is PortfolioGraphPageModel)
				{
					return ObjectSelectionSource.Porfolio;
				}
				else if (
					model is ObjectSelectorPageModel
					|| model is CodedObjectPageModel
					|| model is CodedObjectTasksPageModel)
				{
					return ObjectSelectionSource.Object;
				}
			}

			return ObjectSelectionSource.NA;
		}

		private UsageLogMessage CreateMessage(Process? process = null, Guid customer = default(Guid))
		{
			return new UsageLogMessage()
			{
				User = user.UserId ?? Guid.Empty,
				Timestamp = timeService.GetTime(),
				Customer = customer,
				ContentId = 0,
				UsedProcess = process
			};
		}

		private Task Send(UsageLogMessage msg)
		{
			if (msg != null)
			{
				// Both the log call and the activity update run on a pool thread. Last activity is
				// updated only after the logger call succeeds, and failures are caught inside the
				// task.
				return Task.Run(async () =>
				{
					try
					{
						await usageLogger.LogUsageData(msg);
						await UpdateLastActivity(DateTime.UtcNow);
					}
					catch (Exception ex)
					{
						// An invalid login, direct or wrapped one level, shows the login page on
						// the main thread instead of recording an error.
						if (ex is InvalidLoginException || ex.InnerException is InvalidLoginException)
						{
							await Device.InvokeOnMainThreadAsync(async () => await LoginPageModel.ShowLoginPage());
							return;
						}

						ex.Data.Add("UsageLogging", "UsageLoggin failed silently, App did not crash.");
						errorLogger.Log(ex);
					}
				});
			}

			// A null message produces an already completed task.
			return Task.CompletedTask;
		}

		private void ResetCustomerAndObjectSelections()
		{
			currentCustomerId = Guid.Empty;
			currentCodedObjectId = 0;
		}

		private async Task UpdateLastActivity(DateTime dateTime)
		{
			// The cached last-activity object is updated in place; ConfigureAwait(false) keeps the
			// continuation off the captured context.
			await cache
				.UpdateCachedObject<UserLastActivity>(
					cache.CreateKeyForLastActivityTime(),
					(activity => { activity.LastActivity = dateTime; return true; })).ConfigureAwait(false);
		}

		private async Task<UserLastActivity> GetLastActivity()
		{
			return await cache.GetOrCreateObject<UserLastActivity>(
				cache.CreateKeyForLastActivityTime(),
				(() => { return new UserLastActivity() { LastActivity = DateTime.UtcNow }; }));
		}

		private async Task<string> FindCustomerName(Guid customerId)
		{
			// Any missing link gives null: no cached favourites, no portfolio list or no matching
			// customer.
			var favorites = await cache.GetObjectOrDefault<FavoritePortfolios>(cache.CreateKeyForFavoritePortfolios());
			return favorites
				?.Portfolios
				?.FirstOrDefault(f => f.CustomerId == customerId)
				?.CustomerName;
		}

		private static object GetFilterLogData(TaskStatus filter)
		{
			// Unknown is logged as an empty string. Callers wrap this result again, so CustomData
			// looks like {Filter:{Filter:"Open"}}.
			return new { Filter = filter != TaskStatus.Unknown ? filter.ToString() : "" };
		}

		private string GetData(long id, string name, ObjectSelectionSource selectionSource, string page, object customData = null)
		{
			// When no page name is given, Page falls back to the current page of the main
			// FreshNavigationContainer, or null if the main page is not one.
			var data = new CustomObjectData
			{
				Id = id,
				Name = name,
				SelectionSource = selectionSource.ToString(),
				Offline = connectionStatusProvider.ConnectionState == ConnectionState.Offline,
				Page = page ?? (App.CurrentApp.MainPage as FreshNavigationContainer)?.CurrentPage?.GetType().Name,
				CustomData = customData
			};

			return JsonConvert.SerializeObject(data);
		}

		/// <summary>
		/// Values are logged by name through ToString, so renaming a member changes the logged
		/// text.
		/// </summary>
		private enum ObjectSelectionSource
		{
			NA,
			Porfolio,
			Object
		}

		private class CustomObjectData
		{
			public long Id { get; set; }
			public string Name { get; set; }
			public string SelectionSource { get; set; }
			public bool Offline { get; set; }
			public string Page { get; set; }
			public object CustomData { get; set; }
		}

		readonly ICurrentUserProvider user;
		readonly TimeService timeService;
		readonly IUsageLogging usageLogger;
		readonly ObjectCache cache;
		Guid currentCustomerId;
		long currentCodedObjectId;
		/// <summary>
		/// Inactivity longer than this makes LogLogIn send a new login message.
		/// </summary>
		readonly TimeSpan LOG_NEW_LOGIN_AFTER_USER_INACTIVE = TimeSpan.FromMinutes(60);
		readonly IRuntimeInformation runtimeInfo;
		readonly IConnectionStatusProvider connectionStatusProvider;
		readonly IErrorLogger errorLogger;
	}
}
