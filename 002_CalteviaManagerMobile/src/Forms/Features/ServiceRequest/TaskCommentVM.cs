/*
 * Carries one task comment as plain strings: author, timestamp text and body.
 */
namespace Caltevia.Manager.Mobile.Forms.Features.ServiceRequest
{
    public class TaskCommentVM
    {
        public string CommentedBy { get; set; }

        public string CommentedAt { get; set; }

        public string CommentText { get; set; }
    }
}
