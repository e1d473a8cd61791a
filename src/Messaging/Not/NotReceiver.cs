/*
 * Subscribes users to their broadcast channels through a static NotChannel. That channel is shared
 * by all NotReceiver instances but separate from NotDispatcher's, so it needs its own Init.
 * Subscribe and Unsubscribe both resolve the id with GetOrCreate first, so even unsubscribing
 * creates a missing channel. A null or empty user id returns false.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PubNubMessaging.Core;
using SmartMonkey.Common.Security;

namespace SmartMonkey.Messaging.Not
{
    public class NotReceiver : IMessageReceiver
    {
        private static readonly NotChannel channel = new NotChannel();

        public void Init(Dictionary<string, string> props)
        {
            channel.Init(props);
        }

        #region IMessageReceiver Members
        public bool Subscribe(string userId, Action<string> OnMessage)
        {
            if(string.IsNullOrEmpty(userId)) return false;

            string channelId = channel.GetOrCreate(userId, "broadcast");
            return !string.IsNullOrEmpty(channelId) && channel.Subscribe(channelId, OnMessage);
        }

        public bool Unsubscribe(string userId)
        {
            if(string.IsNullOrEmpty(userId)) return false;

            string channelId = channel.GetOrCreate(userId, "broadcast");
            return !string.IsNullOrEmpty(channelId) && channel.Unsubscribe(channelId);
        }
        #endregion
    }
}
