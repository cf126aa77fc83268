/*
 * Plain request and response shapes for comment calls on a file or folder: send, reply, delete and
 * mark as read. The JSON-backed responses add no members to their base types.
 */
using Newtonsoft.Json.Linq;

namespace Libms2
{
    public class SendCommentRequest
    {
        public string Id { get; set; }
        public string Message { get; set; }
        public bool IsFolder { get; set; }
    }

    public class SendCommentResponse : JsonResponse
    {

    }

    public class DeleteCommentRequest
    {
        public string MsgId { get; set; }
    }

    public class DeleteCommentResponse : JsonResponse2
    {

    }

    public class NotifyCommentReadRequest
    {
        public string Id { get; set; }
        public string MsgId { get; set; }
        public bool IsFolder { get; set; }
    }

    /// <summary>
    /// Holds the raw JToken instead of deriving from JsonResponse like the other responses here.
    /// </summary>
    public class NotifyCommentReadResponse
    {
        public JToken Jt { get; set; }
    }

    public class SendReplyCommentRequest
    {
        public string Id { get; set; } 
        public bool IsFolder { get; set; } 
        public string Message { get; set; } 
        public string ParentId { get; set; }

        /// <summary>
        /// Optional fields of a reply; nothing in this class sets or checks them.
        /// </summary>
        public string Snap { get; set; }
        public string Annotation { get; set; }
    }

    public class SendReplyCommentResponse : JsonResponse
    {
    }

}
