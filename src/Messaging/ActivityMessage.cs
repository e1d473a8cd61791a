/*
 * Plain payload for a project or file activity, with an integer action code and an optional send
 * time.
 */
using System;

namespace SmartMonkey.Messaging
{
    public class ActivityMessage
    {
        public string MessageId { get; set; }
        public string ProjectId { get; set; }
        public string FileId { get; set; }
        public int Action { get; set; }
        public DateTime? SendTime { get; set; }
    }
}
