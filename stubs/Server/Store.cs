// Stand-in for the backend the app talks to, which can't be had here: the in-memory store behind
// stubs/Server, seeded from data.json. It holds what the app sends; every answer is built from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caltevia.Manager.Model.RestModel.BIM;
using Caltevia.Manager.Model.RestModel.Common;
using Caltevia.Manager.Model.RestModel.KHP;
using Caltevia.Manager.Model.RestModel.KMP;
using Caltevia.Manager.Model.RestModel.KPP;
using Caltevia.Manager.Model.RestModel.KSP;
using Caltevia.Manager.Model.RestModel.LAP;
using Caltevia.Manager.Model.RestModel.OHP;
using Caltevia.Manager.Model.RestModel.PJP;
using Caltevia.Manager.Model.RestModel.PPP;
using Newtonsoft.Json;

namespace StubServer
{
    public class ApiError : Exception
    {
        public int Status;
        public ApiError(int status, string message) : base(message) { Status = status; }
    }

    public class ClientRec { public string ClientId, ClientSecret; }
    public class FavRec { public long PortfolioId, ObjectId; }
    public class UserRec
    {
        public Guid UserGuid;
        public string UserName, Password, FirstName, LastName, Email, Phone, LanguageCode, CurrencyCode;
        public List<Guid> Customers = new();
        public List<FavRec> Favorites = new();
    }
    public class AuditTemplateRec { public AuditTemplateSimpleRm Template; public List<AuditDataRm> Groups = new(); }
    public class CustomerRec
    {
        public Guid CustomerId;
        public string CustomerName;
        public ServiceSettingsForObjectRm ServiceSettings;
        public MaintenanceNoteSettingsForObjectRm NoteSettings;
        public List<AuditTemplateRec> AuditTemplates = new();
        public List<ServiceAreaSimpleRm> AuditServiceAreas = new();
        public ActionSettingsRm ActionSettings;
    }
    public class PortfolioRec { public long Id; public Guid CustomerId; public string Name; public List<ProcessesRm> AllowedProcesses = new(); public List<long> ObjectIds = new(); }
    public class ObjRec { public long Id, ParentId; public Guid CustomerId; public string Code, Name; public PortfolioTypeUsageRm TypeUsage; public decimal? Latitude, Longitude; }
    public class FileRec { public long Id; public string Name, MimeType, Content; }
    public class DocRec { public long Id; public string Name; public DateTime Modified; public List<FileRec> Files = new(); }
    public class SrRec
    {
        public Guid CustomerId; public long ObjectId; public DateTime Created; public DateTime? Deadline, FinishedAt;
        public ServiceRequestDetailsRm Rm;
        public List<ServiceRequestHistoryRm> History = new();
        public List<DocRec> Documents = new();
    }
    public class NoteRec
    {
        public Guid CustomerId; public long ObjectId; public DateTime? FinishedAt; public Guid? RequestHandler;
        public MaintenanceNoteDetailsRm Rm;
        public List<MaintenanceNoteHistoryRm> History = new();
        public List<DocRec> Documents = new();
    }
    public class MtRec { public Guid CustomerId; public MaintenanceTaskPhaseRm Phase; public MaintenanceTaskRm Rm; }
    public class ApproverRec { public Guid UserGuid; public ApprovalRoleRm Role; public ApprovingAnswerTypeRm Answer; public string Reasoning; public DateTime? AnsweredAt; }
    public class ActionRec { public Guid CustomerId; public long ObjectId; public ActionDetailsRm Rm; public List<ApproverRec> Approvers = new(); public List<DocRec> Documents = new(); }
    public class AuditRec { public Guid CustomerId; public long ObjectId; public AuditDetailsRm Rm; public Dictionary<long, List<FileRec>> Pictures = new(); }
    public class MeterRec { public Guid CustomerId; public long ObjectId; public MeterRm Rm; public List<MeterReadingRm> Readings = new(); }
    public class DeviceRec { public string Id, Platform, Handle; public Guid UserGuid; public string[] Tags; }
    public class TokenRec { public Guid UserGuid; public DateTime Expires; }

