/*
 * Plain chat payload: sender id and name, chat type, project, text, an optional FileData
 * attachment and a nullable send time.
 */
using System;
using SmartMonkey.Common;

namespace SmartMonkey.Messaging
{
    public class ChatMessage
    {
        public string MessageId { get; set; }
        public ChatType ChatType { get; set; }
        public string FromUserId { get; set; }
        public string FromUserName { get; set; }
        public string ProjectId { get; set; }
        public string Message { get; set; }
        public FileData Attachment { get; set; }
        public DateTime? SendTime { get; set; }
    }
}
