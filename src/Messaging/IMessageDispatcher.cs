namespace SmartMonkey.Messaging
{
    /// <summary>
    /// Sends JSON messages to users' channels.
    /// </summary>
    public interface IMessageDispatcher
    {
        bool Dispatch(string receiverId, string jsonMsg);

        bool Dispatch(string[] receiverIds, string jsonMsg);

        bool CreateChannelOnAbsence(string userId);
    }
}