    public class Store
    {
        public List<ClientRec> Clients = new();
        public List<CustomerRec> Customers = new();
        public List<UserRec> Users = new();
        public List<PortfolioRec> Portfolios = new();
        public List<ObjRec> Objects = new();
        public List<SrRec> ServiceRequests = new();
        public List<NoteRec> MaintenanceNotes = new();
        public List<MtRec> MaintenanceTasks = new();
        public List<ActionRec> Actions = new();
        public List<AuditRec> Audits = new();
        public List<MeterRec> Meters = new();
        public MobileVersionRm MobileVersion;
        public string PreferredLoginAddress;
        public int TokenLifetimeSeconds = 3600;
        public List<UsageLogRm> UsageLogs = new();
        public List<DeviceRec> Devices = new();
        public Dictionary<string, TokenRec> AccessTokens = new(), RefreshTokens = new();
        public long NextId = 10000;

        public static readonly JsonSerializerSettings Json = new() { NullValueHandling = NullValueHandling.Ignore };
        public static Store Load(string file) => JsonConvert.DeserializeObject<Store>(File.ReadAllText(file), Json);
        public static T Clone<T>(T x) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(x, Json), Json);
        public long NewId() => NextId++;

        public static T Find<T>(IEnumerable<T> items, Func<T, bool> match, string what, object id)
            => items.FirstOrDefault(match) ?? throw new ApiError(404, $"{what} {id} was not found");
        public static ApiError Bad(string message) => new(400, message);
        public static ApiError AlreadyIn(string what, long id, object state) => Bad($"{what} {id} is already in state {state}");

        public UserRec User(Guid id) => Users.FirstOrDefault(u => u.UserGuid == id);
        public CustomerRec Customer(Guid c) => Find(Customers, x => x.CustomerId == c, "Customer", c);
        public ObjRec Obj(Guid c, long id) => Find(Objects, o => o.Id == id && o.CustomerId == c, "Object", id);
        public PortfolioRec Portfolio(Guid c, long id) => Find(Portfolios, p => p.Id == id && p.CustomerId == c, "Portfolio", id);
        public SrRec Sr(Guid c, long id) => Find(ServiceRequests, x => x.Rm.Id == id && x.CustomerId == c, "Service request", id);
        public NoteRec Note(Guid c, long id) => Find(MaintenanceNotes, x => x.Rm.Id == id && x.CustomerId == c, "Maintenance note", id);
        public MtRec Mt(Guid c, long id) => Find(MaintenanceTasks, x => x.Rm.Task.Id == id && x.CustomerId == c, "Maintenance task", id);
        public ActionRec Action(Guid c, long id) => Find(Actions, x => x.Rm.Id == id && x.CustomerId == c, "Action", id);
        public AuditRec Audit(Guid c, long id) => Find(Audits, x => x.Rm.Id == id && x.CustomerId == c, "Audit", id);
        public MeterRec Meter(Guid c, long id) => Find(Meters, x => x.Rm.Id == id && x.CustomerId == c, "Meter", id);

        public (AuditRec Audit, AuditDataRm Group, AuditPointDetailRm Point) Point(Guid c, long id)
        {
            foreach (var a in Audits.Where(a => a.CustomerId == c))
                foreach (var g in a.Rm.AuditGroups)
                    foreach (var p in g.AuditPoints)
                        if (p.Id == id) return (a, g, p);
            throw new ApiError(404, $"Audit point {id} was not found");
        }

        // Object hierarchy: an object and all below it; the objects of a portfolio.
        public IEnumerable<long> Subtree(long id) => Objects.Where(o => o.ParentId == id).SelectMany(o => Subtree(o.Id)).Prepend(id);
        public HashSet<long> Subtree(IEnumerable<long> ids) => ids.SelectMany(Subtree).ToHashSet();
        public HashSet<long> PortfolioObjects(PortfolioRec p) => Subtree(p.ObjectIds);

        public CodedObjectRm NameRm(long id)
        {
            var o = Objects.First(x => x.Id == id);
            return new CodedObjectRm { Id = o.Id, Code = o.Code, Name = o.Name, CombinedName = $"{o.Code} {o.Name}", DisplayName = o.Name, FullName = $"{o.Code} {o.Name}", LongCode = o.Code };
        }

