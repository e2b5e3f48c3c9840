// Stand-in for the backend the app talks to, which can't be had here: its sign-in service
// (POST /connect/token, password and refresh-token grants) and its REST API under /api/v1, on the
// routes GMApiClient calls, over the in-memory Store seeded from data.json. It stores what the app
// sends and answers from what it holds. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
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
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static StubServer.Store;

namespace StubServer
{
    public static class Program
    {
        public static void Main(string[] args) => ServerHost.Build(args).Run();
    }

    public class Call
    {
        public HttpContext Http;
        public UserRec User;
        public Guid Customer;
        public byte[] Bytes;
        public long Id(string name = "id") => long.Parse((string)Http.Request.RouteValues[name]);
        public string Q(string name) => string.IsNullOrEmpty(Http.Request.Query[name]) ? null : (string)Http.Request.Query[name];
        public T Body<T>() => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Bytes), Json) ?? throw Bad("A request body is required");
    }

    public static class ServerHost
    {
        static IResult JsonResult(object value, int status = 200)
            => Results.Content(JsonConvert.SerializeObject(value, Json), "application/json", Encoding.UTF8, status);

        // An Rm with members of a response that no Rm holds on its own.
        static JObject With(object rm, object extra)
        {
            var o = JObject.FromObject(rm, JsonSerializer.Create(Json));
            o.Merge(JObject.FromObject(extra, JsonSerializer.Create(Json)));
            return o;
        }

        static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

        public static WebApplication Build(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var s = Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));

            app.Use(async (ctx, next) =>
            {
                var clock = Stopwatch.StartNew();
                ctx.Response.OnStarting(() =>
                {
                    ctx.Response.Headers["X-GM-ProcessingTime"] = clock.ElapsedMilliseconds.ToString();
                    return Task.CompletedTask;
                });
                await next();
            });

            // Sign-in service (OAuth2 token endpoint).
            app.MapPost("/connect/token", async (HttpContext ctx) =>
            {
                var form = await ctx.Request.ReadFormAsync();
                string clientId = form["client_id"], secret = form["client_secret"];
                var header = (string)ctx.Request.Headers.Authorization;
                if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(':', 2);
                    clientId = Uri.UnescapeDataString(pair[0].Replace('+', ' '));
                    secret = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : null;
                }
                lock (s)
                {
                    // A failed client check answers 401 without a WWW-Authenticate header. The
                    // OAuth2 standard asks for one when the client authenticated with the
                    // Authorization header.
                    if (!s.Clients.Any(c => c.ClientId == clientId && c.ClientSecret == secret))
                        return JsonResult(new { error = "invalid_client" }, 401);
                    UserRec user;
                    switch ((string)form["grant_type"])
                    {
                        case "password":
                            user = s.Users.FirstOrDefault(u => string.Equals(u.UserName, form["username"], StringComparison.OrdinalIgnoreCase) && u.Password == form["password"]);
                            break;
                        case "refresh_token":
                            user = s.RefreshTokens.Remove((string)form["refresh_token"] ?? "", out var old) ? s.User(old.UserGuid) : null;
                            break;
                        default:
                            // A missing grant_type also lands here as unsupported_grant_type. The
                            // OAuth2 standard answers a missing required parameter with
                            // invalid_request.
                            return JsonResult(new { error = "unsupported_grant_type" }, 400);
                    }
                    if (user == null)
                        return JsonResult(new { error = "invalid_grant" }, 400);
                    string access = NewToken(), refresh = NewToken();
                    s.AccessTokens[access] = new TokenRec { UserGuid = user.UserGuid, Expires = DateTime.UtcNow.AddSeconds(s.TokenLifetimeSeconds) };
                    s.RefreshTokens[refresh] = new TokenRec { UserGuid = user.UserGuid };
                    // This token response sets no Cache-Control: no-store, which the OAuth2
                    // standard requires of token responses. The sub and sub_language members are
                    // not standard token response fields.
                    return JsonResult(new Dictionary<string, object>
                    {
                        ["access_token"] = access, ["refresh_token"] = refresh, ["expires_in"] = s.TokenLifetimeSeconds, ["token_type"] = "Bearer",
                        ["scope"] = "api1 offline_access", ["sub"] = user.UserGuid.ToString(), ["sub_language"] = user.LanguageCode
                    });
                }
            });

            var api = app.MapGroup("/api/v1");

            async Task Handle(HttpContext ctx, Func<Call, object> handler, bool needsCustomer, bool needsUser)
                => await (await Answer(ctx, handler, needsCustomer, needsUser)).ExecuteAsync(ctx);
            async Task<IResult> Answer(HttpContext ctx, Func<Call, object> handler, bool needsCustomer, bool needsUser)
            {
                var call = new Call { Http = ctx };
                using (var body = new MemoryStream())
                {
                    await ctx.Request.Body.CopyToAsync(body);
                    call.Bytes = body.ToArray();
                }
                try
                {
                    lock (s)
                    {
                        if (needsUser)
                        {
                            var auth = (string)ctx.Request.Headers.Authorization ?? "";
                            // "Bearer " is matched case-sensitively here, though HTTP
                            // authentication schemes are case-insensitive. The 401 that follows
                            // carries no WWW-Authenticate header, which bearer-token use in OAuth2
                            // asks for.
                            if (!auth.StartsWith("Bearer ") || !s.AccessTokens.TryGetValue(auth.Substring(7).Trim(), out var token) || token.Expires < DateTime.UtcNow)
                                throw new ApiError(401, "The access token is missing, unknown or expired");
                            call.User = s.User(token.UserGuid);
                            var customer = (string)ctx.Request.Headers["X-CustomerId"];
                            if (!string.IsNullOrEmpty(customer))
                            {
                                if (!Guid.TryParse(customer, out call.Customer) || !call.User.Customers.Contains(call.Customer))
                                    throw new ApiError(403, $"The user has no access to customer {customer}");
                            }
                            else if (needsCustomer)
                                throw Bad("The X-CustomerId header is required");
                        }
                        return handler(call) switch
                        {
                            null => Results.NoContent(),
                            IResult result => result,
                            FileRec f => Results.Bytes(Convert.FromBase64String(f.Content), f.MimeType),
                            var value => JsonResult(value)
                        };
                    }
                }
                catch (ApiError e)
                {
                    return JsonResult(new { Error = e.Message }, e.Status);
                }
                catch (JsonException e)
                {
                    return JsonResult(new { Error = "The request body is not valid: " + e.Message }, 400);
                }
            }

            void Map(string verb, string route, Func<Call, object> handler, bool customer = true, bool user = true)
                => api.MapMethods(route, new[] { verb }, (HttpContext ctx) => Handle(ctx, handler, customer, user));
            void Get(string route, Func<Call, object> h, bool customer = true) => Map("GET", route, h, customer);
            void Post(string route, Func<Call, object> h, bool customer = true) => Map("POST", route, h, customer);
            void Put(string route, Func<Call, object> h) => Map("PUT", route, h);
            void Delete(string route, Func<Call, object> h, bool customer = true) => Map("DELETE", route, h, customer);

            List<TaskRm> TasksOf(Guid customer, IEnumerable<long> objectIds)
            {
                var ids = s.Subtree(objectIds);
                return s.AllTasks().Where(t => t.Customer == customer && t.Objects.Any(ids.Contains)).Select(t => t.Task).ToList();
            }
            // Object ids of a summary: an object with all below it, or every object of a portfolio.
            HashSet<long> ObjectScope(Call c) => c.Http.Request.RouteValues.ContainsKey("co")
                ? s.Subtree(s.Obj(c.Customer, c.Id("co")).Id).ToHashSet()
                : s.PortfolioObjects(s.Portfolio(c.Customer, c.Id("p")));
            FileRec DocFile(List<DocRec> docs, Call c)
                => Find(Find(docs, d => d.Id == c.Id("doc"), "Document", c.Id("doc")).Files, f => f.Id == c.Id("file"), "File", c.Id("file"));
            List<SimpleDocumentWithBase64ImageRm> Images(List<DocRec> docs) => docs.SelectMany(d => d.Files.Select(f => new SimpleDocumentWithBase64ImageRm
                { DocumentId = d.Id, FileId = f.Id, Name = f.Name, IsImage = f.MimeType.StartsWith("image/"), ImageSource = $"data:{f.MimeType};base64,{f.Content}" })).ToList();
            DocRec Upload(Call c, List<DocRec> docs)
            {
                if (c.Bytes.Length == 0) throw Bad("The file has no content");
                var name = c.Q("FileName") ?? "file";
                var doc = new DocRec { Id = s.NewId(), Name = c.Q("DocumentName") ?? name, Modified = DateTime.UtcNow };
                doc.Files.Add(NewFile(s.NewId(), name, c.Q("MimeType") ?? (name.EndsWith(".png") ? "image/png" : name.EndsWith(".jpg") || name.EndsWith(".jpeg") ? "image/jpeg" : null), c.Bytes));
                docs.Add(doc);
                return doc;
            }
            long? Pick(List<KeyValuePair<long, string>> options, long? id, string what)
                => id == null || options.Any(o => o.Key == id) ? id : throw Bad($"{what} {id} is not allowed here");
            string Option(List<KeyValuePair<long, string>> options, long id) => options.FirstOrDefault(o => o.Key == id).Value;

            // Common, login and devices
            Get("ping", c => new PingContentRm { Content = DateTime.UtcNow.ToString("o") }, false);
            Map("GET", "mobile/preferred-login-address", c => string.IsNullOrEmpty(s.PreferredLoginAddress)
                ? throw new ApiError(404, "No preferred login address is set")
                : new BackendAddressStringRm { AddressString = s.PreferredLoginAddress.Replace("{base}", $"{c.Http.Request.Scheme}://{c.Http.Request.Host}") }, false, false);
            Get("mobile/version", c => s.MobileVersion, false);
            Post("usage-logs", c => { s.UsageLogs.AddRange(c.Body<List<UsageLogRm>>()); return null; }, false);
            Put("devices/registrations", c =>
            {
                var reg = c.Body<DeviceRec>();
                if (string.IsNullOrEmpty(reg.Handle)) throw Bad("Handle is required");
                var known = s.Devices.FirstOrDefault(d => d.UserGuid == c.User.UserGuid && d.Handle == reg.Handle);
                if (known == null) s.Devices.Add(known = new DeviceRec { Id = Guid.NewGuid().ToString(), UserGuid = c.User.UserGuid });
                (known.Platform, known.Handle, known.Tags) = (reg.Platform, reg.Handle, reg.Tags);
                return known.Id;
            });
            Delete("devices/registrations/{rid}", c =>
            {
                var id = (string)c.Http.Request.RouteValues["rid"];
                s.Devices.Remove(Find(s.Devices, d => d.Id == id && d.UserGuid == c.User.UserGuid, "Registration", id));
                return id;
            }, false);
            Delete("devices/registrations", c => { s.Devices.RemoveAll(d => d.UserGuid == c.User.UserGuid); return null; }, false);

            // Customers, user, portfolios, favourites
            Get("customers", c => s.Customers.Where(x => c.User.Customers.Contains(x.CustomerId)).Select(x => new CustomerRm { CustomerId = x.CustomerId, CustomerName = x.CustomerName }).ToList(), false);
            Get("user", c => new UserInfoRm { UserGuid = c.User.UserGuid, FirstName = c.User.FirstName, LastName = c.User.LastName, Email = c.User.Email, LanguageCode = c.User.LanguageCode, CurrencyCode = c.User.CurrencyCode });
            Get("favorites/portfolios", c => s.Customers.Where(x => c.User.Customers.Contains(x.CustomerId)).Select(x => new CustomerDataRm<List<FavoritePortfolioDataRm<List<FavoriteObjectHierarchyWithAttributesRm>>>>
            {
                CustomerId = x.CustomerId, CustomerName = x.CustomerName,
                Data = s.Portfolios.Where(p => p.CustomerId == x.CustomerId).Select(p => new FavoritePortfolioDataRm<List<FavoriteObjectHierarchyWithAttributesRm>>(p.Id, p.Name,
                    p.ObjectIds.Where(o => s.IsFavorite(c.User, p.Id, o) || s.HasFavoriteBelow(c.User, p.Id, o)).Select(o => s.FavoriteNode(c.User, p, s.Obj(p.CustomerId, o))).ToList())
                    { AllowedProcesses = p.AllowedProcesses }).ToList()
            }).ToList(), false);
            Get("portfolios", c => s.Portfolios.Where(p => p.CustomerId == c.Customer).Select(p => new PortfolioDataRm<PortfolioObjectWithFavoriteChildCountRm>
            {
                Id = p.Id, Name = p.Name, PortfolioType = PortfolioTypeRm.Manual,
                PortfolioItems = p.ObjectIds.Select(id => s.Obj(c.Customer, id)).Select(o => new PortfolioObjectWithFavoriteChildCountRm
                {
                    ObjectId = o.Id, PortfolioObjectId = o.Id, Name = o.Name, LongCode = o.Code, CombinedName = $"{o.Code} {o.Name}", TypeUsage = o.TypeUsage,
                    HasChildren = s.Objects.Any(x => x.ParentId == o.Id), IsFavorite = s.IsFavorite(c.User, p.Id, o.Id),
                    FavoriteChildCount = s.Subtree(o.Id).Skip(1).Count(x => s.IsFavorite(c.User, p.Id, x))
                }).ToList()
            }).ToList());
            Get("facilities", c =>
            {
                var customer = s.Customer(c.Customer);
                return new CustomerDataRm<List<CodedObjectWithFavoriteInfoRm>>
                {
                    CustomerId = customer.CustomerId, CustomerName = customer.CustomerName,
                    Data = s.Objects.Where(o => o.CustomerId == c.Customer && o.TypeUsage == PortfolioTypeUsageRm.Facility).Select(o => s.FavoriteInfo(c.User, 0, o)).ToList()
                };
            });
            Get("portfolios/{p:long}/facilities/{f:long}/buildings", c =>
            {
                var p = s.Portfolio(c.Customer, c.Id("p"));
                var f = s.Obj(c.Customer, c.Id("f"));
                if (!s.PortfolioObjects(p).Contains(f.Id)) throw new ApiError(404, $"Facility {f.Id} is not in portfolio {p.Id}");
                return s.Objects.Where(o => o.ParentId == f.Id).Select(o => s.FavoriteInfo(c.User, p.Id, o)).ToList();
            });
            object Favorite(Call c, bool set)
            {
                var p = s.Portfolio(c.Customer, c.Id("p"));
                var o = s.Obj(c.Customer, c.Id("o"));
                if (!s.PortfolioObjects(p).Contains(o.Id)) throw new ApiError(404, $"Object {o.Id} is not in portfolio {p.Id}");
                c.User.Favorites.RemoveAll(f => f.PortfolioId == p.Id && f.ObjectId == o.Id);
                if (set) c.User.Favorites.Add(new FavRec { PortfolioId = p.Id, ObjectId = o.Id });
                return null;
            }
            Put("portfolios/{p:long}/objects/{o:long}/favorite", c => Favorite(c, true));
            Delete("portfolios/{p:long}/objects/{o:long}/favorite", c => Favorite(c, false));

            // Tasks
            Get("tasks", c => TasksOf(c.Customer, c.Http.Request.Query["ids"].Select(i => s.Obj(c.Customer, long.TryParse(i, out var v) ? v : throw Bad($"Bad object id {i}")).Id)));
            Get("tasks/own", c => c.User.Customers.Select(cid => new CustomerDataRm<List<TaskRm>>
            {
                CustomerId = cid, CustomerName = s.Customer(cid).CustomerName,
                Data = s.AllTasks().Where(t => t.Customer == cid && t.Handlers.Contains(c.User.UserGuid) && t.Task.Status != TaskStatusRm.Finished).Select(t => t.Task).ToList()
            }).ToList(), false);

            // Service requests
            ServiceRequestDetailsRm SrRm(SrRec r)
            {
                r.Rm.CodedObject = s.NameRm(r.ObjectId);
                r.Rm.Path = s.Path(r.ObjectId);
                r.Rm.HistoryData = r.History.LastOrDefault();
                r.Rm.DocumentCount = r.Documents.Count;
                return r.Rm;
            }
            void SrHistory(SrRec r, Call c, HistoryItemTypeRm type, string value, bool hidden = false)
                => r.History.Add(new ServiceRequestHistoryRm { Id = s.NewId(), Type = type, Phase = r.Rm.Phase, Value = value, UpdatedByName = FullName(c.User), UpdatedDate = DateTime.UtcNow, IsNotVisibleToRequestor = hidden });
            Get("service-requests/{id:long}", c =>
            {
                var r = s.Sr(c.Customer, c.Id());
                return With(SrRm(r), new { History = Enumerable.Reverse(r.History), Images = Images(r.Documents) });
            });
            Get("objects/{co:long}/service-request-settings", c =>
            {
                var o = s.Obj(c.Customer, c.Id("co"));
                var settings = Clone(s.Customer(c.Customer).ServiceSettings);
                settings.Buildings = s.Objects.Where(x => x.ParentId == o.Id).Select(x => (CodedObjectNameRm)s.NameRm(x.Id)).ToList();
                var user = c.User;
                (settings.DefaultReporterName, settings.DefaultReporterEmail, settings.DefaultReporterPhone) = (FullName(user), user.Email, user.Phone);
                return settings;
            });
            Get("portfolios/{p:long}/service-requests/open-count", c =>
            {
                var ids = s.PortfolioObjects(s.Portfolio(c.Customer, c.Id("p")));
                var open = s.ServiceRequests.Where(r => r.CustomerId == c.Customer && ids.Contains(r.ObjectId) && r.Rm.Phase is ServiceRequestPhaseRm.New or ServiceRequestPhaseRm.UnderProgress).ToList();
                return new OpenServiceRequestCountsRm
                {
                    CountForPortfolio = open.Count,
                    CountForObjects = ids.ToDictionary(id => id, id => { var below = s.Subtree(id).ToHashSet(); return open.Count(r => below.Contains(r.ObjectId)); }).Where(kv => kv.Value > 0).ToDictionary(kv => kv.Key, kv => kv.Value)
                };
            });
            object SrSummary(Call c)
            {
                var ids = ObjectScope(c);
                var list = s.ServiceRequests.Where(r => r.CustomerId == c.Customer && ids.Contains(r.ObjectId)).ToList();
                return new ServiceRequestGraphDataRm { New = list.Count(r => r.Rm.Phase == ServiceRequestPhaseRm.New), UnderProgress = list.Count(r => r.Rm.Phase == ServiceRequestPhaseRm.UnderProgress), Finished = list.Count(r => r.Rm.Phase == ServiceRequestPhaseRm.Defined) };
            }
            Get("objects/{co:long}/service-requests/summary", SrSummary);
            Get("portfolios/{p:long}/service-requests/summary", SrSummary);
            Get("service-requests/{id:long}/documents/{doc:long}/files/{file:long}", c => DocFile(s.Sr(c.Customer, c.Id()).Documents, c));
            Post("service-requests", c =>
            {
                var m = c.Body<CreateServiceRequestRm>();
                if (m.Service == null || string.IsNullOrWhiteSpace(m.Service.Request)) throw Bad("Request is required");
                var o = s.Obj(c.Customer, m.Service.ObjectId);
                var settings = s.Customer(c.Customer).ServiceSettings;
                if (settings.ServiceAreaRequired && m.Service.ServiceAreaId == null) throw Bad("ServiceAreaId is required");
                var r = new SrRec { CustomerId = c.Customer, ObjectId = o.Id, Created = DateTime.UtcNow, Rm = new ServiceRequestDetailsRm
                {
                    Id = s.NewId(), Request = m.Service.Request, Phase = ServiceRequestPhaseRm.New, PhaseValue = (long)ServiceRequestPhaseRm.New, ParentId = m.Service.ParentId,
                    NotifyCreatorOnStateChange = m.Service.NotifyCreatorOnStateChange, CreatorName = m.Customer?.Name ?? FullName(c.User), CreatorCostCenterId = m.Customer?.CostCenterId,
                    Customer = m.Customer == null ? null : new ServiceCustomerRm { Name = m.Customer.Name, Email = m.Customer.Email, PhoneNumber = m.Customer.PhoneNumber, CostCenterId = m.Customer.CostCenterId }
                } };
                if (r.Rm.Customer != null) r.Rm.Customer.ServiceId = r.Rm.Id;
                if (Pick(settings.ServiceAreas, m.Service.ServiceAreaId, "Service area") is long sa) r.Rm.ServiceArea = new ServiceAreaSimpleRm { Id = sa, Name = Option(settings.ServiceAreas, sa) };
                if (Pick(settings.AdviceTypes, m.Service.AdviceTypeId, "Advice type") is long at) r.Rm.AdviceType = new AdviceTypeRm { Id = at, Name = Option(settings.AdviceTypes, at) };
                if (Pick(settings.Urgencies, m.Service.UrgencyId, "Urgency") is long u) r.Rm.Urgency = new UrgencyRm { Id = u, Name = Option(settings.Urgencies, u), Order = u };
                if (m.Service.AuditPointId is long ap)
                {
                    var (a, g, p) = s.Point(c.Customer, ap);
                    r.Rm.AuditPoint = new AuditPointIdentifierRm { AuditId = a.Rm.Id, AuditName = a.Rm.Name, AuditGroupId = g.Id, AuditGroupCode = g.Code, AuditPointId = p.Id, AuditPointName = p.Name };
                }
                SrHistory(r, c, HistoryItemTypeRm.NewWorkOrder, m.Service.Request);
                s.ServiceRequests.Add(r);
                return r.Rm.Id;
            });
            Post("service-requests/{id:long}/documents", c => Upload(c, s.Sr(c.Customer, c.Id()).Documents).Id);
            Put("service-requests/{id:long}", c =>
            {
                var r = s.Sr(c.Customer, c.Id());
                var m = c.Body<UpdateServiceRequestRm>();
                var settings = s.Customer(c.Customer).ServiceSettings;
                if (!string.IsNullOrWhiteSpace(m.Request)) r.Rm.Request = m.Request;
                if (Pick(settings.ServiceAreas, m.ServiceAreaId, "Service area") is long sa && sa != r.Rm.ServiceArea?.Id)
                {
                    r.Rm.ServiceArea = new ServiceAreaSimpleRm { Id = sa, Name = Option(settings.ServiceAreas, sa) };
                    SrHistory(r, c, HistoryItemTypeRm.ServiceAreaChange, r.Rm.ServiceArea.Name);
                }
                if (Pick(settings.AdviceTypes, m.AdviceTypeId, "Advice type") is long at && at != r.Rm.AdviceType?.Id)
                {
                    r.Rm.AdviceType = new AdviceTypeRm { Id = at, Name = Option(settings.AdviceTypes, at) };
                    SrHistory(r, c, HistoryItemTypeRm.TypeChange, r.Rm.AdviceType.Name);
                }
                if (Pick(settings.Urgencies, m.UrgencyId, "Urgency") is long u && u != r.Rm.Urgency?.Id)
                {
                    r.Rm.Urgency = new UrgencyRm { Id = u, Name = Option(settings.Urgencies, u), Order = u };
                    SrHistory(r, c, HistoryItemTypeRm.UrgencyChange, r.Rm.Urgency.Name);
                }
                if (Pick(settings.CostCenters, m.CreatorCostCenterID, "Cost center") is long cc) r.Rm.CreatorCostCenterId = cc;
                if (m.WorkTimeActual.HasValue) r.Rm.WorkTimeActual = m.WorkTimeActual;
                return SrRm(r);
            });
            Post("service-requests/{id:long}/comments", c =>
            {
                var r = s.Sr(c.Customer, c.Id());
                var m = c.Body<AddServiceRequestCommentRm>();
                if (string.IsNullOrWhiteSpace(m.Comment)) throw Bad("Comment is required");
                SrHistory(r, c, HistoryItemTypeRm.Comment, m.Comment, !m.ShowToRequestor);
                return null;
            });
            Put("service-requests/{id:long}/phase", c =>
            {
                var r = s.Sr(c.Customer, c.Id());
                var m = c.Body<ChangeServiceRequestPhaseRm>();
                if (m.Phase == r.Rm.Phase) throw AlreadyIn("Service request", r.Rm.Id, r.Rm.Phase);
                if (m.Phase == ServiceRequestPhaseRm.Undefined) throw Bad("Phase is required");
                if (s.Customer(c.Customer).ServiceSettings.IsCommentingMandatory && m.Phase == ServiceRequestPhaseRm.Defined && string.IsNullOrWhiteSpace(m.Comment)) throw Bad("A comment is required");
                r.Rm.IsReOpen = r.Rm.Phase == ServiceRequestPhaseRm.Defined && m.Phase == ServiceRequestPhaseRm.New;
                (r.Rm.Phase, r.Rm.PhaseValue) = (m.Phase, (long)m.Phase);
                if (m.Phase == ServiceRequestPhaseRm.UnderProgress) r.Rm.RequestHandler ??= c.User.UserGuid;
                r.FinishedAt = m.Phase == ServiceRequestPhaseRm.Defined ? DateTime.UtcNow : null;
                SrHistory(r, c, HistoryItemTypeRm.PhaseChange, m.Comment);
                return SrRm(r);
            });

            // Maintenance notes
            Get("maintenance-notes/{id:long}", c =>
            {
                var n = s.Note(c.Customer, c.Id());
                n.Rm.Object = s.NameRm(n.ObjectId);
                n.Rm.DocumentCount = n.Documents.Count;
                var last = n.History.LastOrDefault(h => h.Type == MaintenanceNoteHistoryTypeRm.Comment);
                n.Rm.LastComment = last?.Value;
                n.Rm.LastCommentBy = last == null ? null : Person(s.Users.FirstOrDefault(u => FullName(u) == last.UpdatedBy)) ?? new() { FirstName = last.UpdatedBy };
                return With(n.Rm, new { History = Enumerable.Reverse(n.History), Images = Images(n.Documents) });
            });
            Get("objects/{co:long}/maintenance-note-settings", c =>
            {
                var o = s.Obj(c.Customer, c.Id("co"));
                var settings = Clone(s.Customer(c.Customer).NoteSettings);
                settings.Buildings = s.Objects.Where(x => x.ParentId == o.Id).Select(x => (CodedObjectNameRm)s.NameRm(x.Id)).ToList();
                return settings;
            });
            object NoteSummary(Call c)
            {
                var ids = ObjectScope(c);
                var list = s.MaintenanceNotes.Where(n => n.CustomerId == c.Customer && ids.Contains(n.ObjectId)).ToList();
                var finished = list.Count(n => n.Rm.Phase.Phase == (long)MaintenanceNotePhaseRm.Finished);
                return new MaintenanceNoteGraphDataRm { Finished = finished, UnderProgress = list.Count - finished };
            }
            Get("objects/{co:long}/maintenance-notes/summary", NoteSummary);
            Get("portfolios/{p:long}/maintenance-notes/summary", NoteSummary);
            Get("maintenance-notes/{id:long}/documents/{doc:long}/files/{file:long}", c => DocFile(s.Note(c.Customer, c.Id()).Documents, c));
            PhaseRm NotePhase(bool finished) => finished ? new PhaseRm { Phase = (long)MaintenanceNotePhaseRm.Finished, Name = "Finished" } : new PhaseRm { Phase = (long)MaintenanceNotePhaseRm.InProcess, Name = "In process" };
            void NoteHistory(NoteRec n, Call c, MaintenanceNoteHistoryTypeRm type, string value)
                => n.History.Add(new MaintenanceNoteHistoryRm { Id = s.NewId(), Type = type, Phase = (MaintenanceNotePhaseRm)n.Rm.Phase.Phase, Value = value, UpdatedBy = FullName(c.User), UpdatedAt = DateTime.UtcNow, IsVisibleToCreator = true });
            Post("maintenance-notes", c =>
            {
                var m = c.Body<CreateMaintenanceNoteRm>();
                if (string.IsNullOrWhiteSpace(m.Description)) throw Bad("Description is required");
                var o = s.Obj(c.Customer, m.ObjectId);
                var settings = s.Customer(c.Customer).NoteSettings;
                if (settings.IsServiceAreaRequired && m.ServiceAreaId == null) throw Bad("ServiceAreaId is required");
                // A chosen option comes as its own id with true, beside its field's id with true: it
                // stands as the field's value.
                var options = settings.Classifications.SelectMany(x => (x.Children ?? new List<ClassificationSettingRm>()).Select(o => (Field: x.Id, Option: o.Id))).ToList();
                var values = (m.SelectedClassifications ?? new List<GenericClassificationValueRm>())
                    .Select(v => options.FirstOrDefault(o => o.Option == v.Id) is var o && o.Field != Guid.Empty ? new GenericClassificationValueRm { Id = o.Field, Value = v.Id.ToString() } : v).ToList();
                values.RemoveAll(v => v.Value is true && options.Any(o => o.Field == v.Id));
                var missing = settings.Classifications.FirstOrDefault(x => x.IsRequired && !values.Any(v => v.Id == x.Id && !string.IsNullOrEmpty(v.Value?.ToString())));
                if (missing != null) throw Bad($"{missing.Name} is required");
                var instance = Guid.NewGuid();
                var n = new NoteRec { CustomerId = c.Customer, ObjectId = o.Id, RequestHandler = c.User.UserGuid, Rm = new MaintenanceNoteDetailsRm
                {
                    Id = s.NewId(), Description = m.Description, OccurenceDate = m.OccurrenceDate, Created = DateTime.UtcNow, Updated = DateTime.UtcNow,
                    CreatedBy = Person(c.User), UpdatedBy = Person(c.User), Phase = NotePhase(m.IsDone), ClassificationInstanceId = instance,
                    Classifications = values.Select(v =>
                    {
                        var setting = Find(settings.Classifications, x => x.Id == v.Id, "Classification", v.Id);
                        var text = v.Value?.ToString();
                        var option = setting.Children?.FirstOrDefault(x => x.Id.ToString() == text);
                        return new GenericClassificationRm { Id = v.Id, InstanceId = instance, Name = setting.Name, Value = option?.Name ?? text, SortProperty = setting.OrderNumber };
                    }).ToList()
                } };
                if (Pick(settings.ServiceAreas, m.ServiceAreaId, "Service area") is long sa) n.Rm.ServiceArea = new ServiceAreaSimpleRm { Id = sa, Name = Option(settings.ServiceAreas, sa) };
                if (m.IsDone) n.FinishedAt = DateTime.UtcNow;
                NoteHistory(n, c, MaintenanceNoteHistoryTypeRm.Other, m.Description);
                s.MaintenanceNotes.Add(n);
                return n.Rm.Id;
            });
            Post("maintenance-notes/{id:long}/documents", c => Upload(c, s.Note(c.Customer, c.Id()).Documents).Id);
            Put("maintenance-notes/{id:long}/phase", c =>
            {
                var n = s.Note(c.Customer, c.Id());
                var m = c.Body<ChangeMaintenanceNotePhaseRm>();
                var phase = NotePhase(m.Phase == ChangeMaintenanceNotePhaseRm.PhaseRm.Finished);
                if (phase.Phase == n.Rm.Phase.Phase) throw AlreadyIn("Maintenance note", n.Rm.Id, n.Rm.Phase.Name);
                (n.Rm.Phase, n.Rm.Updated, n.Rm.UpdatedBy) = (phase, DateTime.UtcNow, Person(c.User));
                n.FinishedAt = m.Phase == ChangeMaintenanceNotePhaseRm.PhaseRm.Finished ? DateTime.UtcNow : null;
                if (!string.IsNullOrWhiteSpace(m.Comment)) NoteHistory(n, c, MaintenanceNoteHistoryTypeRm.Comment, m.Comment);
                return null;
            });

            // Maintenance tasks and jobs
            Get("maintenance-tasks/{id:long}", c =>
            {
                var t = s.Mt(c.Customer, c.Id());
                var rm = Clone(t.Rm);
                if (long.TryParse(c.Q("objectId"), out var co)) { var ids = s.Subtree(co).ToHashSet(); rm.Jobs = rm.Jobs.Where(j => ids.Contains(j.ObjectId)).ToList(); }
                rm.Jobs.ForEach(j => j.CodedObject = s.NameRm(j.ObjectId));
                return rm;
            });
            object MtSummary(Call c)
            {
                var ids = ObjectScope(c);
                var list = s.MaintenanceTasks.Where(t => t.CustomerId == c.Customer && t.Rm.Jobs.Any(j => ids.Contains(j.ObjectId))).ToList();
                var open = list.Where(t => t.Phase != MaintenanceTaskPhaseRm.Finished).ToList();
                var late = open.Count(t => t.Rm.Task.MustDoneDate < DateTime.UtcNow);
                return new MaintenanceTaskGraphDataRm { Finished = list.Count - open.Count, Late = late, Open = open.Count - late };
            }
            Get("objects/{co:long}/maintenance-tasks/summary", MtSummary);
            Get("portfolios/{p:long}/maintenance-tasks/summary", MtSummary);
            Put("maintenance-tasks/{id:long}/phase", c =>
            {
                var t = s.Mt(c.Customer, c.Id());
                var m = c.Body<ChangeMaintenanceTaskPhaseRm>();
                var ids = m.ObjectIds?.Count > 0 ? s.Subtree(m.ObjectIds) : t.Rm.Jobs.Select(j => j.ObjectId).ToHashSet();
                var jobs = t.Rm.Jobs.Where(j => ids.Contains(j.ObjectId)).ToList();
                if (jobs.Count == 0) throw new ApiError(404, $"Maintenance task {t.Rm.Task.Id} has no job on those objects");
                var now = DateTime.UtcNow;
                switch (m.Phase)
                {
                    case MaintenanceTaskPhaseRm.InProgress:
                        if (t.Phase == MaintenanceTaskPhaseRm.InProgress) throw AlreadyIn("Maintenance task", t.Rm.Task.Id, t.Phase);
                        (t.Phase, t.Rm.Task.StartDate, t.Rm.Task.DoneDate) = (MaintenanceTaskPhaseRm.InProgress, t.Rm.Task.StartDate ?? now, null);
                        break;
                    case MaintenanceTaskPhaseRm.Finished:
                        if (t.Phase == MaintenanceTaskPhaseRm.Finished) throw AlreadyIn("Maintenance task", t.Rm.Task.Id, t.Phase);
                        // The jobs on the objects sent are done; the task is finished once all its jobs are.
                        jobs.ForEach(j => { j.StartDate ??= now; j.ServiceDone = true; j.DoneDate = now; });
                        var all = t.Rm.Jobs.All(j => j.ServiceDone);
                        (t.Phase, t.Rm.Task.StartDate, t.Rm.Task.DoneDate) = (all ? MaintenanceTaskPhaseRm.Finished : MaintenanceTaskPhaseRm.InProgress, t.Rm.Task.StartDate ?? now, all ? now : null);
                        break;
                    default: throw Bad($"Phase {m.Phase} can't be set");
                }
                return null;
            });
            Put("maintenance-jobs/{id:long}/phase", c =>
            {
                var id = c.Id();
                var t = Find(s.MaintenanceTasks, x => x.CustomerId == c.Customer && x.Rm.Jobs.Any(j => j.Id == id), "Maintenance job", id);
                var job = t.Rm.Jobs.First(j => j.Id == id);
                var done = c.Body<ChangeMaintenanceJobPhaseRm>().Phase == MaintenanceJobPhaseRm.Finished;
                if (job.ServiceDone == done) throw AlreadyIn("Maintenance job", id, done ? MaintenanceJobPhaseRm.Finished : MaintenanceJobPhaseRm.New);
                (job.ServiceDone, job.DoneDate) = (done, done ? DateTime.UtcNow : null);
                job.StartDate ??= DateTime.UtcNow;
                return null;
            });

            // Energy meters
            MeterRm MeterOut(MeterRec m)
            {
                var rm = Clone(m.Rm);
                var o = s.Obj(m.CustomerId, m.ObjectId);
                rm.CodedObject = new MeterCodedObjectRm { Id = o.Id, FullName = $"{o.Code} {o.Name}" };
                rm.LatestReadings = m.Readings.OrderByDescending(r => r.ReadingDate).ThenByDescending(r => r.Id).ToList();
                return rm;
            }
            Get("objects/{co:long}/meters", c => { var o = s.Obj(c.Customer, c.Id("co")); return s.Meters.Where(m => m.CustomerId == c.Customer && m.ObjectId == o.Id).Select(MeterOut).ToList(); });
            Get("portfolios/{p:long}/meters/oldest-reading-dates", c =>
            {
                var result = new Dictionary<long, DateTime>();
                foreach (var id in s.PortfolioObjects(s.Portfolio(c.Customer, c.Id("p"))))
                {
                    var below = s.Subtree(id).ToHashSet();
                    var meters = s.Meters.Where(m => m.CustomerId == c.Customer && below.Contains(m.ObjectId)).ToList();
                    if (meters.Count > 0) result[id] = meters.Min(m => m.Readings.Count == 0 ? DateTime.MinValue : m.Readings.Max(r => r.ReadingDate));
                }
                return result;
            });
            Post("meters/{id:long}/readings", c =>
            {
                var m = s.Meter(c.Customer, c.Id());
                var body = c.Body<CreateMeterReadingRm>();
                if (body.IsNightTimeReading != (m.Rm.TimeType == ReadingTimeTypeRm.Night)) throw Bad($"Meter {m.Rm.Id} takes {(body.IsNightTimeReading ? "no" : "only")} night-time readings");
                var date = body.ReadingDateTime == default ? DateTime.UtcNow : body.ReadingDateTime.ToUniversalTime();
                var same = m.Readings.FirstOrDefault(r => r.ReadingDate.Date == date.Date);
                if (same != null && !body.IgnoreWarnings)
                    return JsonResult(new CreateMeterReadingResultRm { WasCreated = false, Reading = same, Warning = MeterReadingWarningRm.DateOverwrite }, 409);
                var reading = same ?? new MeterReadingRm { Id = s.NewId(), MeterId = m.Rm.Id };
                (reading.ReadingDate, reading.Value, reading.UpdatedAt, reading.UpdatedBy) = (date, body.ReadingValue, DateTime.UtcNow, Person(c.User));
                if (same == null) m.Readings.Add(reading);
                return new CreateMeterReadingResultRm { WasCreated = true, Reading = reading, Warning = MeterReadingWarningRm.None };
            });
            Put("meters/{id:long}/readings/{r:long}", c =>
            {
                var m = s.Meter(c.Customer, c.Id());
                var reading = Find(m.Readings, r => r.Id == c.Id("r"), "Meter reading", c.Id("r"));
                (reading.Value, reading.UpdatedAt, reading.UpdatedBy) = (c.Body<UpdateMeterReadingRm>().ReadingValue, DateTime.UtcNow, Person(c.User));
                return reading;
            });

            // Audits
            AuditDetailsRm AuditOut(AuditRec a)
            {
                a.Rm.Auditor = a.Rm.AuditorGuid is Guid g ? Person(s.User(g)) : null;
                foreach (var group in a.Rm.AuditGroups)
                    foreach (var p in group.AuditPoints)
                    {
                        var srs = s.ServiceRequests.Where(r => r.CustomerId == a.CustomerId && r.Rm.AuditPoint?.AuditPointId == p.Id).ToList();
                        p.AuditGroup = new AuditGroupSimpleRm { Id = group.Id, Code = group.Code, Name = group.Name };
                        p.ServiceRequestCounts = new ServiceRequestCountRm { Count = srs.Count, LowestServiceRequestPhase = srs.Count == 0 ? ServiceRequestPhaseRm.Undefined : srs.Min(r => r.Rm.Phase) };
                        p.ProcedureCounts = new ProcedureCountRm { Count = s.Actions.Count(x => x.CustomerId == a.CustomerId && x.Rm.AuditPoint?.AuditPointId == p.Id) };
                        p.PictureCount = a.Pictures.TryGetValue(p.Id, out var pics) ? pics.Count : 0;
                    }
                return a.Rm;
            }
            AuditRm AuditShort(AuditRec a)
            {
                var rm = AuditOut(a);
                return new AuditRm { Id = rm.Id, Name = rm.Name, Memo = rm.Memo, StartDate = rm.StartDate, EndDate = rm.EndDate, Auditor = rm.Auditor, ServiceAreas = rm.ServiceAreas, Status = rm.Status };
            }
            void Touch(AuditPointDetailRm p, Call c) => (p.UpdatedAt, p.UpdatedBy) = (DateTime.UtcNow, Person(c.User));
            Get("objects/{co:long}/audits", c =>
            {
                var o = s.Obj(c.Customer, c.Id("co"));
                TaskStatusRm? status = c.Q("status") is string q ? (Enum.TryParse<TaskStatusRm>(q, true, out var st) ? st : throw Bad($"Bad status {q}")) : null;
                return s.Audits.Where(a => a.CustomerId == c.Customer && a.ObjectId == o.Id && (status == null || a.Rm.Status == status)).Select(AuditShort).ToList();
            });
            Get("audits/{id:long}", c => AuditOut(s.Audit(c.Customer, c.Id())));
            Get("objects/{co:long}/audit-settings", c =>
            {
                s.Obj(c.Customer, c.Id("co"));
                var customer = s.Customer(c.Customer);
                return new AuditSettingsRm { AuditTemplates = customer.AuditTemplates.Select(t => t.Template).ToList(), ServiceAreas = customer.AuditServiceAreas };
            });
            Post("audits", c =>
            {
                var m = c.Body<CreateAuditRm>();
                var o = s.Obj(c.Customer, m.ObjectId);
                var customer = s.Customer(c.Customer);
                var template = Find(customer.AuditTemplates, t => t.Template.Id == m.AuditTemplateId, "Audit template", m.AuditTemplateId);
                var auditor = s.Users.FirstOrDefault(u => u.UserGuid == m.AuditorGuid && u.Customers.Contains(c.Customer)) ?? throw Bad($"Auditor {m.AuditorGuid} is not a user of this customer");
                var period = template.Template.AuditPeriods?.FirstOrDefault(p => p.StartDate <= m.StartDate && m.StartDate <= p.EndDate);
                var groups = Clone(template.Groups);
                foreach (var g in groups)
                {
                    g.Id = s.NewId();
                    g.AuditPoints = g.AuditPoints.Select(p => { p.Id = s.NewId(); p.AnswerId = null; p.Note = null; p.IsAtObject = true; return p; }).ToList();
                }
                var a = new AuditRec { CustomerId = c.Customer, ObjectId = o.Id, Rm = new AuditDetailsRm
                {
                    Id = s.NewId(), Name = template.Template.Name, StartDate = m.StartDate, EndDate = period?.EndDate ?? m.StartDate.AddMonths(1), AuditorGuid = auditor.UserGuid, Status = TaskStatusRm.Draft,
                    ServiceAreas = (m.ServiceAreaIds ?? new List<long>()).Select(id => Find(customer.AuditServiceAreas, x => x.Id == id, "Service area", id)).ToList(), AuditGroups = groups
                } };
                s.Audits.Add(a);
                return AuditShort(a);
            });
            Put("audits/{id:long}/phase", c =>
            {
                var a = s.Audit(c.Customer, c.Id());
                var phase = int.TryParse(c.Q("phase"), out var v) && v is 1 or 2 ? v : throw Bad("phase must be 1 (in progress) or 2 (finished)");
                if (a.Rm.Phase == phase) throw AlreadyIn("Audit", a.Rm.Id, a.Rm.Status);
                (a.Rm.Phase, a.Rm.Status) = (phase, phase == 1 ? TaskStatusRm.InProgress : TaskStatusRm.Finished);
                return null;
            });
            Put("audits/{id:long}/note", c => { s.Audit(c.Customer, c.Id()).Rm.Memo = c.Body<AuditNoteRm>().Note; return null; });
            Delete("audits/{id:long}/note", c => { s.Audit(c.Customer, c.Id()).Rm.Memo = null; return null; });
            Put("audit-points/{id:long}/answer", c =>
            {
                var p = s.Point(c.Customer, c.Id()).Point;
                var answer = c.Body<SetAuditPointAnswerRm>().SelectedAnswerId;
                p.AnswerId = Find(p.Answers, x => x.Id == answer, "Answer", answer).Id;
                Touch(p, c);
                return null;
            });
            Delete("audit-points/{id:long}/answer", c => { var p = s.Point(c.Customer, c.Id()).Point; p.AnswerId = null; Touch(p, c); return null; });
            Put("audit-points/{id:long}/note", c => { var p = s.Point(c.Customer, c.Id()).Point; p.Note = c.Body<AuditPointNoteRm>().Note; Touch(p, c); return null; });
            Delete("audit-points/{id:long}/note", c => { var p = s.Point(c.Customer, c.Id()).Point; p.Note = null; Touch(p, c); return null; });
            bool Flag(Call c) => bool.TryParse(c.Q("value"), out var v) ? v : throw Bad("value must be true or false");
            Put("audit-points/{id:long}/in-use", c => { var p = s.Point(c.Customer, c.Id()).Point; p.IsAtObject = Flag(c); Touch(p, c); return null; });
            Put("audit-points/{id:long}/serious-deficiency", c => { var p = s.Point(c.Customer, c.Id()).Point; p.HasSeriousDeficiency = Flag(c); Touch(p, c); return null; });
            FileInfoRm PictureInfo(FileRec f, bool thumbnail) => new()
            {
                Id = f.Id, Name = f.Name, MimeType = f.MimeType, ContentLength = Convert.FromBase64String(f.Content).Length, FileType = DHPFileTypeRm.Image,
                Thumbnail = thumbnail ? new ThumbnailRm { Content = f.Content, MimeType = f.MimeType, ContentLength = Convert.FromBase64String(f.Content).Length } : null
            };
            List<FileRec> Pictures(AuditRec a, long point) => a.Pictures.TryGetValue(point, out var l) ? l : a.Pictures[point] = new List<FileRec>();
            Post("audits/{a:long}/points/{id:long}/pictures", c =>
            {
                var (a, _, p) = s.Point(c.Customer, c.Id());
                if (a.Rm.Id != c.Id("a")) throw new ApiError(404, $"Audit point {p.Id} is not in audit {c.Id("a")}");
                if (c.Bytes.Length == 0) throw Bad("The picture has no content");
                var name = c.Q("FileName") ?? "picture.jpg";
                var f = NewFile(s.NewId(), name, name.EndsWith(".png") ? "image/png" : "image/jpeg", c.Bytes);
                Pictures(a, p.Id).Add(f);
                Touch(p, c);
                return PictureInfo(f, !string.Equals(c.Q("ReturnThumbnail"), "false", StringComparison.OrdinalIgnoreCase));
            });
            Get("audit-points/{id:long}/pictures", c => { var (a, _, p) = s.Point(c.Customer, c.Id()); return Pictures(a, p.Id).Select(f => PictureInfo(f, true)).ToList(); });
            Get("audit-points/{id:long}/pictures/{file:long}", c => { var (a, _, p) = s.Point(c.Customer, c.Id()); return Find(Pictures(a, p.Id), f => f.Id == c.Id("file"), "Picture", c.Id("file")); });
            Delete("audit-points/{id:long}/pictures/{file:long}", c =>
            {
                var (a, _, p) = s.Point(c.Customer, c.Id());
                Pictures(a, p.Id).Remove(Find(Pictures(a, p.Id), f => f.Id == c.Id("file"), "Picture", c.Id("file")));
                Touch(p, c);
                return null;
            });
            Get("audit-points/{id:long}/tasks", c => { var p = s.Point(c.Customer, c.Id()).Point; return s.AllTasks().Where(t => t.Customer == c.Customer && t.AuditPointId == p.Id).Select(t => t.Task).ToList(); });
            Post("audit-points/{id:long}/duplicate", c =>
            {
                var (a, g, p) = s.Point(c.Customer, c.Id());
                var copy = Clone(p);
                (copy.Id, copy.AnswerId, copy.Note, copy.HasSeriousDeficiency, copy.PictureCount) = (s.NewId(), null, null, false, 0);
                Touch(copy, c);
                var points = g.AuditPoints.ToList();
                points.Insert(points.IndexOf(p) + 1, copy);
                g.AuditPoints = points;
                AuditOut(a);
                return copy;
            });

            // Long-term planning
            Get("actions/settings", c => s.Customer(c.Customer).ActionSettings);
            static bool Open(ApproverRec x) => x.Answer is ApprovingAnswerTypeRm.New or ApprovingAnswerTypeRm.NotAnswered;
            // An approver's answer is due only once no advocator's answer is; until then she waits.
            static bool Due(ActionRec a, ApproverRec x) => Open(x) && (x.Role != ApprovalRoleRm.Approver || !a.Approvers.Any(y => y.Role == ApprovalRoleRm.Advocator && Open(y)));
            // WaitingForResponse is the asking user's own: true while that user's answer is due.
            ActionDetailsRm ActionOut(ActionRec a, Call c)
            {
                a.Rm.Object = s.NameRm(a.ObjectId);
                if (a.Rm.ApprovingProcess != null) a.Rm.ApprovingProcess.WaitingForResponse = a.Approvers.Any(x => x.UserGuid == c.User.UserGuid && Due(a, x));
                return a.Rm;
            }
            Get("objects/{co:long}/actions", c =>
            {
                var ids = s.Subtree(s.Obj(c.Customer, c.Id("co")).Id).ToHashSet();
                return s.Actions.Where(a => a.CustomerId == c.Customer && ids.Contains(a.ObjectId)).Select(a => ActionOut(a, c)).ToList();
            });
            Get("actions/{id:long}", c => ActionOut(s.Action(c.Customer, c.Id()), c));
            Get("actions/{id:long}/documents", c => s.Action(c.Customer, c.Id()).Documents.Select(d => new DocumentRm
                { Id = d.Id, Name = d.Name, Modified = d.Modified, Files = d.Files.Select(f => new FileInfoRm { Id = f.Id, Name = f.Name, MimeType = f.MimeType, ContentLength = Convert.FromBase64String(f.Content).Length }).ToList() }).ToList());
            Get("actions/{id:long}/documents/{doc:long}/files/{file:long}", c => DocFile(s.Action(c.Customer, c.Id()).Documents, c));
            Get("actions/{id:long}/approvers", c => s.Action(c.Customer, c.Id()).Approvers.Select(x => new ApprovingAnswersRm
                { Person = Person(s.User(x.UserGuid)), Role = x.Role, Answer = x.Answer, Reasoning = x.Reasoning, AnsweredAt = x.AnsweredAt }).ToList());
            Get("actions/{id:long}/approving-status", c =>
            {
                var a = s.Action(c.Customer, c.Id());
                var mine = a.Approvers.FirstOrDefault(x => x.UserGuid == c.User.UserGuid);
                return new ApprovingStatusRm
                {
                    Id = a.Rm.ApprovingProcess?.Id ?? 0, CurrentRole = mine?.Role ?? ApprovalRoleRm.Creator,
                    ExcpectedAction = mine == null ? (a.Approvers.Any(Open) ? ApprovingRoleActionRm.Waiting : ApprovingRoleActionRm.Nothing)
                        : Due(a, mine) ? ApprovingRoleActionRm.UserActionNeeded : Open(mine) ? ApprovingRoleActionRm.Waiting : ApprovingRoleActionRm.Complete
                };
            });
            object CostSummary(Call c)
            {
                var ids = ObjectScope(c);
                var list = s.Actions.Where(a => a.CustomerId == c.Customer && ids.Contains(a.ObjectId)).ToList();
                int Sum(ActionPhaseRm phase) => (int)list.Where(a => a.Rm.Phase == phase).Sum(a => a.Rm.CostEstimate);
                return new LongTermPlanGraphDataRm { Currency = s.Customer(c.Customer).ActionSettings.CurrencyCode, ExecutionConsidered = Sum(ActionPhaseRm.ExecutionConsidered), ExecutionDecided = Sum(ActionPhaseRm.ExecutionDecided), UnderProgress = Sum(ActionPhaseRm.InProgress), Finished = Sum(ActionPhaseRm.Finished) };
            }
            Get("objects/{co:long}/actions/cost-summary", CostSummary);
            Get("portfolios/{p:long}/actions/cost-summary", CostSummary);
            IEnumerable<T> Flatten<T>(IEnumerable<T> items) where T : IHierarchy<T> => (items ?? new List<T>()).SelectMany(x => Flatten(x.Children).Prepend(x));
            Post("actions", c =>
            {
                var m = c.Body<CreateActionRm>();
                if (string.IsNullOrWhiteSpace(m.Name)) throw Bad("Name is required");
                var o = s.Obj(c.Customer, m.ObjectId);
                var settings = s.Customer(c.Customer).ActionSettings;
                var cls = Flatten(settings.Classes).FirstOrDefault(x => x.Id == m.ActionClassId) ?? throw Bad($"Action class {m.ActionClassId} is not allowed here");
                if (settings.IsReasonsRequired && !(m.ReasonIds?.Length > 0)) throw Bad("A reason is required");
                var account = m.AccountId is long acc ? Flatten(settings.Accounts).FirstOrDefault(x => x.Id == acc) ?? throw Bad($"Account {acc} is not allowed here") : null;
                var year = m.ScheduledForYear > 0 ? m.ScheduledForYear : DateTime.UtcNow.Year;
                var a = new ActionRec { CustomerId = c.Customer, ObjectId = o.Id, Rm = new ActionDetailsRm
                {
                    Id = s.NewId(), Type = m.ActionType == ActionTypeRm.Undefined ? ActionTypeRm.SingleAction : m.ActionType, Phase = ActionPhaseRm.ExecutionConsidered, Name = m.Name, Description = m.Description,
                    CostEstimate = m.CostEstimate, EstimatedCost = new MonetaryAmountRm { Amount = m.CostEstimate, Currency = settings.CurrencyCode },
                    StartsAt = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc), EndsAt = new DateTime(year, 12, 31, 0, 0, 0, DateTimeKind.Utc), ProcedureType = ProcedureTypeRm.Procedure,
                    Class = new ActionClassSimpleRm { Id = cls.Id, ParentId = cls.ParentId, Abbreviation = cls.Abbreviation, Name = cls.Name, IsActive = cls.IsActive },
                    Account = account == null ? null : new ActionAccountSimpleRm { Id = account.Id, ParentId = account.ParentId, Abbreviation = account.Abbreviation, Name = account.Name, IsActive = account.IsActive },
                    Reasons = (m.ReasonIds ?? new long[0]).Select(id => Flatten(settings.Reasons).FirstOrDefault(x => x.Id == id) ?? throw Bad($"Reason {id} is not allowed here"))
                        .Select(r => new ActionReasonSimpleRm { Id = r.Id, ParentId = r.ParentId, Code = r.Code, Name = r.Name, IsActive = r.IsActive }).ToList(),
                    CreatedAt = DateTime.UtcNow, CreatedBy = Person(c.User), UpdatedAt = DateTime.UtcNow, UpdatedBy = Person(c.User)
                } };
                a.Rm.Code = $"A-{a.Rm.Id}";
                if (m.AuditPointId is long ap)
                {
                    var (au, g, p) = s.Point(c.Customer, ap);
                    a.Rm.AuditPoint = new AuditPointIdentifierRm { AuditId = au.Rm.Id, AuditName = au.Rm.Name, AuditGroupId = g.Id, AuditGroupCode = g.Code, AuditPointId = p.Id, AuditPointName = p.Name };
                }
                s.Actions.Add(a);
                return Clone<ActionRm>(ActionOut(a, c));
            });
            ApproverRec Approver(ActionRec a, long processId, ApprovalRoleRm role, Call c)
            {
                if (a.Rm.ApprovingProcess?.Id != processId) throw new ApiError(404, $"Approving process {processId} was not found for action {a.Rm.Id}");
                return a.Approvers.FirstOrDefault(x => x.UserGuid == c.User.UserGuid && x.Role == role) ?? throw new ApiError(403, $"The user is not an {role.ToString().ToLowerInvariant()} of action {a.Rm.Id}");
            }
            Put("actions/{id:long}/approval", c =>
            {
                var a = s.Action(c.Customer, c.Id());
                var m = c.Body<ApprovalStateChangeRm>();
                if (m.State == ApprovalStateRm.Undefined) throw Bad("State is required");
                var me = Approver(a, m.ApprovingProcessId, ApprovalRoleRm.Approver, c);
                var answer = m.State == ApprovalStateRm.Approved ? ApprovingAnswerTypeRm.Approve : ApprovingAnswerTypeRm.Rejected;
                if (me.Answer == answer) throw AlreadyIn("Action", a.Rm.Id, a.Rm.ApprovingProcess.ApprovalState);
                (me.Answer, me.Reasoning, me.AnsweredAt) = (answer, m.Reasoning, DateTime.UtcNow);
                a.Rm.ApprovingProcess.ApprovalState = m.State == ApprovalStateRm.Approved ? ApprovalProcedureStateRm.Approved : ApprovalProcedureStateRm.Rejected;
                a.Rm.Phase = m.State == ApprovalStateRm.Approved ? ActionPhaseRm.ExecutionDecided : ActionPhaseRm.NoExecution;
                return null;
            });
            Put("actions/{id:long}/recommendation", c =>
            {
                var a = s.Action(c.Customer, c.Id());
                var m = c.Body<RecommendingStateChangeRm>();
                if (m.State == RecommendingStateRm.Undefined) throw Bad("State is required");
                var me = Approver(a, m.ApprovingProcessId, ApprovalRoleRm.Advocator, c);
                var answer = m.State == RecommendingStateRm.Recommended ? ApprovingAnswerTypeRm.Recommend : ApprovingAnswerTypeRm.NotRecommend;
                if (me.Answer == answer) throw AlreadyIn("Action", a.Rm.Id, a.Rm.ApprovingProcess.ApprovalState);
                (me.Answer, me.Reasoning, me.AnsweredAt) = (answer, m.Reasoning, DateTime.UtcNow);
                if (a.Approvers.Where(x => x.Role == ApprovalRoleRm.Advocator).All(x => x.Answer == ApprovingAnswerTypeRm.Recommend))
                    a.Rm.ApprovingProcess.ApprovalState = ApprovalProcedureStateRm.Recommended;
                return null;
            });

            api.MapFallback((HttpContext ctx) => JsonResult(new { Error = $"No route {ctx.Request.Method} {ctx.Request.Path}" }, 404));
            return app;
        }
    }
}
