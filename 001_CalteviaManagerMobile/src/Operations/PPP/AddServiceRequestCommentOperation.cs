/*
 * Adds a comment to a service request on the server and mirrors it into the cached service
 * request. Online, the API call comes first, and the local copy is updated only if the request is
 * cached. Offline, the comment is added to the cached request at once. A
 * DelayedServiceRequestCommentInsertion is then returned; it sends the comment later, classifies
 * failures as retryable or fatal, and can remove the local comment again on rollback.
 */
using Caltevia.Manager.Mobile.Localization;
using Caltevia.Manager.Mobile.Model;
using Caltevia.Manager.Mobile.ServerIntegration;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Caltevia.Manager.Mobile.Operations.PPP
{
    [OnlineActionMessage("ServiceRequest_Comment_Added", false)]
    public class AddServiceRequestCommentOperation : Operation
    {
        private readonly long serviceRequestId;
        private readonly long codedObjectId;
        private readonly Guid customerId;
        private readonly string newComment;
        private readonly bool commentVisibleToAuthor;
        /// <summary>
        /// Supplies the display name written as the author of each locally created comment.
        /// </summary>
        private readonly ICurrentUserProvider currentUserProvider;

        public AddServiceRequestCommentOperation(long serviceRequestId, long codedObjectId, Guid customerId, string newComment, bool commentVisibleToAuthor, ICurrentUserProvider currentUserProvider)
        {
            this.serviceRequestId = serviceRequestId;
            this.codedObjectId = codedObjectId;
            this.customerId = customerId;
            this.newComment = newComment;
            this.commentVisibleToAuthor = commentVisibleToAuthor;
            this.currentUserProvider = currentUserProvider;
        }

        public override async Task ExecuteOnline(ObjectCache cache, GMApiClient api)
        {
            await api.AddServiceRequestComment(serviceRequestId, customerId, newComment, commentVisibleToAuthor);
            // There is not a need for a task to exist in order to add a Comment, and adding a Comment requires the SR to be deep loaded to begin with,
            // provided that the cache has been correctly updated. Therefore we are not checking existence which would cause the thread to hang.
            var cacheKey = cache.CreateKeyForServiceRequest(codedObjectId, customerId, serviceRequestId);
            var sr = await cache.GetObjectOrDefault<ServiceRequest>(cacheKey);
            if (sr != null)
            {
                // The server call has already succeeded at this point, so this only brings the
                // cached copy in line with it.
                var newCommentLocal = new Comment
                {
                    Text = newComment,
                    WrittenAt = DateTime.Now,
                    Author = currentUserProvider.DisplayName
                };
                sr.Comments.Add(newCommentLocal);
                await cache.InsertObject(cacheKey, sr);
            }
        }

        public override async Task<DelayedOnlineAction> ExecuteOffline(ObjectCache cache)
        {
            var cacheKey = cache.CreateKeyForServiceRequest(codedObjectId, customerId, serviceRequestId);
            // Unlike the online path, a missing cached request throws
            // UnableToExecuteOfflineException here before anything is written.
            var sr = await cache.GetObject<ServiceRequest>(cacheKey);
            if (sr == null)
            {
                throw new UnableToExecuteOfflineException();
            }
            var newCommentLocal = new Comment
            {
                Text = newComment,
                WrittenAt = DateTime.Now,
                Author = currentUserProvider.DisplayName
            };
            sr.Comments.Add(newCommentLocal);
            await cache.InsertObject(cacheKey, sr);
            // The same Comment instance goes to the delayed action, so rollback can find the local
            // copy by author, text and timestamp.
            return new DelayedServiceRequestCommentInsertion(serviceRequestId, codedObjectId, customerId, newCommentLocal, commentVisibleToAuthor);
        }

        public class DelayedServiceRequestCommentInsertion : DelayedOnlineAction
        {
            public long ServiceRequestId { get; set; }
            public long CodedObjectId { get; set; }
            public Guid CustomerId { get; set; }
            public Comment NewComment { get; set; }
            public bool CommentVisibleToAuthor { get; set; }

            public DelayedServiceRequestCommentInsertion(long serviceRequestId, long codedObjectId, Guid customerId, Comment newComment, bool commentVisibleToAuthor)
            {
                ServiceRequestId = serviceRequestId;
                CodedObjectId = codedObjectId;
                CustomerId = customerId;
                NewComment = newComment;
                CommentVisibleToAuthor = commentVisibleToAuthor;
            }

            public override async Task<DelayedOnlineActionResult> ConnectionResumedAction(ObjectCache cache, GMApiClient api)
            {
                try
                {
                    // Only the text and visibility flag are sent. The author and timestamp stored
                    // on the local comment are not part of the request.
                    await api.AddServiceRequestComment(ServiceRequestId, CustomerId, NewComment.Text, CommentVisibleToAuthor);

                    return Success();
                }
                catch (GMApiException e)
                {
                    // Retryable API errors are reported as retryable. Non-retryable ones become a
                    // fatal error whose notification uses the localized failure text, formatted
                    // with the service request id and then the coded object id.
                    return e.IsRetryable ? RetryableError(e) :
                        FatalError(
                            (notif, r) => {
                                notif.Message = string.Format(r.GetText("ServiceRequest_Offline_AddCommentFailed"), ServiceRequestId, CodedObjectId);
                                notif.CodedObjectId = CodedObjectId;
                                notif.CustomerId = CustomerId;
                                notif.SourceObjectId = ServiceRequestId;
                                notif.SourceObjectType = SourceObjectType.Task;
                                notif.IconType = TaskType.ServiceRequest;
                            },
                            e
                        );
                }
                catch (Exception e)
                {
                    // Any exception that is not a GMApiException is treated as fatal, with the
                    // same notification as a non-retryable API error.
                    return FatalError(
                        (notif, r) => {
                            notif.Message = string.Format(r.GetText("ServiceRequest_Offline_AddCommentFailed"), ServiceRequestId, CodedObjectId);
                            notif.CodedObjectId = CodedObjectId;
                            notif.CustomerId = CustomerId;
                            notif.SourceObjectId = ServiceRequestId;
                            notif.SourceObjectType = SourceObjectType.Task;
                            notif.IconType = TaskType.ServiceRequest;
                        },
                        e
                    );
                }
            }

            public override async Task RollbackOfflineAction(ObjectCache cache)
            {
                var cacheKey = cache.CreateKeyForServiceRequest(CodedObjectId, CustomerId, ServiceRequestId);

                // If the service request is no longer cached, there is nothing to roll back.
                var sr = await cache.GetObjectOrDefault<ServiceRequest>(cacheKey);
                if (sr == null)
                {
                    return;
                }
                // Matches the first comment equal on author, text and WrittenAt, the values
                // carried over from the instance added offline.
                var comment = sr.Comments.FirstOrDefault(c =>
                    c.Author == NewComment.Author &&
                    c.Text == NewComment.Text &&
                    c.WrittenAt == NewComment.WrittenAt
                );
                // Previous code can possibly remove wrong objects, if there are comments with same text, author and datetime.
                sr.Comments.Remove(comment);
                await cache.InsertObject(cacheKey, sr);
            }
        }
    }

}