        public NavigationPathRm Path(long id)
        {
            var o = Objects.First(x => x.Id == id);
            return new NavigationPathRm { Id = o.Id, Code = o.Code, Name = o.Name, CombinedName = $"{o.Code} {o.Name}", ParentObject = o.ParentId == 0 ? null : Path(o.ParentId) };
        }

        public static PersonSimpleRm Person(UserRec u) => u == null ? null : new PersonSimpleRm { FirstName = u.FirstName, LastName = u.LastName, Email = u.Email, Phone = u.Phone };
        public static string FullName(UserRec u) => $"{u.FirstName} {u.LastName}";

        public bool IsFavorite(UserRec u, long portfolioId, long objectId) => u.Favorites.Any(f => (portfolioId == 0 || f.PortfolioId == portfolioId) && f.ObjectId == objectId);

        public FavoriteObjectHierarchyWithAttributesRm FavoriteNode(UserRec u, PortfolioRec p, ObjRec o)
        {
            var children = Objects.Where(x => x.ParentId == o.Id).ToList();
            if (!IsFavorite(u, p.Id, o.Id)) children = children.Where(x => IsFavorite(u, p.Id, x.Id) || HasFavoriteBelow(u, p.Id, x.Id)).ToList();
            var name = NameRm(o.Id);
            return new FavoriteObjectHierarchyWithAttributesRm
            {
                Id = o.Id, Code = o.Code, Name = o.Name, CombinedName = name.CombinedName, DisplayName = name.DisplayName, FullName = name.FullName, LongCode = o.Code,
                ParentId = o.ParentId, IsRoot = o.ParentId == 0, TypeUsage = o.TypeUsage, PortfolioId = p.Id, PortfolioName = p.Name, FavoritePortfolioId = p.Id,
                ChildObjects = children.Select(x => FavoriteNode(u, p, x)).ToList(),
                Attributes = new[] { ("Latitude", o.Latitude), ("Longitude", o.Longitude) }.Where(a => a.Item2.HasValue)
                    .Select(a => new CodedObjectAttributeAndValueRm { AttributeName = a.Item1, AttributeUsageName = a.Item1, DataType = AttributeDataTypeDto.Number, ObjectId = o.Id, AttributeNumberValue = a.Item2 }).ToList()
            };
        }

        public bool HasFavoriteBelow(UserRec u, long portfolioId, long id) => Subtree(id).Skip(1).Any(x => IsFavorite(u, portfolioId, x));

        public CodedObjectWithFavoriteInfoRm FavoriteInfo(UserRec u, long portfolioId, ObjRec o)
        {
            var below = Subtree(o.Id).Skip(1).ToList();
            return new CodedObjectWithFavoriteInfoRm { Id = o.Id, Name = o.Name, CombinedName = $"{o.Code} {o.Name}", IsFavorite = IsFavorite(u, portfolioId, o.Id), ChildCount = below.Count, FavoritedChildCount = below.Count(x => IsFavorite(u, portfolioId, x)) };
        }

