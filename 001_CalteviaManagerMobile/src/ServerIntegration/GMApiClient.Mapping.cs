/*
 * Turns the REST response models that GMApiClient receives into the app's own model objects, and
 * turns outgoing usage log messages into their request model. The request methods of GMApiClient
 * deserialize a response and then hand it to one of these static mappers, which often call each
 * other: a task list uses Listed and ToTaskType, a service request uses ToTrail and ToAttachment,
 * and action details reuse ToAction. Arrays pass through Many, so a missing array becomes an empty
 * list, while missing single references mostly become null or zero through null-conditional
 * access. Enums cross between the two models in one of three ways: by numeric cast, by name
 * through ByName, or through an explicit switch. Most mappers build new objects, but
 * ClassificationSettings rewrites the Children of the settings it is given, and ToAction fills an
 * object that the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Model.RestModel.DHP;
using Caltevia.Manager.Model.RestModel.KAP;
using Caltevia.Manager.Model.RestModel.KHP;
using Caltevia.Manager.Model.RestModel.KMP;
using Caltevia.Manager.Model.RestModel.KPP;
using Caltevia.Manager.Model.RestModel.KSP;
using Caltevia.Manager.Model.RestModel.LAP;
using Caltevia.Manager.Model.RestModel.OHP;
using Caltevia.Manager.Model.RestModel.PPP;
using Newtonsoft.Json;
using TaskStatus = Caltevia.Manager.Mobile.Model.TaskStatus;

namespace Caltevia.Manager.Mobile.ServerIntegration
{
    /// <summary>
    /// Rm to model. Lists that callers iterate are never null.
    /// </summary>
    public partial class GMApiClient
    {
        /// <summary>
        /// GET service-requests/{id} is read into this type so the History and Images arrays
        /// survive deserialization. ToServiceRequest then turns History into Comments and Images
        /// into Attachments.
        /// </summary>
        private class ServiceRequestDetailsWithHistoryRm : ServiceRequestDetailsRm
        {
            [DataMember] public List<ServiceRequestHistoryRm> History { get; set; }
            [DataMember] public List<SimpleDocumentWithBase64ImageRm> Images { get; set; }
        }

        /// <summary>
        /// This is the maintenance-note counterpart of the type above. ToMaintenanceNote maps its
        /// History into Comments and its Images into Attachments.
        /// </summary>
        private class MaintenanceNoteDetailsWithHistoryRm : MaintenanceNoteDetailsRm
        {
            public List<MaintenanceNoteHistoryRm> History { get; set; }
            public List<SimpleDocumentWithBase64ImageRm> Images { get; set; }
        }

        /// <summary>
        /// This is the null guard used throughout the file. A null array becomes an empty sequence,
        /// so Select and SelectMany can run on it, and a list built from it is empty rather than
        /// null.
        /// </summary>
        private static IEnumerable<T> Many<T>(IEnumerable<T> items) => items ?? Enumerable.Empty<T>();

        /// <summary>
        /// The trimmed result drops the space left by a missing part. For example, FirstName "Ann"
        /// with LastName null gives "Ann ", which trims to "Ann". A null person gives null, but a
        /// person with both names missing gives an empty string.
        /// </summary>
        private static string Name(PersonSimpleRm person) => person == null ? null : $"{person.FirstName} {person.LastName}".Trim();

        /// <summary>
        /// The pair is only created when an id exists. A reference whose id is null becomes null,
        /// even if it has a name.
        /// </summary>
        private static NameIdObject NameId(long? id, string name) => id == null ? null : new NameIdObject { Id = id.Value, Name = name };

        /// <summary>
        /// Each key/value pair becomes a NameIdObject with Id from the key and Name from the value.
        /// A null pair collection gives an empty list.
        /// </summary>
        private static IList<NameIdObject> NameIds(IEnumerable<KeyValuePair<long, string>> pairs) => Many(pairs).Select(p => NameId(p.Key, p.Value)).ToList();

        /// <summary>
        /// Converts between two enum types by the text of the member name, not by its number. A
        /// name that TEnum does not define gives default(TEnum), so an unknown server value falls
        /// back to TEnum's zero value instead of throwing.
        /// </summary>
        private static TEnum ByName<TEnum>(Enum value) where TEnum : struct => Enum.TryParse(value.ToString(), out TEnum result) ? result : default;

        /// <summary>
        /// Process and LogType are cast by number, so the two enum pairs must keep the same numeric
        /// values. Data stays null when absent and is passed through when it is already a string;
        /// any other object is serialized to JSON text.
        /// </summary>
        private static UsageLogRm UsageLog(UsageLogMessage m) => new UsageLogRm
        {
            UserGUID = m.User, Customer = m.Customer, Process = (ProcessesRm?)m.UsedProcess, Type = (LogTypeRm)m.LogType, Timestamp = m.Timestamp,
            Data = m.Data == null ? null : m.Data as string ?? JsonConvert.SerializeObject(m.Data)
        };

        /// <summary>
        /// Flattens customers, then their portfolios, into one list. Each Portfolio copies its
        /// customer's id and name, and allowed processes are cast by number. The customer id is
        /// passed down so every coded object in the tree carries it.
        /// </summary>
        private static FavoritePortfolios Favorites(IEnumerable<CustomerDataRm<List<FavoritePortfolioDataRm<List<FavoriteObjectHierarchyWithAttributesRm>>>>> customers)
            => new FavoritePortfolios
            {
                Portfolios = Many(customers).SelectMany(c => Many(c.Data).Select(p => new Portfolio
                {
                    CustomerId = c.CustomerId, CustomerName = c.CustomerName, PortfolioId = p.Id, Name = p.Name,
                    AllowedProcesses = Many(p.AllowedProcesses).Select(x => (Process)x).ToList(),
                    CodedObjects = CodedObjects(p.Data, c.CustomerId)
                })).ToList()
            };

        /// <summary>
        /// Recurses through ChildObjects, passing the same customerId to every level. A null child
        /// array ends the branch with an empty list instead of null. The object type is converted
        /// by name through ByName.
        /// </summary>
        private static IList<CodedObject> CodedObjects(IEnumerable<FavoriteObjectHierarchyWithAttributesRm> objects, Guid customerId)
            => Many(objects).Select(o => new CodedObject
            {
                ObjectId = o.Id, Name = o.Name, CustomerId = customerId, Type = ByName<CodedObjectTypes>(o.TypeUsage),
                Latitude = o.GetAttributeNumberValue("Latitude"), Longitude = o.GetAttributeNumberValue("Longitude"),
                ChildObjects = CodedObjects(o.ChildObjects, customerId)
            }).ToList();

        /// <summary>
        /// Each item of each portfolio becomes a top-level object tagged with its portfolio's Id.
        /// ChildObjects always starts as an empty list, and HasChildren is copied from the server
        /// as it is.
        /// </summary>
        private static List<CodedObjectWithFavoriteInfo> RootObjects(IEnumerable<PortfolioDataRm<PortfolioObjectWithFavoriteChildCountRm>> portfolios, Guid customerId)
            => Many(portfolios).SelectMany(p => Many(p.PortfolioItems).Select(o => new CodedObjectWithFavoriteInfo
            {
                ObjectId = o.ObjectId, Name = o.Name, CombinedName = o.CombinedName, HasChildren = o.HasChildren, IsFavorite = o.IsFavorite,
                Type = ByName<CodedObjectTypes>(o.TypeUsage), FavoritedChildBuildingCount = o.FavoriteChildCount, PortfolioId = p.Id,
                CustomerId = customerId, ChildObjects = new List<CodedObject>()
            })).ToList();

        /// <summary>
        /// HasChildren is derived from the server's ChildCount; for example, 3 gives true and 0
        /// gives false. A missing favourite count becomes 0. The type and portfolio id come from
        /// the caller because the response does not carry them.
        /// </summary>
        private static CodedObjectWithFavoriteInfo FavoriteInfo(CodedObjectWithFavoriteInfoRm o, Guid customerId, CodedObjectTypes type, long portfolioId)
            => new CodedObjectWithFavoriteInfo
            {
                ObjectId = o.Id, Name = o.Name, CombinedName = o.CombinedName, IsFavorite = o.IsFavorite, HasChildren = o.ChildCount > 0,
                FavoritedChildBuildingCount = o.FavoritedChildCount ?? 0, Type = type, PortfolioId = portfolioId, CustomerId = customerId,
                ChildObjects = new List<CodedObject>()
            };

        /// <summary>
        /// When listedFor is given, the object shown for each task is chosen by Listed. A task with
        /// no objects gets ObjectId 0 and a null CodedObject. A missing deadline becomes the
        /// default value of its type. Status is cast by number.
        /// </summary>
        private static CodedObjectTaskList TaskList(IEnumerable<TaskRm> tasks, Guid customerId, long[] listedFor = null)
            => new CodedObjectTaskList
            {
                Tasks = Many(tasks).Select(t => new CodedObjectTask
                {
                    ProjectId = t.Id, Status = (TaskStatus)t.Status, Description = t.Description, AdditionalDescription = t.AdditionalDescription,
                    Process = ToTaskType(t.Process), ServiceArea = t.ServiceArea?.Name, CustomerId = customerId,
                    ObjectId = Listed(t, listedFor)?.Id ?? 0, CodedObject = Listed(t, listedFor)?.Name,
                    Deadline = t.Deadline ?? default, EstimatedStartsAt = t.EstimatedStartsAt, FinishedAt = t.FinishedAt
                }).ToList()
            };

        // A task of several objects that is listed for one of them keeps that object, else its first.
        private static CodedObjectNameRm Listed(TaskRm t, long[] listedFor)
            => t.Objects?.FirstOrDefault(o => listedFor?.Contains(o.Id) == true) ?? t.Objects?.FirstOrDefault();

        /// <summary>
        /// Maps the server's process to the app's task type. Any process not listed here, including
        /// values added later, becomes TaskType.Unknown instead of throwing.
        /// </summary>
        private static TaskType ToTaskType(ProcessesRm process)
        {
            switch (process)
            {
                case ProcessesRm.ServiceRequests: return TaskType.ServiceRequest;
                case ProcessesRm.MaintenancePlans: return TaskType.MaintenanceTask;
                case ProcessesRm.MaintenanceNotes: return TaskType.MaintenanceNote;
                case ProcessesRm.Audits: return TaskType.Audit;
                case ProcessesRm.LongtermPlanning: return TaskType.LongTermPlanning;
                case ProcessesRm.Energy: return TaskType.Meter;
                default: return TaskType.Unknown;
            }
        }

        /// <summary>
        /// Every nested reference is read null-conditionally, so a request without a service area,
        /// advice type, urgency, customer or audit point gets nulls for those fields rather than
        /// failing. History entries become comments, images become attachments, and Path becomes
        /// the chain of parent assets.
        /// </summary>
        private static ServiceRequest ToServiceRequest(ServiceRequestDetailsWithHistoryRm r) => new ServiceRequest
        {
            ServiceObject = r.CodedObject?.Name,
            ServiceArea = NameId(r.ServiceArea?.Id, r.ServiceArea?.Name),
            AdviceType = NameId(r.AdviceType?.Id, r.AdviceType?.Name),
            Urgency = NameId(r.Urgency?.Id, r.Urgency?.Name),
            LastChangeBy = r.HistoryData?.UpdatedByName,
            Reporter = new ServiceRequestCustomer
            {
                Name = r.Customer?.Name, Email = r.Customer?.Email, Phone = r.Customer?.PhoneNumber, CostCenterId = r.Customer?.CostCenterId,
                SendEmail = r.NotifyCreatorOnStateChange
            },
            CreatorCostCenterId = r.CreatorCostCenterId,
            AuditPointId = r.AuditPoint?.AuditPointId,
            AuditId = r.AuditPoint?.AuditId,
            AuditGroupId = r.AuditPoint?.AuditGroupId,
            AuditPointName = r.AuditPoint?.AuditPointName,
            Comments = Many(r.History).Select(h => new Comment { Text = h.Value, Author = h.UpdatedByName, WrittenAt = h.UpdatedDate }).ToList(),
            Images = Many(r.Images).Select(ToAttachment).ToList(),
            Trail = ToTrail(r.Path)
        };

        /// <summary>
        /// Recurses up through ParentObject, so the result runs from the asset up to its topmost
        /// parent. The chain ends at the first null parent.
        /// </summary>
        private static AssetTrail ToTrail(NavigationPathRm path)
            => path == null ? null : new AssetTrail { Id = path.Id, Name = path.Name, Parent = ToTrail(path.ParentObject) };

        /// <summary>
        /// ImageSource is either plain base64 or a data URI ("data:image/png;base64,...").
        /// </summary>
        private static Attachment ToAttachment(SimpleDocumentWithBase64ImageRm d)
        {
            var source = d.ImageSource ?? string.Empty;
            // Everything before the first comma is the header. For "data:image/png;base64,AAAA",
            // head is "data:image/png;base64", MimeType becomes "image/png" and the base64 after
            // the comma is decoded. Plain "AAAA" has no comma, so head is empty, MimeType is null,
            // and Substring(0) decodes the whole string.
            var comma = source.IndexOf(',');
            var head = comma < 0 ? string.Empty : source.Substring(0, comma);
            return new Attachment
            {
                DocumentId = d.DocumentId, FileId = d.FileId, Name = d.Name,
                MimeType = head.StartsWith("data:") ? head.Substring(5).Split(';')[0] : null,
                Content = Convert.FromBase64String(source.Substring(comma + 1))
            };
        }

        /// <summary>
        /// Copies the enabled and required flags as they are. Option lists go through NameIds or
        /// Many, so they are never null. The allowed object type is cast by number between the two
        /// enums.
        /// </summary>
        private static ServiceRequestSettings ToSettings(ServiceSettingsForObjectRm s) => new ServiceRequestSettings
        {
            ServiceAreaEnabled = s.ServiceAreaEnabled, ServiceAreaRequired = s.ServiceAreaRequired,
            AdviceTypeEnabled = s.AdviceTypeEnabled, AdviceTypeRequired = s.AdviceTypeRequired,
            UrgencyEnabled = s.UrgencyEnabled, UrgencyRequired = s.UrgencyRequired,
            ServiceAreas = NameIds(s.ServiceAreas), AdviceTypes = NameIds(s.AdviceTypes), Urgencies = NameIds(s.Urgencies),
            DefaultReporterName = s.DefaultReporterName, DefaultReporterEmail = s.DefaultReporterEmail, DefaultReporterPhone = s.DefaultReporterPhone,
            CanFinishedServiceRequestBeReturnedToNew = s.CanFinishedServiceRequestBeReturnedToNew, IsCommentingMandatory = s.IsCommentingMandatory,
            RequestsAllowedForObjectType = (AllowedObjectTypesForServiceRequest)s.AllowedForObjectType,
            Buildings = Many(s.Buildings).Select(b => NameId(b.Id, b.Name)).ToList(),
            CostCenterEnabled = s.CostCenterEnabled, CostCenterRequired = s.CostCenterRequired, CostCenters = NameIds(s.CostCenters)
        };

        /// <summary>
        /// UpdatedInfoBox is the updater's name, a space, then the update time in dd.MM.yyyy HH:mm;
        /// with no updater, the trim removes the leading space. Classifications are sorted by their
        /// SortProperty before mapping, and CreatedBy stays null when the server names no creator.
        /// </summary>
        private static MaintenanceNote ToMaintenanceNote(MaintenanceNoteDetailsWithHistoryRm n) => new MaintenanceNote
        {
            ObjectId = n.Object?.Id ?? 0,
            ObjectName = n.Object?.Name,
            ServiceArea = NameId(n.ServiceArea?.Id, n.ServiceArea?.Name),
            LastComment = n.LastComment,
            LastCommentAuthor = Name(n.LastCommentBy),
            UpdatedInfoBox = $"{Name(n.UpdatedBy)} {n.Updated:dd.MM.yyyy HH:mm}".Trim(),
            CreatedBy = n.CreatedBy == null ? null : new Person { Name = Name(n.CreatedBy), Phone = n.CreatedBy.Phone, Email = n.CreatedBy.Email },
            Comments = Many(n.History).Select(h => new Comment { Text = h.Value, Author = h.UpdatedBy, WrittenAt = h.UpdatedAt }).ToList(),
            Images = Many(n.Images).Select(ToAttachment).ToList(),
            Classifications = Many(n.Classifications).OrderBy(c => c.SortProperty).Select(c => new ClassificationValue { DisplayName = c.Name, DisplayValue = c.Value }).ToList(),
            OccurrenceDate = n.OccurenceDate
        };

        /// <summary>
        /// ClassificationSetting walks Children, so they are made non-null all the way down.
        /// </summary>
        private static List<ClassificationSettingRm> ClassificationSettings(IEnumerable<ClassificationSettingRm> settings)
            => Many(settings).Select(s => { s.Children = ClassificationSettings(s.Children); return s; }).ToList();

        /// <summary>
        /// The newest reading is LastReading; the others, newest first, are History.
        /// </summary>
        private static EnergyMeter ToMeter(MeterRm m)
        {
            // Readings are sorted newest first before being split. For readings on days 1, 3 and
            // 2, LastReading is day 3 and History is day 2, then day 1. With no readings,
            // LastReading is null and History is empty.
            var readings = Many(m.LatestReadings).OrderByDescending(r => r.ReadingDate).Select(ToReading).ToList();
            return new EnergyMeter { Id = m.Id, Name = m.Name, NightRate = m.TimeType == ReadingTimeTypeRm.Night, LastReading = readings.FirstOrDefault(), History = readings.Skip(1).ToList() };
        }

        /// <summary>
        /// A null reading maps to null, so a create result without a reading gives a null return
        /// value.
        /// </summary>
        private static EnergyMeterReading ToReading(MeterReadingRm r)
            => r == null ? null : new EnergyMeterReading { Id = r.Id, ReadingDate = r.ReadingDate, UpdatedDate = r.UpdatedAt, UpdatedBy = Name(r.UpdatedBy), Value = r.Value };

        /// <summary>
        /// IsInUse comes from IsAtObject, and SelectedOptionId comes from AnswerId. A missing count
        /// list gives 0 for both counts.
        /// </summary>
        private static AuditPoint ToAuditPoint(AuditPointDetailRm p) => new AuditPoint
        {
            Id = p.Id, Code = p.Code, Name = p.Name, IsInUse = p.IsAtObject, HasSeriousDeficiency = p.HasSeriousDeficiency, Note = p.Note,
            PictureCount = p.PictureCount, SelectedOptionId = p.AnswerId, UpdatedAt = p.UpdatedAt,
            Answers = Many(p.Answers).Select(a => new AuditPointOption { Id = a.Id, Name = a.Answer, Grade = a.Grade }).ToList(),
            ServiceRequestCount = p.ServiceRequestCounts?.Count ?? 0, ProcedureCount = p.ProcedureCounts?.Count ?? 0
        };

        /// <summary>
        /// map is called twice for each item: once to give Flatten the item's name, and again on
        /// every flattened Item to build the result. It must therefore return the same thing each
        /// time.
        /// </summary>
        private static ObservableCollection<NameIdObject> Flattened<T>(IEnumerable<T> items, Func<T, NameIdObject> map) where T : IHierarchy<T>
            => new ObservableCollection<NameIdObject>(Many(items).Flatten(x => map(x).Name).Select(f => map(f.Item)));

        /// <summary>
        /// Writes the fields shared by every action into the object the caller passes and returns
        /// that object. Fields the caller already set, such as the detail fields or AuditPointId,
        /// are left as they are.
        /// </summary>
        private static T ToAction<T>(ActionRm a, T action) where T : KPPAction
        {
            action.Id = a.Id;
            action.Code = a.Code;
            action.Name = a.Name;
            action.StartDate = a.StartsAt;
            action.EndDate = a.EndsAt;
            // Prefers the amount inside EstimatedCost and falls back to the plain CostEstimate
            // when EstimatedCost is null.
            action.CostEstimate = a.EstimatedCost?.Amount ?? a.CostEstimate;
            action.CostEstimateAmount = ToMoney(a.EstimatedCost);
            // Phase is converted by name, so a phase that LongTermPlanningStatus does not define
            // becomes its default value.
            action.Status = ByName<LongTermPlanningStatus>(a.Phase);
            action.Type = a.Type == ActionTypeRm.Project ? KPPActionType.Project : KPPActionType.Action;
            // An action with no approving process is treated as not waiting for a response. The
            // state below is then taken as ApprovalProcessNotStarted before its name is mapped.
            action.WaitingForResponse = a.ApprovingProcess?.WaitingForResponse ?? false;
            action.ApprovalState = ByName<KPPActionApprovalState>(a.ApprovingProcess?.ApprovalState ?? ApprovalProcedureStateRm.ApprovalProcessNotStarted);
            action.ProcedureType = (KPPProcedureType)a.ProcedureType;
            return action;
        }

        /// <summary>
        /// The detail-only fields are set in the initializer first. ToAction then fills the shared
        /// fields into the same object. Each sub action is mapped into a fresh KPPAction with the
        /// same shared mapping. The audit point is passed through unmapped, with its id copied
        /// beside it.
        /// </summary>
        private static KPPActionDetails ToActionDetails(ActionDetailsRm a) => ToAction(a, new KPPActionDetails
        {
            Description = a.Description,
            CostBudget = ToMoney(a.BudgetCost),
            BudgetSeasonStartsAt = a.BudgetSeasonStartsAt,
            BudgetSeasonEndsAt = a.BudgetSeasonEndsAt,
            Reasons = Many(a.Reasons).Select(r => new KPPActionReason { Id = r.Id, ParentId = r.ParentId, Code = r.Code, Name = r.Name, IsActive = r.IsActive }).ToArray(),
            Class = a.Class == null ? null : new KPPActionClass { Id = a.Class.Id, Name = a.Class.Name, Abbreviation = a.Class.Abbreviation },
            ApprovingProcessId = a.ApprovingProcess?.Id ?? 0,
            SubActions = Many(a.SubActions).Select(s => ToAction(s, new KPPAction())).ToArray(),
            CreatedBy = Name(a.CreatedBy),
            AuditPoint = a.AuditPoint,
            AuditPointId = a.AuditPoint?.AuditPointId
        });

        /// <summary>
        /// A null amount stays null, so a missing cost or budget shows as absent rather than zero.
        /// </summary>
        private static KPPMoney ToMoney(MonetaryAmountRm m) => m == null ? null : new KPPMoney { Amount = m.Amount, Currency = m.Currency };

        /// <summary>
        /// Maps the server's answer to the app's answer type. Any answer not listed here becomes
        /// NotAnswered.
        /// </summary>
        private static ActionAnswerType ToAnswer(ApprovingAnswerTypeRm answer)
        {
            switch (answer)
            {
                case ApprovingAnswerTypeRm.Approve: return ActionAnswerType.Approved;
                case ApprovingAnswerTypeRm.Rejected: return ActionAnswerType.Rejected;
                case ApprovingAnswerTypeRm.Recommend: return ActionAnswerType.Recommended;
                case ApprovingAnswerTypeRm.NotRecommend: return ActionAnswerType.NotRecommended;
                default: return ActionAnswerType.NotAnswered;
            }
        }
    }
}
