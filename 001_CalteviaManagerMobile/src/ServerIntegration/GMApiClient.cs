/*
 * Calls the backend's REST API for each app feature and turns the answers into app models with the
 * static mappers of GMApiClient. Apart from Ping, every public method reaches Execute, either
 * directly or through Get, Send, Bytes, Text or Upload. Execute checks the connectivity state,
 * points the rest client at the current backend, fetches a bearer token, and runs a freshly built
 * request under a named Polly retry policy. Every response goes through Checked, which publishes
 * its transfer rate and throws GMApiException for error statuses. Transport failures that outlast
 * the retries are also announced on ConnectionLost. SetConnectivity switches authorized calls to
 * throwing GMOfflineException before any network traffic.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Authorization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration.Models;
using Caltevia.Manager.Mobile.ServerIntegration.RestClient;
using Caltevia.Manager.Mobile.Services;
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Model.RestModel.DHP;
using Caltevia.Manager.Model.RestModel.KAP;
using Caltevia.Manager.Model.RestModel.KHP;
using Caltevia.Manager.Model.RestModel.KMP;
using Caltevia.Manager.Model.RestModel.KPP;
using Caltevia.Manager.Model.RestModel.KSP;
using Caltevia.Manager.Model.RestModel.LAP;
using Caltevia.Manager.Model.RestModel.PJP;
using Caltevia.Manager.Model.RestModel.PPP;
using Newtonsoft.Json;
using Polly;
using Polly.Registry;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.ServerIntegration
{
    /// <summary>
    /// The backend's REST API, relative to the current backend's ApiAddress. Route table: the
    /// Routes class below. Bodies are the 003 Rm classes as JSON; every call sends the bearer token
    /// and Accept-Language, and X-CustomerId when it takes a customer. Shapes the table leaves open:
    /// GET service-requests/{id} and maintenance-notes/{id} add "History" and "Images"
    /// (SimpleDocumentWithBase64ImageRm, ImageSource a data URI or plain base64); GET portfolios is
    /// PortfolioDataRm&lt;PortfolioObjectWithFavoriteChildCountRm&gt;[]; favourite coordinates are
    /// the attributes "Latitude" and "Longitude"; created ids come back as a JSON number and
    /// registration ids as a JSON string or text; query strings are escaped, enums go by name,
    /// bools in lower case. A 409 is an error except on a meter reading, where it carries the
    /// server's warning.
    /// </summary>
    public partial class GMApiClient : IGMPingClient, ITransferRateSource
    {
        /// <summary>
        /// Paths are relative to the backend's ApiAddress. The placeholders are filled by position
        /// through R, so the argument order of each R call must match the placeholder order.
        /// </summary>
        static class Routes
        {
            public const string Ping = "ping";
            public const string PreferredLoginAddress = "mobile/preferred-login-address";
            public const string MobileVersion = "mobile/version";
            public const string UsageLogs = "usage-logs";
            public const string Registrations = "devices/registrations";
            /// <summary>
            /// This is the only route whose placeholder takes a free string. DeregistrationAsync
            /// escapes the registration id before inserting it as a path segment.
            /// </summary>
            public const string Registration = "devices/registrations/{0}";
            public const string Customers = "customers";
            public const string User = "user";
            public const string FavoritePortfolios = "favorites/portfolios";
            public const string Portfolios = "portfolios";
            public const string Facilities = "facilities";
            /// <summary>
            /// Portfolio comes before facility here. GetBuildings passes its arguments in that
            /// order.
            /// </summary>
            public const string Buildings = "portfolios/{0}/facilities/{1}/buildings";
            public const string Favorite = "portfolios/{0}/objects/{1}/favorite";
            public const string Tasks = "tasks";
            public const string OwnTasks = "tasks/own";
            public const string ServiceRequests = "service-requests";
            public const string ServiceRequest = "service-requests/{0}";
            public const string ServiceRequestSettings = "objects/{0}/service-request-settings";
            public const string OpenServiceRequestCount = "portfolios/{0}/service-requests/open-count";
            public const string ServiceRequestObjectSummary = "objects/{0}/service-requests/summary";
            public const string ServiceRequestPortfolioSummary = "portfolios/{0}/service-requests/summary";
            /// <summary>
            /// The three placeholders are the service request, then the document, then the file.
            /// The maintenance-note and action file routes use the same order.
            /// </summary>
            public const string ServiceRequestFile = "service-requests/{0}/documents/{1}/files/{2}";
            public const string ServiceRequestDocuments = "service-requests/{0}/documents";
            public const string ServiceRequestComments = "service-requests/{0}/comments";
            public const string ServiceRequestPhase = "service-requests/{0}/phase";
            public const string MaintenanceNotes = "maintenance-notes";
            public const string MaintenanceNote = "maintenance-notes/{0}";
            public const string MaintenanceNoteSettings = "objects/{0}/maintenance-note-settings";
            public const string MaintenanceNoteObjectSummary = "objects/{0}/maintenance-notes/summary";
            public const string MaintenanceNotePortfolioSummary = "portfolios/{0}/maintenance-notes/summary";
            public const string MaintenanceNoteFile = "maintenance-notes/{0}/documents/{1}/files/{2}";
            public const string MaintenanceNoteDocuments = "maintenance-notes/{0}/documents";
            public const string MaintenanceNotePhase = "maintenance-notes/{0}/phase";
            public const string MaintenanceTask = "maintenance-tasks/{0}";
            public const string MaintenanceTaskPhase = "maintenance-tasks/{0}/phase";
            public const string MaintenanceTaskObjectSummary = "objects/{0}/maintenance-tasks/summary";
            public const string MaintenanceTaskPortfolioSummary = "portfolios/{0}/maintenance-tasks/summary";
            public const string MaintenanceJobPhase = "maintenance-jobs/{0}/phase";
            public const string Meters = "objects/{0}/meters";
            public const string OldestReadingDates = "portfolios/{0}/meters/oldest-reading-dates";
            public const string Readings = "meters/{0}/readings";
            public const string Reading = "meters/{0}/readings/{1}";
            public const string ObjectAudits = "objects/{0}/audits";
            public const string AuditSettings = "objects/{0}/audit-settings";
            public const string Audits = "audits";
            public const string Audit = "audits/{0}";
            public const string AuditPhase = "audits/{0}/phase";
            public const string AuditNote = "audits/{0}/note";
            public const string AuditPointPictureUpload = "audits/{0}/points/{1}/pictures";
            public const string AuditPointAnswer = "audit-points/{0}/answer";
            public const string AuditPointNote = "audit-points/{0}/note";
            public const string AuditPointInUse = "audit-points/{0}/in-use";
            public const string AuditPointDeficiency = "audit-points/{0}/serious-deficiency";
            public const string AuditPointPictures = "audit-points/{0}/pictures";
            public const string AuditPointPicture = "audit-points/{0}/pictures/{1}";
            public const string AuditPointTasks = "audit-points/{0}/tasks";
            public const string AuditPointDuplicate = "audit-points/{0}/duplicate";
            public const string ActionSettings = "actions/settings";
            public const string ObjectActions = "objects/{0}/actions";
            public const string ObjectCostSummary = "objects/{0}/actions/cost-summary";
            public const string PortfolioCostSummary = "portfolios/{0}/actions/cost-summary";
            public const string Actions = "actions";
            public const string ActionDetails = "actions/{0}";
            public const string ActionDocuments = "actions/{0}/documents";
            public const string ActionFile = "actions/{0}/documents/{1}/files/{2}";
            public const string ActionApprovers = "actions/{0}/approvers";
            public const string ActionApprovingStatus = "actions/{0}/approving-status";
            public const string ActionApproval = "actions/{0}/approval";
            public const string ActionRecommendation = "actions/{0}/recommendation";
        }

        private readonly IAuthenticationProvider authenticationProvider;
        private readonly IRestClient restClient;
        private readonly ILocalization localization;
        private readonly IBackendAddressManager backendAddressManager;
        /// <summary>
        /// The registry is built once for each client instance. Execute looks up a policy by name
        /// on every call: the file-upload retry policy when an upload body is present, and the API
        /// retry policy otherwise.
        /// </summary>
        private readonly PolicyRegistry policies = RestClientPolicyConfiguration.Configure(new PolicyRegistry());
        // Responses arrive on many threads at once; their rates reach listeners one at a time.
        private readonly ISubject<long> transferRates = Subject.Synchronize(new Subject<long>());
        /// <summary>
        /// This subject carries no data, only the event. It fires once for each call whose
        /// transport failure or timeout outlasts the retry policy. As a plain Rx subject, it only
        /// reaches subscribers that were already subscribed.
        /// </summary>
        private readonly Subject<Unit> connectionLost = new Subject<Unit>();
        /// <summary>
        /// Starts as Online and changes only through SetConnectivity. Execute reads it before every
        /// authorized call. Ping and calls made without authorization never look at it.
        /// </summary>
        private ConnectionState connectivity = ConnectionState.Online;

        /// <summary>
        /// Only stores its collaborators. No address, token or request is resolved until a call is
        /// made, and Execute resolves the backend address again on every call.
        /// </summary>
        public GMApiClient(IAuthenticationProvider authenticationProvider, IRestClient restClient, ILocalization localization, IBackendAddressManager backendAddressManager)
        {
            this.authenticationProvider = authenticationProvider;
            this.restClient = restClient;
            this.localization = localization;
            this.backendAddressManager = backendAddressManager;
        }

        #region Connection

        /// <summary>
        /// Takes effect on the next call that reaches the offline check in Execute. Requests
        /// already past that check run to their end.
        /// </summary>
        public void SetConnectivity(ConnectionState connectionState) => connectivity = connectionState;

        /// <summary>
        /// Values arrive as Checked publishes them, for successful and failed responses alike. A
        /// response that reports the not-supported marker publishes nothing.
        /// </summary>
        public IObservable<long> TransferRateUpdated() => transferRates;

        /// <summary>
        /// Fires only for transport failures or timeouts inside Execute, after its retries. Error
        /// statuses from the server and failures in Ping never raise it.
        /// </summary>
        public IObservable<Unit> ConnectionLost() => connectionLost;

        /// <summary>
        /// One try in any connection state; a failure reaches the checker as it is.
        /// </summary>
        public async Task<PingResult> Ping()
        {
            // The address is set on every ping, so the probe always goes to the backend the
            // address manager currently names.
            await restClient.SetApiAddress(backendAddressManager);
            // Sends the bearer token and language but no customer header. Token can throw
            // InvalidLoginException here, before any network traffic.
            var request = restClient.CreateRequest(Routes.Ping, "GET").SetHeaders(null, await Token(), localization);
            // Runs directly on the rest client rather than through Execute. That means no retry
            // policy, no 401 token refresh and no ConnectionLost event. A non-2xx status still
            // throws GMApiException from Checked, which also publishes the transfer rate.
            var response = Checked(await restClient.ExecuteRequestAsync<PingContentRm>(request, CancellationToken.None));
            // Ok is only ever true here, because every failure leaves this method as an exception
            // instead of a false result.
            return new PingResult { Ok = true, TransferRate = response.TransferRate };
        }

        #endregion

        #region Login, devices, misc

        /// <summary>
        /// Asked before a session exists, so it goes without a token and without the offline check.
        /// </summary>
        public async Task<AddressString> GetPreferredLoginAddress(string assemblyVersion)
        {
            // Escaped here because query values are appended to the URL as they are. A null
            // version is sent as an empty value.
            var query = new { version = Uri.EscapeDataString(assemblyVersion ?? string.Empty) };
            // authorize: false skips both the offline check and the token, and Execute then adds
            // only the Accept-Language header. If the body holds no data, the AddressString is
            // built from null.
            var rm = (await Execute<BackendAddressStringRm>("GET", Routes.PreferredLoginAddress, null, query: query, authorize: false)).Data;
            return new AddressString(rm?.AddressString);
        }

        public async Task<MobileVersion> GetMobileVersion()
        {
            // Passes no customer id, so the request carries no X-CustomerId header.
            var rm = await Get<MobileVersionRm>(Routes.MobileVersion, null);
            return new MobileVersion { MobileReleaseVersion = rm.MobileReleaseVersion, MobileMinimumVersion = rm.MobileMinimumVersion };
        }

        /// <summary>
        /// Each message is converted by UsageLog, which turns a non-string Data object into JSON
        /// text. The converted list is then posted in a single request with no customer header.
        /// </summary>
        public Task AddUsageLogs(List<UsageLogMessage> messages)
            => Send("POST", Routes.UsageLogs, null, messages.Select(UsageLog).ToList());

        /// <summary>
        /// The platform travels as its enum name. Text reads the returned registration id as a JSON
        /// string when possible, and otherwise as the raw body text.
        /// </summary>
        public Task<string> CreateOrUpdateRegistrationAsync(string handle, DeviceRegistration.NotificationPlatform platform)
            => Text(Execute<string>("PUT", Routes.Registrations, null, new DeviceRegistration { Platform = platform.ToString(), Handle = handle }));

        /// <summary>
        /// The registration id is escaped because it becomes a path segment. The server's answer
        /// comes back through Text, the same way as for registration.
        /// </summary>
        public Task<string> DeregistrationAsync(string registrationId, DeviceRegistration.NotificationPlatform platform)
            => Text(Execute<string>("DELETE", R(Routes.Registration, Uri.EscapeDataString(registrationId)), null));

        /// <summary>
        /// Uses the same collection route as registration, but with DELETE, no body and no customer
        /// header. The response is not read.
        /// </summary>
        public Task DeregisterAllDevicesAsync() => Send("DELETE", Routes.Registrations, null);

        #endregion

        #region Customers, favourites, hierarchy

        /// <summary>
        /// Each customer becomes a Customer with its GUID and name, in the order the server returns
        /// them.
        /// </summary>
        public async Task<IList<Customer>> GetCustomers()
            => (await Get<List<CustomerRm>>(Routes.Customers, null)).Select(c => new Customer { CustomerGuid = c.CustomerId, CustomerName = c.CustomerName }).ToList();

        /// <summary>
        /// The customer id goes in the X-CustomerId header, and the answer's fields are copied one
        /// to one.
        /// </summary>
        public async Task<UserInfo> GetUserInfo(Guid customerId)
        {
            var u = await Get<UserInfoRm>(Routes.User, customerId);
            return new UserInfo { UserGuid = u.UserGuid, FirstName = u.FirstName, LastName = u.LastName, Email = u.Email, LanguageCode = u.LanguageCode, CurrencyCode = u.CurrencyCode };
        }

        /// <summary>
        /// Sends no customer header, because the answer is grouped per customer. Favorites copies
        /// each group's id and name into its portfolios.
        /// </summary>
        public async Task<FavoritePortfolios> GetFavoritePortfolios()
            => Favorites(await Get<List<CustomerDataRm<List<FavoritePortfolioDataRm<List<FavoriteObjectHierarchyWithAttributesRm>>>>>>(Routes.FavoritePortfolios, null));

        /// <summary>
        /// The customer id is sent as the header and also stamped on every mapped object, since the
        /// portfolio items do not carry it.
        /// </summary>
        public async Task<List<CodedObjectWithFavoriteInfo>> GetRootCodedObjects(Guid customerId)
            => RootObjects(await Get<List<PortfolioDataRm<PortfolioObjectWithFavoriteChildCountRm>>>(Routes.Portfolios, customerId), customerId);

        public async Task<CustomerDataRm<IList<CodedObjectWithFavoriteInfo>>> GetFacilities(Guid customerId)
        {
            // Facilities are mapped with portfolio id 0, because this call is not scoped to a
            // portfolio. The wrapper keeps the server's customer id and name beside the mapped
            // list.
            var rm = await Get<CustomerDataRm<List<CodedObjectWithFavoriteInfoRm>>>(Routes.Facilities, customerId);
            return new CustomerDataRm<IList<CodedObjectWithFavoriteInfo>>
            {
                CustomerId = rm.CustomerId,
                CustomerName = rm.CustomerName,
                Data = Many(rm.Data).Select(o => FavoriteInfo(o, customerId, CodedObjectTypes.Facility, 0)).ToList()
            };
        }

        /// <summary>
        /// Every building is tagged with the portfolioId it was requested under. The route receives
        /// the portfolio first and the facility second.
        /// </summary>
        public async Task<IList<CodedObjectWithFavoriteInfo>> GetBuildings(Guid customerId, long portfolioId, long facilityId)
            => (await Get<List<CodedObjectWithFavoriteInfoRm>>(R(Routes.Buildings, portfolioId, facilityId), customerId))
                .Select(o => FavoriteInfo(o, customerId, CodedObjectTypes.Building, portfolioId)).ToList();

        /// <summary>
        /// PUT on this route adds the favourite mark, and DELETE on the same route below removes
        /// it. Neither reads the response body.
        /// </summary>
        public Task SetFavorite(Guid customerId, long portfolioId, long objectId) => Send("PUT", R(Routes.Favorite, portfolioId, objectId), customerId);

        public Task RemoveFavorite(Guid customerId, long portfolioId, long objectId) => Send("DELETE", R(Routes.Favorite, portfolioId, objectId), customerId);

        #endregion

        #region Tasks

        /// <summary>
        /// The ids are sent as the ids query value and passed again to TaskList. That way a task
        /// that spans several objects is shown under one of the requested ones. Cancelling ct stops
        /// the request, and that cancellation is not reported on ConnectionLost.
        /// </summary>
        public async Task<CodedObjectTaskList> GetObjectTasks(CancellationToken ct, long[] codedObjectIds, Guid customerId)
            => TaskList(await Get<List<TaskRm>>(Routes.Tasks, customerId, new { ids = codedObjectIds }, ct), customerId, codedObjectIds);

        /// <summary>
        /// Own tasks come grouped per customer. Each group is mapped with its own customer id and
        /// without listedFor, so each task keeps its first object. All groups are merged into one
        /// list in response order.
        /// </summary>
        public async Task<CodedObjectTaskList> GetOwnTasks()
            => new CodedObjectTaskList
            {
                Tasks = (await Get<List<CustomerDataRm<List<TaskRm>>>>(Routes.OwnTasks, null)).SelectMany(c => TaskList(c.Data, c.CustomerId).Tasks).ToList()
            };

        #endregion

        #region Service requests

        /// <summary>
        /// Deserialized into the private subclass so that the History and Images arrays are read
        /// along with the details.
        /// </summary>
        public async Task<ServiceRequest> GetServiceRequest(long id, Guid customerId)
            => ToServiceRequest(await Get<ServiceRequestDetailsWithHistoryRm>(R(Routes.ServiceRequest, id), customerId));

        public async Task<ServiceRequestSettings> GetServiceRequestSettings(long codedObjectId, Guid customerId)
            => ToSettings(await Get<ServiceSettingsForObjectRm>(R(Routes.ServiceRequestSettings, codedObjectId), customerId));

        public async Task<PortfolioServiceRequestCounts> GetOpenServiceRequestCount(long portfolioId, Guid customerId)
        {
            var c = await Get<OpenServiceRequestCountsRm>(R(Routes.OpenServiceRequestCount, portfolioId), customerId);
            // A missing per-object map becomes an empty dictionary, so callers can look up an
            // object id without a null check.
            return new PortfolioServiceRequestCounts { CountForPortfolio = c.CountForPortfolio, CountForObjects = c.CountForObjects ?? new Dictionary<long, int>() };
        }

        public Task<ServiceRequestSummary> GetServiceRequestObjectSummary(long codedObjectId, Guid customerId)
            => LoadServiceRequestSummary(R(Routes.ServiceRequestObjectSummary, codedObjectId), customerId);

        public Task<ServiceRequestSummary> GetServiceRequestPortfolioSummary(long portfolioId, Guid customerId)
            => LoadServiceRequestSummary(R(Routes.ServiceRequestPortfolioSummary, portfolioId), customerId);

        /// <summary>
        /// Shared by the object and portfolio summaries, which differ only in their route. The
        /// server's UnderProgress count becomes InProgress.
        /// </summary>
        private async Task<ServiceRequestSummary> LoadServiceRequestSummary(string resource, Guid customerId)
        {
            var s = await Get<ServiceRequestGraphDataRm>(resource, customerId);
            return new ServiceRequestSummary { New = s.New, InProgress = s.UnderProgress, Finished = s.Finished };
        }

        public Task<byte[]> GetServiceRequestDocumentFile(long serviceRequestId, long documentId, long fileId, Guid customerId)
            => Bytes(R(Routes.ServiceRequestFile, serviceRequestId, documentId, fileId), customerId);

        public async Task<long> CreateServiceRequest(ServiceRequestCreateModel m)
        {
            // The POST answers with the new id as a JSON number, and every upload below uses that
            // id.
            var id = await Send<long>("POST", Routes.ServiceRequests, m.CustomerId, new CreateServiceRequestRm
            {
                Service = new CreateServiceRm
                {
                    ObjectId = m.ObjectId, Request = m.Description, ServiceAreaId = m.ServiceAreaId, AdviceTypeId = m.AdviceTypeId,
                    UrgencyId = m.UrgencyId, AuditPointId = m.AuditPointId, NotifyCreatorOnStateChange = m.Customer?.SendEmail ?? false
                },
                Customer = new CreateServiceCustomerRm { Name = m.Customer?.Name, Email = m.Customer?.Email, PhoneNumber = m.Customer?.Phone, CostCenterId = m.Customer?.CostCenterId }
            });
            // Files are uploaded one at a time, only after the request exists. If an upload
            // throws, the exception leaves this method, and nothing created earlier is removed
            // here. A null file list uploads nothing.
            foreach (var file in Many(m.Files))
            {
                await Upload(R(Routes.ServiceRequestDocuments, id), m.CustomerId, file, new CreateServiceRequestFileDocumentRm { ServiceRequestId = id });
            }
            return id;
        }

        /// <summary>
        /// Null ids are sent as null in the body. The server's answer is returned as its own model,
        /// not mapped.
        /// </summary>
        public Task<ServiceRequestRm> UpdateServiceRequest(long id, Guid customerId, long? serviceAreaId, long? adviceTypeId, long? urgencyId, long? costCenterId)
            => Send<ServiceRequestRm>("PUT", R(Routes.ServiceRequest, id), customerId,
                new UpdateServiceRequestRm { ServiceAreaId = serviceAreaId, AdviceTypeId = adviceTypeId, UrgencyId = urgencyId, CreatorCostCenterID = costCenterId });

        public Task AddServiceRequestComment(long serviceRequestId, Guid customerId, string comment, bool visibleToAuthor)
            => Send("POST", R(Routes.ServiceRequestComments, serviceRequestId), customerId, new AddServiceRequestCommentRm { Comment = comment, ShowToRequestor = visibleToAuthor });

        public Task<ServiceRequestRm> StartServiceRequestProgress(long id, Guid customerId, string comment)
            => ServiceRequestPhase(id, customerId, ServiceRequestPhaseRm.UnderProgress, comment);

        public Task<ServiceRequestRm> FinishServiceRequestProgress(long id, Guid customerId, string comment)
            => ServiceRequestPhase(id, customerId, ServiceRequestPhaseRm.Defined, comment);

        public Task<ServiceRequestRm> ReopenServiceRequest(long id, Guid customerId, string comment)
            => ServiceRequestPhase(id, customerId, ServiceRequestPhaseRm.New, comment);

        /// <summary>
        /// Start, finish and reopen differ only in the phase they send: UnderProgress, Defined and
        /// New respectively. Each sends its comment in the same PUT body.
        /// </summary>
        private Task<ServiceRequestRm> ServiceRequestPhase(long id, Guid customerId, ServiceRequestPhaseRm phase, string comment)
            => Send<ServiceRequestRm>("PUT", R(Routes.ServiceRequestPhase, id), customerId, new ChangeServiceRequestPhaseRm { Phase = phase, Comment = comment });

        #endregion

        #region Maintenance notes

        /// <summary>
        /// Deserialized into the private subclass so that history and images are mapped into
        /// comments and attachments.
        /// </summary>
        public async Task<MaintenanceNote> GetMaintenanceNote(long noteId, Guid customerId)
            => ToMaintenanceNote(await Get<MaintenanceNoteDetailsWithHistoryRm>(R(Routes.MaintenanceNote, noteId), customerId));

        public async Task<MaintenanceNoteCreationOptions> GetMaintenanceNoteCreationOptions(long codedObjectId, Guid customerId)
        {
            var s = await Get<MaintenanceNoteSettingsForObjectRm>(R(Routes.MaintenanceNoteSettings, codedObjectId), customerId);
            // AllowedOnlyBuildings is true only when the allowed level is exactly Building.
            // Classifications go through ClassificationSettings, so every Children list in the
            // tree is non-null.
            return new MaintenanceNoteCreationOptions
            {
                ServiceAreas = NameIds(s.ServiceAreas),
                Buildings = Many(s.Buildings).Select(b => NameId(b.Id, b.Name)).ToList(),
                ServiceAreaRequired = s.IsServiceAreaRequired,
                AllowedOnlyBuildings = s.NewNotesAllowedFromHierarchyLevel == AllowedForObjectTypeRm.Building,
                UserHasDocumentRights = s.UserHasDocumentRights,
                Classifications = ClassificationSettings(s.Classifications)
            };
        }

        public Task<MaintenanceNoteSummary> GetMaintenanceNoteObjectSummary(long codedObjectId, Guid customerId)
            => LoadMaintenanceNoteSummary(R(Routes.MaintenanceNoteObjectSummary, codedObjectId), customerId);

        public Task<MaintenanceNoteSummary> GetMaintenanceNotePortfolioSummary(long portfolioId, Guid customerId)
            => LoadMaintenanceNoteSummary(R(Routes.MaintenanceNotePortfolioSummary, portfolioId), customerId);

        private async Task<MaintenanceNoteSummary> LoadMaintenanceNoteSummary(string resource, Guid customerId)
        {
            var s = await Get<MaintenanceNoteGraphDataRm>(resource, customerId);
            return new MaintenanceNoteSummary { InProgress = s.UnderProgress, Finished = s.Finished };
        }

        public Task<byte[]> GetMaintenanceNoteDocumentFile(long noteId, long documentId, long fileId, Guid customerId)
            => Bytes(R(Routes.MaintenanceNoteFile, noteId, documentId, fileId), customerId);

        public async Task<long> CreateMaintenanceNote(MaintenanceNoteCreateModel m)
        {
            // Follows the same order as CreateServiceRequest: the note is created first, then each
            // file is uploaded under the returned id.
            var id = await Send<long>("POST", Routes.MaintenanceNotes, m.CustomerId, new CreateMaintenanceNoteRm
            {
                ObjectId = m.ObjectId, ServiceAreaId = m.ServiceAreaId, Description = m.Description, OccurrenceDate = m.OccurrenceDate,
                IsDone = m.CreateAsFinished, SelectedClassifications = m.SelectedClassifications
            });
            foreach (var file in Many(m.Files))
            {
                await Upload(R(Routes.MaintenanceNoteDocuments, id), m.CustomerId, file, new CreateMaintenanceNoteFileDocumentRm { MaintenanceNoteId = id });
            }
            return id;
        }

        /// <summary>
        /// Finished is the only phase this client sends for notes.
        /// </summary>
        public Task FinishMaintenanceNote(long id, Guid customerId, string comment)
            => Send("PUT", R(Routes.MaintenanceNotePhase, id), customerId,
                new ChangeMaintenanceNotePhaseRm { Phase = ChangeMaintenanceNotePhaseRm.PhaseRm.Finished, Comment = comment });

        #endregion

        #region Maintenance tasks

        public async Task<MaintenanceTask> GetMaintenanceTask(long taskId, Guid customerId, long codedObjectId)
        {
            // The object id travels as a query value next to the task id in the route.
            var t = await Get<MaintenanceTaskRm>(R(Routes.MaintenanceTask, taskId), customerId, new { objectId = codedObjectId });
            // Each job becomes one object entry with its finished flag. Descriptions holds the
            // mission text as its single entry, or is empty when the mission or its text is
            // missing or empty.
            return new MaintenanceTask
            {
                Objects = Many(t.Jobs).Select(j => new MaintenanceObject { Id = j.Id, Name = j.CodedObject?.Name, Finished = j.ServiceDone }).ToList(),
                Descriptions = new[] { t.Mission?.Description }.Where(d => !string.IsNullOrEmpty(d)).ToList()
            };
        }

        public Task<MaintenanceTaskSummary> GetMaintenanceTaskObjectSummary(long codedObjectId, Guid customerId)
            => LoadMaintenanceTaskSummary(R(Routes.MaintenanceTaskObjectSummary, codedObjectId), customerId);

        public Task<MaintenanceTaskSummary> GetMaintenanceTaskPortfolioSummary(long portfolioId, Guid customerId)
            => LoadMaintenanceTaskSummary(R(Routes.MaintenanceTaskPortfolioSummary, portfolioId), customerId);

        private async Task<MaintenanceTaskSummary> LoadMaintenanceTaskSummary(string resource, Guid customerId)
        {
            var s = await Get<MaintenanceTaskGraphDataRm>(resource, customerId);
            return new MaintenanceTaskSummary { Open = s.Open, Late = s.Late, Finished = s.Finished };
        }

        public Task StartMaintenanceTaskProgress(long id, Guid customerId, long codedObjectId)
            => MaintenanceTaskPhase(id, customerId, codedObjectId, MaintenanceTaskPhaseRm.InProgress);

        public Task FinishMaintenanceTaskProgress(long id, Guid customerId, long codedObjectId)
            => MaintenanceTaskPhase(id, customerId, codedObjectId, MaintenanceTaskPhaseRm.Finished);

        /// <summary>
        /// The body lists only the one object passed in, so each phase change is asked for that
        /// single object.
        /// </summary>
        private Task MaintenanceTaskPhase(long id, Guid customerId, long codedObjectId, MaintenanceTaskPhaseRm phase)
            => Send("PUT", R(Routes.MaintenanceTaskPhase, id), customerId, new ChangeMaintenanceTaskPhaseRm { Phase = phase, ObjectIds = new List<long> { codedObjectId } });

        public Task MarkMaintenanceJobDone(long jobId, Guid customerId)
            => Send("PUT", R(Routes.MaintenanceJobPhase, jobId), customerId, new ChangeMaintenanceJobPhaseRm { Phase = MaintenanceJobPhaseRm.Finished });

        /// <summary>
        /// Marking a job undone sends the New phase on the same route that marking done uses with
        /// Finished.
        /// </summary>
        public Task MarkMaintenanceJobUnDone(long jobId, Guid customerId)
            => Send("PUT", R(Routes.MaintenanceJobPhase, jobId), customerId, new ChangeMaintenanceJobPhaseRm { Phase = MaintenanceJobPhaseRm.New });

        #endregion

        #region Energy meters

        public async Task<EnergyMeterList> GetEnergyMeters(long codedObjectId, Guid customerId)
            => new EnergyMeterList { Meters = (await Get<List<MeterRm>>(R(Routes.Meters, codedObjectId), customerId)).Select(ToMeter).ToList() };

        /// <summary>
        /// Returned as the server's model, without mapping.
        /// </summary>
        public Task<MeterReadingDatesByCodedObjectId> GetOldestMeterReadingDatesInHierarchy(long portfolioId, Guid customerId)
            => Get<MeterReadingDatesByCodedObjectId>(R(Routes.OldestReadingDates, portfolioId), customerId);

        /// <summary>
        /// A reading the server warns about comes back as 409 with the result, and becomes a
        /// MeterReadingWarningException.
        /// </summary>
        public async Task<EnergyMeterReading> SaveEnergyMeterReading(long meterId, Guid customerId, double value, bool nightRate, bool ignoreWarnings)
        {
            // The reading time is the device's local clock at the moment of saving, not a value
            // the caller chooses.
            var body = new CreateMeterReadingRm { ReadingDateTime = DateTime.Now, IsNightTimeReading = nightRate, ReadingValue = value, IgnoreWarnings = ignoreWarnings };
            // conflictIsData lets a 409 pass Checked, so its body is read as the result instead of
            // being thrown. Any other error status still throws GMApiException.
            var result = (await Execute<CreateMeterReadingResultRm>("POST", R(Routes.Readings, meterId), customerId, body, conflictIsData: true)).Data;
            // A warning throws whether the status was 409 or 2xx. The warning type is cast by
            // number, and ExistingReadingId is null when the result has no reading. Only a result
            // whose Warning is None reaches the mapped return value.
            if (result.Warning != MeterReadingWarningRm.None)
            {
                throw new MeterReadingWarningException($"Meter reading warning: {result.Warning}",
                    new MeterReadingWarning { Type = (MeterReadingWarningType)result.Warning, ExistingReadingId = result.Reading?.Id });
            }
            return ToReading(result.Reading);
        }

        /// <summary>
        /// The reading the server returns after the PUT is mapped by ToReading, and a null reading
        /// gives null.
        /// </summary>
        public async Task<EnergyMeterReading> UpdateEnergyMeterReading(long meterId, Guid customerId, long readingId, double value)
            => ToReading(await Send<MeterReadingRm>("PUT", R(Routes.Reading, meterId, readingId), customerId, new UpdateMeterReadingRm { ReadingValue = value }));

        #endregion

        #region Audits

        /// <summary>
        /// The app's status is cast by number into the server's enum for the status query. Each
        /// audit's auditor name is built by Name, and its service areas are reduced to their names.
        /// </summary>
        public async Task<List<Audit>> GetAudits(long codedObjectId, Guid customerId, TaskStatus status)
            => (await Get<List<AuditRm>>(R(Routes.ObjectAudits, codedObjectId), customerId, new { status = (TaskStatusRm)status })).Select(a => new Audit
            {
                Id = a.Id, Name = a.Name, StartDate = a.StartDate, EndDate = a.EndDate, Status = (TaskStatus)a.Status, Note = a.Memo,
                Auditor = Name(a.Auditor), ServiceAreas = Many(a.ServiceAreas).Select(s => s.Name).ToList()
            }).ToList();

        public async Task<AuditData> GetAuditData(long auditId, Guid customerId)
        {
            // Groups and their points come through Many, so an audit without groups or points
            // gives empty lists. Each point is mapped by ToAuditPoint.
            var a = await Get<AuditDetailsRm>(R(Routes.Audit, auditId), customerId);
            return new AuditData
            {
                AuditId = a.Id, Note = a.Memo, Status = (TaskStatus)a.Status,
                Groups = Many(a.AuditGroups).Select(g => new AuditGroup { Id = g.Id, Code = g.Code, Name = g.Name, Points = Many(g.AuditPoints).Select(ToAuditPoint).ToList() }).ToList()
            };
        }

        public async Task<AuditSettings> GetAuditSettings(long codedObjectId, Guid customerId)
        {
            // Templates, their periods and service areas are copied into simple app objects, with
            // null arrays becoming empty lists.
            var s = await Get<AuditSettingsRm>(R(Routes.AuditSettings, codedObjectId), customerId);
            return new AuditSettings
            {
                AuditTemplates = Many(s.AuditTemplates).Select(t => new AuditTemplateSimple
                {
                    Id = t.Id, Name = t.Name, AuditPeriods = Many(t.AuditPeriods).Select(p => new AuditPeriod { StartDate = p.StartDate, EndDate = p.EndDate }).ToList()
                }).ToList(),
                ServiceAreas = Many(s.ServiceAreas).Select(a => new ServiceAreaSimple { Id = a.Id, Name = a.Name }).ToList()
            };
        }

        /// <summary>
        /// Without an audit period, the start date is the device's current local time.
        /// </summary>
        public Task<AuditRm> CreateAudit(AuditCreateModel m)
            => Send<AuditRm>("POST", Routes.Audits, m.CustomerId, new CreateAuditRm
            {
                AuditTemplateId = m.AuditTemplateId, AuditorGuid = m.AuditorGuid, ObjectId = m.ObjectId,
                ServiceAreaIds = m.SelectedServiceAreaIds, StartDate = m.AuditPeriod?.StartDate ?? DateTime.Now
            });

        /// <summary>
        /// Start and finish differ only in the phase query value. Both send an empty body and read
        /// no answer.
        /// </summary>
        public Task StartAudit(long auditId, Guid customerId) => Send("PUT", R(Routes.AuditPhase, auditId), customerId, query: new { phase = 1 });

        public Task FinishAudit(long auditId, Guid customerId) => Send("PUT", R(Routes.AuditPhase, auditId), customerId, query: new { phase = 2 });

        public Task SetAuditNote(long auditId, Guid customerId, string note) => Send("PUT", R(Routes.AuditNote, auditId), customerId, new AuditNoteRm { Note = note });

        /// <summary>
        /// Deleting a note uses the same route that SetAuditNote writes to.
        /// </summary>
        public Task DeleteAuditNote(long auditId, Guid customerId) => Send("DELETE", R(Routes.AuditNote, auditId), customerId);

        public Task SetAuditPointAnswer(long auditPointId, Guid customerId, long answerId)
            => Send("PUT", R(Routes.AuditPointAnswer, auditPointId), customerId, new SetAuditPointAnswerRm { SelectedAnswerId = answerId });

        /// <summary>
        /// Clearing deletes the answer on the same route that SetAuditPointAnswer writes to.
        /// </summary>
        public Task ClearAuditPointAnswer(long auditPointId, Guid customerId) => Send("DELETE", R(Routes.AuditPointAnswer, auditPointId), customerId);

        public Task SetAuditPointNote(long auditPointId, Guid customerId, string note)
            => Send("PUT", R(Routes.AuditPointNote, auditPointId), customerId, new AuditPointNoteRm { Note = note });

        public Task DeleteAuditPointNote(long auditPointId, Guid customerId) => Send("DELETE", R(Routes.AuditPointNote, auditPointId), customerId);

        /// <summary>
        /// The value is spelled out as lower-case text because bool.ToString gives True and False.
        /// </summary>
        public Task SetAuditPointIsInUse(long auditPointId, Guid customerId, bool isInUse)
            => Send("PUT", R(Routes.AuditPointInUse, auditPointId), customerId, query: new { value = isInUse ? "true" : "false" });

        public Task SetAuditPointHasSeriousDeficiency(long auditPointId, Guid customerId, bool hasSeriousDeficiency)
            => Send("PUT", R(Routes.AuditPointDeficiency, auditPointId), customerId, query: new { value = hasSeriousDeficiency ? "true" : "false" });

        /// <summary>
        /// The answer names the new file only; Data stays null.
        /// </summary>
        public async Task<AuditPointPictureData> AddAuditPointPicture(long auditId, long auditPointId, Guid customerId, string fileName, byte[] data)
        {
            // The file name is escaped because query values are appended as they are.
            // ReturnThumbnail is written as lower-case text for the same reason as the yes/no
            // values above.
            var query = new { FileName = Uri.EscapeDataString(fileName ?? string.Empty), ReturnThumbnail = "false" };
            // Passing upload sends the picture bytes as the body and selects the file-upload retry
            // policy.
            var file = (await Execute<FileInfoRm>("POST", R(Routes.AuditPointPictureUpload, auditId, auditPointId), customerId, query: query, upload: data)).Data;
            return new AuditPointPictureData { FileId = file.Id };
        }

        public Task DeleteAuditPointPicture(long auditPointId, Guid customerId, long fileId)
            => Send("DELETE", R(Routes.AuditPointPicture, auditPointId, fileId), customerId);

        /// <summary>
        /// Thumbnails arrive as base64 text and are decoded here. A missing thumbnail or content
        /// leaves ThumbnailImage null, and malformed base64 throws FormatException.
        /// </summary>
        public async Task<List<AuditPointPicture>> GetAuditPointPictures(long auditPointId, Guid customerId)
            => (await Get<List<FileInfoRm>>(R(Routes.AuditPointPictures, auditPointId), customerId)).Select(f => new AuditPointPicture
            {
                FileId = f.Id, Name = f.Name, MimeType = f.MimeType, ThumbnailImage = f.Thumbnail?.Content == null ? null : Convert.FromBase64String(f.Thumbnail.Content)
            }).ToList();

        /// <summary>
        /// The full picture comes from the raw response body, not from JSON.
        /// </summary>
        public async Task<AuditPointPictureData> GetAuditPointPictureData(Guid customerId, long auditPointId, long fileId)
            => new AuditPointPictureData { FileId = fileId, Data = await Bytes(R(Routes.AuditPointPicture, auditPointId, fileId), customerId) };

        /// <summary>
        /// No listedFor is given, so each task shows its first object.
        /// </summary>
        public async Task<CodedObjectTaskList> GetAuditPointTasks(long auditPointId, Guid customerId)
            => TaskList(await Get<List<TaskRm>>(R(Routes.AuditPointTasks, auditPointId), customerId), customerId);

        /// <summary>
        /// A POST with no body; the copy the server returns is mapped like any other audit point.
        /// </summary>
        public async Task<AuditPoint> DuplicateAuditPoint(long auditPointId, Guid customerId)
            => ToAuditPoint(await Send<AuditPointDetailRm>("POST", R(Routes.AuditPointDuplicate, auditPointId), customerId));

        #endregion

        #region Long-term planning

        public async Task<LongTermPlanSettings> GetLongTermPlanSettings(Guid customerId)
        {
            // Classes, reasons and accounts arrive as trees and become flat observable lists.
            // DefaultAccountId is the id of the first default account in the flattened order, or
            // null when no account is marked default.
            var s = await Get<ActionSettingsRm>(Routes.ActionSettings, customerId);
            return new LongTermPlanSettings
            {
                Classes = Flattened(s.Classes, c => new NameIdObject { Id = c.Id, Name = c.Name, IsDefault = c.IsDefault }),
                Reasons = Flattened(s.Reasons, r => new NameIdObject { Id = r.Id, Name = r.Name }),
                Accounts = Flattened(s.Accounts, a => new NameIdObject { Id = a.Id, Name = a.Name, IsDefault = a.IsDefault }),
                IsCostEstimateRequired = s.IsCostSpecificationRequired,
                IsReasonsEnabled = s.IsReasonsEnabled,
                IsReasonsRequired = s.IsReasonsRequired,
                IsAccountsEnabled = s.IsAccountsEnabled,
                DefaultAccountId = Many(s.Accounts).Flatten(a => a.Name).FirstOrDefault(a => a.Item.IsDefault)?.Item.Id,
                UsedCurrencyCode = s.CurrencyCode
            };
        }

        /// <summary>
        /// Each action is mapped into a fresh KPPAction with the shared ToAction mapping.
        /// </summary>
        public async Task<ActionCollection> GetActions(long codedObjectId, Guid customerId)
            => new ActionCollection { Actions = (await Get<List<ActionRm>>(R(Routes.ObjectActions, codedObjectId), customerId)).Select(a => ToAction(a, new KPPAction())).ToList() };

        public async Task<KPPActionDetails> GetActionDetails(long actionId, Guid customerId)
            => ToActionDetails(await Get<ActionDetailsRm>(R(Routes.ActionDetails, actionId), customerId));

        /// <summary>
        /// A document without files gets an empty Files list.
        /// </summary>
        public async Task<ActionDocumentCollection> GetActionDocuments(long actionId, Guid customerId)
            => new ActionDocumentCollection
            {
                Documents = (await Get<List<DocumentRm>>(R(Routes.ActionDocuments, actionId), customerId)).Select(d => new KPPDocument
                {
                    DocumentId = d.Id, DocumentName = d.Name, Files = Many(d.Files).Select(f => new KPPDocumentFile { FileId = f.Id, Name = f.Name }).ToList()
                }).ToList()
            };

        public async Task<KPPDocumentFileContents> GetActionAttachedFile(long actionId, Guid customerId, long documentId, long fileId)
        {
            // The file body is read raw. Its content type comes from the HTTP content header, and
            // is null when the response is not a GMApiResponse or the header is absent.
            var response = await Execute<byte[]>("GET", R(Routes.ActionFile, actionId, documentId, fileId), customerId);
            return new KPPDocumentFileContents { Content = response.RawBytes, ContentType = (response as GMApiResponse)?.Response.Content.Headers.ContentType?.MediaType };
        }

        /// <summary>
        /// Each participant's name is built by Name and the answer is mapped by ToAnswer. The role
        /// is cast by number.
        /// </summary>
        public async Task<ActionParticipantCollection> GetActionParticipants(long actionId, Guid customerId)
            => new ActionParticipantCollection
            {
                Participants = (await Get<List<ApprovingAnswersRm>>(R(Routes.ActionApprovers, actionId), customerId)).Select(p => new ActionParticipant
                {
                    Name = Name(p.Person), Answer = ToAnswer(p.Answer), Role = (ActionParticipantRole)p.Role, Reason = p.Reasoning
                }).ToList()
            };

        public async Task<ActionUserApproveStatus> GetUserApproveStatus(long actionId, Guid customerId)
        {
            var s = await Get<ApprovingStatusRm>(R(Routes.ActionApprovingStatus, actionId), customerId);
            // The role and the expected action are both cast by number into the app's enums.
            return new ActionUserApproveStatus { Role = (ActionParticipantRole)s.CurrentRole, ExpectedAction = (ApproveStatusExpectedAction)s.ExcpectedAction };
        }

        public Task<LongTermPlanningCostSummary> GetLongTermPlanningCostObjectSummary(long codedObjectId, Guid customerId)
            => LoadCostSummary(R(Routes.ObjectCostSummary, codedObjectId), customerId);

        public Task<LongTermPlanningCostSummary> GetLongTermPlanningCostPortfolioSummary(long portfolioId, Guid customerId)
            => LoadCostSummary(R(Routes.PortfolioCostSummary, portfolioId), customerId);

        /// <summary>
        /// Shared by the object and portfolio cost summaries, which differ only in their route.
        /// UnderProgress becomes InProgress.
        /// </summary>
        private async Task<LongTermPlanningCostSummary> LoadCostSummary(string resource, Guid customerId)
        {
            var s = await Get<LongTermPlanGraphDataRm>(resource, customerId);
            return new LongTermPlanningCostSummary
            {
                CurrencyCode = s.Currency, ExecutionConsidered = s.ExecutionConsidered, ExecutionDecided = s.ExecutionDecided, InProgress = s.UnderProgress, Finished = s.Finished
            };
        }

        /// <summary>
        /// The created action is always sent as a single action, never a project. The KPPAction
        /// handed to ToAction already carries the audit point id, which ToAction leaves in place,
        /// so the result keeps that id.
        /// </summary>
        public async Task<KPPAction> CreateLongTermPlanAction(LongTermPlanActionCreateModel m)
            => ToAction(await Send<ActionRm>("POST", Routes.Actions, m.CustomerId, new CreateActionRm
            {
                ActionType = ActionTypeRm.SingleAction, Name = m.Name, Description = m.Description, ActionClassId = m.ClassId, CostEstimate = m.CostEstimate,
                AccountId = m.AccountId, ReasonIds = m.ReasonIds, ScheduledForYear = m.ScheduledYear, ObjectId = m.ObjectId, AuditPointId = m.AuditPointId
            }), new KPPAction { AuditPointId = m.AuditPointId });

        /// <summary>
        /// The bool chooses between Approved and Rejected, and the reason travels as Reasoning next
        /// to the approving process id.
        /// </summary>
        public Task ApproveAction(long actionId, Guid customerId, long approvingProcessId, bool approve, string reason)
            => Send("PUT", R(Routes.ActionApproval, actionId), customerId, new ApprovalStateChangeRm
            {
                ApprovingProcessId = approvingProcessId, Reasoning = reason, State = approve ? ApprovalStateRm.Approved : ApprovalStateRm.Rejected
            });

        /// <summary>
        /// The bool chooses between Recommended and NotRecommended in the same body shape that
        /// approval uses.
        /// </summary>
        public Task RecommendAction(long actionId, Guid customerId, long approvingProcessId, bool recommend, string reason)
            => Send("PUT", R(Routes.ActionRecommendation, actionId), customerId, new RecommendingStateChangeRm
            {
                ApprovingProcessId = approvingProcessId, Reasoning = reason, State = recommend ? RecommendingStateRm.Recommended : RecommendingStateRm.NotRecommended
            });

        #endregion

        #region HTTP

        /// <summary>
        /// Formats with the invariant culture, so numbers in routes do not depend on the device
        /// language. For example, R(Routes.Buildings, 3, 12) gives
        /// "portfolios/3/facilities/12/buildings". Fewer arguments than placeholders throws
        /// FormatException.
        /// </summary>
        private static string R(string route, params object[] args) => string.Format(CultureInfo.InvariantCulture, route, args);

        /// <summary>
        /// A GET with no body, returning the deserialized Data. It is the only helper that passes a
        /// cancellation token on to Execute.
        /// </summary>
        private async Task<T> Get<T>(string resource, Guid? customerId, object query = null, CancellationToken ct = default)
            => (await Execute<T>("GET", resource, customerId, query: query, ct: ct)).Data;

        /// <summary>
        /// Sends a body and returns the deserialized answer, with no query and no cancellation
        /// token.
        /// </summary>
        private async Task<T> Send<T>(string method, string resource, Guid? customerId, object body = null)
            => (await Execute<T>(method, resource, customerId, body)).Data;

        /// <summary>
        /// Used when the answer is not read. Unlike Send&lt;T&gt;, it also accepts a query, which
        /// the audit phase and yes/no calls use.
        /// </summary>
        private Task Send(string method, string resource, Guid? customerId, object body = null, object query = null)
            => Execute<object>(method, resource, customerId, body, query);

        /// <summary>
        /// Returns RawBytes, the body exactly as received, for file downloads.
        /// </summary>
        private async Task<byte[]> Bytes(string resource, Guid customerId) => (await Execute<byte[]>("GET", resource, customerId)).RawBytes;

        /// <summary>
        /// Returns the answer deserialized as a string when possible. When Data is null, for
        /// example because the body was plain text, it returns the raw text instead.
        /// </summary>
        private static async Task<string> Text(Task<IGMApiResponse<string>> call)
        {
            var response = await call;
            return response.Data ?? response.RawContent;
        }

        /// <summary>
        /// Strings in the query are escaped here, because Parameters appends them as they are.
        /// </summary>
        private Task Upload(string resource, Guid customerId, DocumentFile file, CreateFileDocumentRm query)
        {
            // FileName and DocumentName receive the same escaped value, and a null name or type is
            // sent empty. The query object passed in is changed in place.
            query.FileName = query.DocumentName = Uri.EscapeDataString(file.FileName ?? string.Empty);
            query.MimeType = Uri.EscapeDataString(file.FileType ?? string.Empty);
            // ContentLength counts the unescaped bytes. Null content gives 0 and an empty upload
            // array, so the call still takes the upload request and the file-upload policy.
            query.ContentLength = file.Content?.Length ?? 0;
            return Execute<object>("POST", resource, customerId, query: query, upload: file.Content ?? new byte[0]);
        }

        /// <summary>
        /// One call through the retry policy ("FileUpload" for uploads), with a fresh request per
        /// try. A 401 refreshes the token before the policy tries again; a transport failure that
        /// outlasts the retries is reported on ConnectionLost and thrown as status 0.
        /// </summary>
        private async Task<IGMApiResponse<T>> Execute<T>(string method, string resource, Guid? customerId, object body = null, object query = null,
            byte[] upload = null, bool authorize = true, bool conflictIsData = false, CancellationToken ct = default)
        {
            // Only authorized calls are stopped while offline. The login address lookup still goes
            // out.
            if (authorize && connectivity != ConnectionState.Online)
            {
                throw new GMOfflineException();
            }

            // Set before every call, so a change of backend applies from the next request on.
            await restClient.SetApiAddress(backendAddressManager);
            // Fetched once, before the policy runs. Later tries reuse it unless a 401 has replaced
            // it.
            var token = authorize ? await Token() : null;
            var policy = policies.Get<IAsyncPolicy>(upload != null ? RestClientPolicyConfiguration.FILEUPLOADRETRY_POLICY : RestClientPolicyConfiguration.APIRETRY_POLICY);
            try
            {
                return await policy.ExecuteAsync(async cancel =>
                {
                    // A query or an upload switches to the upload request builder, because
                    // CreateRequest takes no query. In that case the body argument is not sent.
                    var request = upload != null || query != null
                        ? restClient.CreateUploadRequest(resource, method, upload, query)
                        : restClient.CreateRequest(resource, method, body);
                    if (authorize)
                    {
                        request.SetHeaders(customerId, token, localization);
                    }
                    else
                    {
                        // Unauthorized requests carry only the device language, taken from the
                        // current culture's name.
                        request.AddHeader("Accept-Language", localization.Culture.Name);
                    }

                    // cancel is the token Polly passes into each try, so each try can be cancelled
                    // separately.
                    var response = await restClient.ExecuteRequestAsync<T>(request, cancel);
                    if (authorize && response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // The new token lands in the captured variable, so the next try's
                        // SetHeaders uses it. This try still goes to Checked, which throws for the
                        // 401.
                        token = await Token(refresh: true);
                    }
                    // An error status thrown here as GMApiException is not caught below, so it
                    // reaches the caller unchanged and raises no ConnectionLost event.
                    return Checked(response, conflictIsData);
                }, ct);
            }
            catch (Exception ex) when ((ex is HttpRequestException || ex is TaskCanceledException) && !ct.IsCancellationRequested)
            {
                // Reached only for transport errors and cancellations that outlast the policy
                // while the caller's own token is not cancelled. A cancellation the caller asked
                // for rethrows the original exception.
                connectionLost.OnNext(Unit.Default);
                // Status 0 stands for a failure with no HTTP answer. The original exception is
                // kept as the inner exception.
                throw new GMApiException((HttpStatusCode)0, new GMApiErrorAM { Error = ex.Message }, ex);
            }
        }

        private async Task<string> Token(bool refresh = false)
        {
            // With refresh set, a new token is always requested. Otherwise
            // RefreshAuthenticationIfRequired decides whether the stored one is renewed.
            var result = refresh ? await authenticationProvider.RefreshAuthenticationAsync() : await authenticationProvider.RefreshAuthenticationIfRequired();
            // Any result other than Success throws InvalidLoginException, so no request is sent
            // without a token.
            return (result as AuthenticationResult.Success)?.Authentication.AccessToken ?? throw new InvalidLoginException();
        }

        /// <summary>
        /// Reports the transfer rate and turns an error status into a GMApiException carrying the
        /// server's GMApiErrorAM, whose Error text becomes the message.
        /// </summary>
        private IGMApiResponse<T> Checked<T>(IGMApiResponse<T> response, bool conflictIsData = false)
        {
            // The rate is published before the status test, so failed responses report it too.
            if (response.TransferRate != ResponseConstants.TRANSFERRATE_NOTSUPPORTED)
            {
                transferRates.OnNext(response.TransferRate);
            }

            var status = (int)response.StatusCode;
            // Any 2xx status passes. A 409 passes only when the caller asks for it, as
            // SaveEnergyMeterReading does; every other status throws below.
            if ((status >= 200 && status < 300) || (conflictIsData && response.StatusCode == HttpStatusCode.Conflict))
            {
                return response;
            }

            GMApiErrorAM error = null;
            try
            {
                // A body that is not valid JSON throws JsonException, which is swallowed. The
                // error is then built from the raw text rather than hiding the HTTP status.
                error = JsonConvert.DeserializeObject<GMApiErrorAM>(response.RawContent ?? string.Empty, GMJsonSerializer.DefaultSettings);
            }
            catch (JsonException)
            {
            }
            error = error ?? new GMApiErrorAM();
            // For a 400 whose body is {"Error":"Name missing"}, the message is "Name missing". For
            // a plain-text body, it is that text. For a 500 with no body, it is the status name,
            // "InternalServerError".
            error.Error = string.IsNullOrEmpty(error.Error) ? response.RawContent ?? response.StatusCode.ToString() : error.Error;
            throw new GMApiException(response.StatusCode, error);
        }

        #endregion
    }
}