        // Tasks of every kind as the task lists show them: the task, its objects and who handles it.
        public IEnumerable<(TaskRm Task, Guid Customer, List<long> Objects, IEnumerable<Guid> Handlers, long? AuditPointId)> AllTasks()
        {
            foreach (var s in ServiceRequests)
                yield return (new TaskRm
                {
                    Id = s.Rm.Id, Process = ProcessesRm.ServiceRequests, Description = s.Rm.Request, AdditionalDescription = s.Rm.CreatorName, ServiceArea = s.Rm.ServiceArea,
                    Status = s.Rm.Phase switch { ServiceRequestPhaseRm.New => TaskStatusRm.New, ServiceRequestPhaseRm.UnderProgress => TaskStatusRm.InProgress, ServiceRequestPhaseRm.Defined => TaskStatusRm.Finished, _ => TaskStatusRm.Unknown },
                    Objects = new() { NameRm(s.ObjectId) }, Deadline = s.Deadline, FinishedAt = s.FinishedAt, EstimatedStartsAt = s.Created
                }, s.CustomerId, new() { s.ObjectId }, s.Rm.RequestHandler is Guid h ? new[] { h } : new Guid[0], s.Rm.AuditPoint?.AuditPointId);
            foreach (var n in MaintenanceNotes)
                yield return (new TaskRm
                {
                    Id = n.Rm.Id, Process = ProcessesRm.MaintenanceNotes, Description = n.Rm.Description, ServiceArea = n.Rm.ServiceArea,
                    Status = n.Rm.Phase.Phase == (long)MaintenanceNotePhaseRm.Finished ? TaskStatusRm.Finished : TaskStatusRm.InProgress,
                    Objects = new() { NameRm(n.ObjectId) }, FinishedAt = n.FinishedAt, EstimatedStartsAt = n.Rm.OccurenceDate
                }, n.CustomerId, new() { n.ObjectId }, n.RequestHandler is Guid h ? new[] { h } : new Guid[0], null);
            foreach (var m in MaintenanceTasks)
            {
                var objects = m.Rm.Jobs.Select(j => j.ObjectId).Distinct().ToList();
                yield return (new TaskRm
                {
                    Id = m.Rm.Task.Id, Process = ProcessesRm.MaintenancePlans, Description = m.Rm.Mission?.Name, AdditionalDescription = m.Rm.Package?.Name, ServiceArea = m.Rm.ServiceArea,
                    Status = m.Phase switch { MaintenanceTaskPhaseRm.New => TaskStatusRm.New, MaintenanceTaskPhaseRm.InProgress => TaskStatusRm.InProgress, _ => TaskStatusRm.Finished },
                    Objects = objects.Select(NameRm).Cast<CodedObjectNameRm>().ToList(), PlannedObjectIds = objects,
                    Deadline = m.Rm.Task.MustDoneDate, FinishedAt = m.Rm.Task.DoneDate, EstimatedStartsAt = m.Rm.Task.TaskDate ?? DateTime.MinValue
                }, m.CustomerId, objects, m.Rm.Jobs.Where(j => j.RequestHandler.HasValue).Select(j => j.RequestHandler.Value).Distinct(), null);
            }
            foreach (var a in Actions)
                yield return (new TaskRm
                {
                    Id = a.Rm.Id, Process = ProcessesRm.LongtermPlanning, Description = a.Rm.Name, AdditionalDescription = a.Rm.Code,
                    Status = a.Rm.Phase switch { ActionPhaseRm.InProgress => TaskStatusRm.InProgress, ActionPhaseRm.Finished => TaskStatusRm.Finished, ActionPhaseRm.ExecutionDecided => TaskStatusRm.Approved, _ => TaskStatusRm.New },
                    Objects = new() { NameRm(a.ObjectId) }, Deadline = a.Rm.EndsAt, FinishedAt = a.Rm.EndsAt, EstimatedStartsAt = a.Rm.StartsAt
                }, a.CustomerId, new() { a.ObjectId }, a.Approvers.Where(x => x.Answer is ApprovingAnswerTypeRm.New or ApprovingAnswerTypeRm.NotAnswered).Select(x => x.UserGuid), a.Rm.AuditPoint?.AuditPointId);
            foreach (var a in Audits)
                yield return (new TaskRm
                {
                    Id = a.Rm.Id, Process = ProcessesRm.Audits, Description = a.Rm.Name, Status = a.Rm.Status, ServiceArea = a.Rm.ServiceAreas?.FirstOrDefault(),
                    Objects = new() { NameRm(a.ObjectId) }, Deadline = a.Rm.EndDate, EstimatedStartsAt = a.Rm.StartDate ?? DateTime.MinValue,
                    FinishedAt = a.Rm.Status == TaskStatusRm.Finished ? a.Rm.EndDate : null
                }, a.CustomerId, new() { a.ObjectId }, a.Rm.AuditorGuid is Guid g ? new[] { g } : new Guid[0], null);
        }

        public static FileRec NewFile(long id, string name, string mimeType, byte[] data) => new() { Id = id, Name = name, MimeType = mimeType ?? "application/octet-stream", Content = Convert.ToBase64String(data) };
    }
}
