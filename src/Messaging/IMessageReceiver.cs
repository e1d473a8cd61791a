using System;

namespace SmartMonkey.Messaging
{
    /// <summary>
    /// Delivers the messages sent to a user's channel.
    /// </summary>
    public interface IMessageReceiver
    {
        bool Subscribe(string userId, Action<string> OnMessage);

        bool Unsubscribe(string userId);
    }
}
