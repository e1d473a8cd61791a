/*
 * Pushes JSON messages to users' notification channels through one static NotChannel shared by
 * every NotDispatcher instance, so Init on any instance configures it for all of them. A null or
 * empty receiver id or array returns false without sending a request. CreateChannelOnAbsence
 * reports whether the user's broadcast channel exists or could be created.
 */
using System.Collections.Generic;

namespace SmartMonkey.Messaging.Not
{
    public class NotDispatcher : IMessageDispatcher
    {
        private static readonly NotChannel channel = new NotChannel();

        public void Init(Dictionary<string, string> props)
        {
            channel.Init(props);
        }

        #region IMessageDispatcher Members
        public bool Dispatch(string receiverId, string jsonMsg)
        {
            if(string.IsNullOrEmpty(receiverId)) return false;
            return channel.PushMessage(receiverId, jsonMsg);
        }

        public bool Dispatch(string[] receiverIds, string jsonMsg)
        {
            if(receiverIds == null || receiverIds.Length == 0) return false;
            return channel.PushMessage(receiverIds, jsonMsg);
        }

        public bool CreateChannelOnAbsence(string userId)
        {
            return !string.IsNullOrEmpty(channel.GetOrCreate(userId, "broadcast"));
        }
        #endregion
    }
}
