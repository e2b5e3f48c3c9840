/*
 * Turns a failed audit-related operation into a UserNotification. Its title is the coded object's
 * name, and its message is a localized text filled with the audit name or a path to the audit
 * point. Each operation type picks a resource key. A shared lookup then chains three reads: the
 * coded object from the local repository, the audit from the cached audit lists, and the audit's
 * detail data from the audit cache. OperationService consumes the resulting observables and shows
 * any non-null notification they emit.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using System.Reactive.Linq;
using Caltevia.Manager.Mobile.Cache;
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.OperationsNew;
using LAP = Caltevia.Manager.Mobile.OperationsNew.LAP;

namespace Caltevia.Manager.Mobile.Services
{
    public class UserNotificationProvider : IUserNotificationProvider
    {
        readonly LocalRepository _localRepository;
        readonly IGMCache _cache;
        readonly Resources _resources;

        public UserNotificationProvider(
            LocalRepository localRepository,
            IGMCache cache, 
            Resources resources)
        {
            _localRepository = localRepository;
            _cache = cache;
            _resources = resources;
        }

        /// <summary>
        /// Picks the overload for the operation's runtime type; any other operation type gets a
        /// null reference rather than an observable.
        /// </summary>
        public IObservable<UserNotification> CreateUserNotification(IOperation op)
        {
            if (op is LAP.AddAuditPointPicture) { return CreateNotification(op as LAP.AddAuditPointPicture); }
            else if (op is LAP.DeleteAuditPointPicture) { return CreateNotification(op as LAP.DeleteAuditPointPicture); }
            else if (op is LAP.SetAuditNote) { return CreateNotification(op as LAP.SetAuditNote); }
            else if (op is LAP.SetAuditPointAnswer) { return CreateNotification(op as LAP.SetAuditPointAnswer); }
            else if (op is LAP.SetAuditPointHasSeriousDeficiency) { return CreateNotification(op as LAP.SetAuditPointHasSeriousDeficiency); }
            else if (op is LAP.SetAuditPointIsInUse) { return CreateNotification(op as LAP.SetAuditPointIsInUse); }
            else if (op is LAP.SetAuditPointNote) { return CreateNotification(op as LAP.SetAuditPointNote); }
            else if (op is LAP.SetAuditStatus) { return CreateNotification(op as LAP.SetAuditStatus); }

            return null;
        }

        /// <summary>
        /// Builds one AuditNotificationData and fills it in three stages: the first coded object
        /// for the customer and id, then the audit with auditId from the cached audit collection,
        /// then the audit's detail data. Switch keeps only the latest inner lookup, so if an
        /// earlier stage emits again, the later stage still running for the previous value is
        /// dropped.
        /// </summary>
        IObservable<AuditNotificationData> GetAuditNotificationData(Guid customerId, long codedObjectId, long auditId)
        {
            return _localRepository.FindFirstCodedObject(customerId, codedObjectId).ToObservable()
                                   .Select(codedObject => new AuditNotificationData { CodedObject = codedObject })
                                   .Select(nd => _localRepository.GetAuditsFromCache(codedObjectId, customerId, null).ToObservable().Select((AuditCollection auditCollection) =>
                                   {
                                       // The same instance is mutated and passed on rather than
                                       // copied, so every stage writes into one object.
                                       nd.Audit = auditCollection.FindAudit(auditId);
                                       return nd;
                                   }))
                                   .Switch()
                                   .Select((nd) => _cache.AuditCache.GetAuditOrDefault(customerId, auditId).Select(auditData => 
                                   {
                                       nd.AuditData = auditData;
                                       return nd; 
                                   }))
                                   .Switch();
        }
                       

        /// <summary>
        /// Mutable carrier that accumulates the three lookups of GetAuditNotificationData.
        /// </summary>
        class AuditNotificationData
        {
            public CodedObject CodedObject { get; set; }
            public Audit Audit { get; set; }
            public AuditData AuditData { get; set; }
        }

        /// <summary>
        /// Finds the first group that contains the point, then the point inside it, and joins codes
        /// and names from point up to audit; e.g. point 1.2 Doors in group 1 Exterior of audit
        /// Annual gives "1.2 Doors/1 Exterior/Annual". Any missing piece returns null.
        /// </summary>
        string CreateAuditPointPath(Audit audit, AuditData auditData, long auditPointId)
        {
            // The == true turns the nullable result of Any on a null Points list into false.
            var auditGroup = auditData?.Groups?.FirstOrDefault((group) => group.Points?.Any((point) => point.Id == auditPointId) == true);
            var auditPoint = auditGroup?.Points?.FirstOrDefault(p => p.Id == auditPointId);

            if (audit != null && auditData != null && auditGroup != null && auditPoint != null)
            {
                return auditPoint.Code + " " + auditPoint.Name + "/" + auditGroup.Code + " " + auditGroup.Name + "/" + audit.Name;
            }

            return null;
        }

        /// <summary>
        /// Formats the resource text with the audit name as its first argument; string.Format
        /// renders a null name as an empty string, so a missing audit still yields a message.
        /// </summary>
        IObservable<UserNotification> CreateNotificationForAudit(Guid customerId, long codedObjectId, long auditId, string resourceKey)
        {
            return GetAuditNotificationData(customerId, codedObjectId, auditId).Select((nd) =>
            {
                var notificationMessage = string.Format(_resources.GetText(resourceKey), nd.Audit?.Name);

                return new UserNotification
                {
                    Title = nd.CodedObject?.Name,
                    Message = notificationMessage,

                    SourceObjectType = SourceObjectType.Audit,
                    IconType = TaskType.Audit,

                    CustomerId = customerId,
                    CodedObjectId = codedObjectId,
                    SourceObjectId = auditId                
                };
            });
        }

        /// <summary>
        /// Same as the audit variant, but the argument is the point path, and the notification
        /// targets the audit point with the audit as its owner.
        /// </summary>
        IObservable<UserNotification> CreateNotificationForAuditPoint(Guid customerId, long codedObjectId, long auditId, long auditPointId, string resourceKey)
        {
            return GetAuditNotificationData(customerId, codedObjectId, auditId).Select((nd) =>
            {
                var paginationPath = CreateAuditPointPath(nd.Audit, nd.AuditData, auditPointId);
                var notificationMessage = string.Format(_resources.GetText(resourceKey), paginationPath);

                return new UserNotification
                {
                    Title = nd.CodedObject?.Name,
                    Message = notificationMessage,

                    SourceObjectType = SourceObjectType.AuditPoint,
                    IconType = TaskType.Audit,

                    CustomerId = customerId,
                    CodedObjectId = codedObjectId,
                    SourceObjectId = auditPointId,
                    SourceObjectOwnerId = auditId
                };
            });
        }

        /// <summary>
        /// The thin overloads below differ only in the resource key they pass; keys are resolved
        /// through Resources at formatting time.
        /// </summary>
        IObservable<UserNotification> CreateNotification(LAP.AddAuditPointPicture op)
        {
            return CreateNotificationForAuditPoint(op.CustomerId, op.CodedObjectId, op.AuditId, op.AuditPointId, "Notification_AddAuditPointPictureFailed");
        }

        IObservable<UserNotification> CreateNotification(LAP.DeleteAuditPointPicture op)
        {
            return CreateNotificationForAuditPoint(op.CustomerId, op.CodedObjectId, op.AuditId, op.AuditPointId, "Notification_DeleteAuditPointPictureFailed");
        }

        IObservable<UserNotification> CreateNotification(LAP.SetAuditNote op)
        {
            return CreateNotificationForAudit(op.CustomerId, op.CodedObjectId, op.AuditId, "Notification_SetAuditNoteFailed");
        }

        /// <summary>
        /// Builds its own message because it needs two arguments, the point path and, when an
        /// answer was set, that answer's grade; this operation carries the customer as
        /// CustomerGuid.
        /// </summary>
        IObservable<UserNotification> CreateNotification(LAP.SetAuditPointAnswer op)
        {
            return GetAuditNotificationData(op.CustomerGuid, op.CodedObjectId, op.AuditId).Select((nd) =>
            {
                var paginationPath = CreateAuditPointPath(nd.Audit, nd.AuditData, op.AuditPointId);
                // Turns an empty path into null; a non-empty one passes through unchanged.
                paginationPath = string.IsNullOrEmpty(paginationPath) ? null : $"{paginationPath}";

                var auditPoint = nd.AuditData?.FindPoint(op.AuditPointId);
                // A null AnswerId skips the lookup; an id not among the point's answers leaves
                // answer null.
                var answer = op.AnswerId == null ? null : auditPoint?.Answers?.FirstOrDefault(x => x.Id == op.AnswerId);

                string notificationMessage = null;

                // A null AnswerId means the answer was cleared, which uses a one-argument text.
                if (op.AnswerId != null)
                {
                    // E.g. grade 3 gives "(3) " with a trailing space; an unknown answer passes
                    // null, which formats as empty.
                    var resourceKeyword = answer == null ? null : $"({answer.Grade}) ";
                    notificationMessage = string.Format(_resources.GetText("Notification_SetAuditPointAnswerFailed"), paginationPath, resourceKeyword);
                }
                else
                {
                    notificationMessage = string.Format(_resources.GetText("Notification_ClearAuditPointAnswerFailed"), paginationPath);
                }

                return new UserNotification
                {
                    Title = nd.CodedObject?.Name,
                    Message = notificationMessage,

                    SourceObjectType = SourceObjectType.AuditPoint,
                    IconType = TaskType.Audit,

                    CustomerId = op.CustomerGuid,
                    CodedObjectId = op.CodedObjectId,
                    SourceObjectId = op.AuditPointId,
                    SourceObjectOwnerId = op.AuditId
                };
            });
        }

        /// <summary>
        /// The key follows the value the operation tried to set.
        /// </summary>
        IObservable<UserNotification> CreateNotification(LAP.SetAuditPointHasSeriousDeficiency op)
        {
            var resourceKey = op.HasDeficiency ? "Notification_SetAuditPointHasSeriousDeficiencyToTrueFailed" : 
                                                 "Notification_SetAuditPointHasSeriousDeficiencyToFalseFailed";
            return CreateNotificationForAuditPoint(op.CustomerId, op.CodedObjectId, op.AuditId, op.AuditPointId, resourceKey);
        }

        IObservable<UserNotification> CreateNotification(LAP.SetAuditPointIsInUse op)
        {
            // IsInUse true maps to the NotInUse-to-false text, since being in use means not-in-use
            // was set to false.
            var resourceKey = op.IsInUse ? "Notification_SetAuditPointIsNotInUseToFalseFailed" :
                                                 "Notification_SetAuditPointIsNotInUseToTrueFailed";
            return CreateNotificationForAuditPoint(op.CustomerId, op.CodedObjectId, op.AuditId, op.AuditPointId, resourceKey);
        }

        IObservable<UserNotification> CreateNotification(LAP.SetAuditPointNote op)
        {
            return CreateNotificationForAuditPoint(op.CustomerId, op.CodedObjectId, op.AuditId, op.AuditPointId, "Notification_SetAuditPointNoteFailed");
        }

        IObservable<UserNotification> CreateNotification(LAP.SetAuditStatus op)
        {
            // Only InProgress and Finished have texts; any other status emits a single null, which
            // OperationService skips.
            var resourceKey = op.Status == Model.TaskStatus.InProgress ? "Notification_SetAuditStatusInProgressFailed" : 
                              op.Status == Model.TaskStatus.Finished ? "Notification_SetAuditStatusFinishedFailed" : null;

            if (resourceKey == null)
            {
                return Observable.Return<UserNotification>(null);
            }

            return CreateNotificationForAudit(op.CustomerId, op.CodedObjectId, op.AuditId, resourceKey);
        }
    }
}
