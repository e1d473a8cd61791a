/*
 * Runs one chat round trip from the command line: the first three arguments become the settings
 * shared by a dispatcher and a receiver, the fourth is the chat text and the rest are user ids.
 * Each user gets a channel and a subscription whose callback prints what arrives and counts it
 * down. Then a chat message goes to the first user and an activity message to every user, and
 * after all arrive or ten seconds pass, each subscription is dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using SmartMonkey.Common;
using SmartMonkey.Messaging;
using SmartMonkey.Messaging.Not;

namespace Chat
{
    /// <summary>
    /// A caller's part: Chat &lt;service base URI&gt; &lt;consumerKey&gt; &lt;consumerSecret&gt; &lt;text&gt; &lt;userId&gt;...
    /// sends a chat message to the first user and an activity message to all of them, and prints
    /// what each user receives. PUBNUB_ORIGIN names the feed that the receivers read.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Dictionary<string, string> props = new Dictionary<string, string>
            {
                { "Notifications_Server_Base_Uri", args[0] },
                { "Consumer_Key", args[1] },
                { "Consumer_Secret", args[2] }
            };
            // Everything from the fifth argument on is a user id, and users[0] below needs at
            // least one of them.
            string[] users = args.Skip(4).ToArray();
            NotDispatcher dispatcher = new NotDispatcher();
            dispatcher.Init(props);
            NotReceiver receiver = new NotReceiver();
            receiver.Init(props);

            // Expects one activity per user plus the single chat: with users a and b the count
            // starts at 3.
            CountdownEvent arrived = new CountdownEvent(users.Length + 1);
            foreach (string user in users)
            {
                Console.WriteLine("CreateChannelOnAbsence({0}): {1}", user, dispatcher.CreateChannelOnAbsence(user));
                Console.WriteLine("Subscribe({0}): {1}", user, receiver.Subscribe(user, message =>
                {
                    Console.WriteLine("{0} received: {1}", user, message);
                    arrived.Signal();
                }));
            }

            ChatMessage chat = new ChatMessage { MessageId = Guid.NewGuid().ToString(), ChatType = ChatType.Individual, Message = args[3], SendTime = DateTime.UtcNow };
            Console.WriteLine("Dispatch({0}): {1}", users[0], dispatcher.Dispatch(users[0], JsonConvert.SerializeObject(chat)));
            ActivityMessage activity = new ActivityMessage { MessageId = Guid.NewGuid().ToString(), SendTime = DateTime.UtcNow };
            Console.WriteLine("Dispatch({0}): {1}", string.Join(",", users), dispatcher.Dispatch(users, JsonConvert.SerializeObject(activity)));

            // The result of Wait is not checked, so after ten seconds the program unsubscribes
            // whatever has arrived by then.
            arrived.Wait(TimeSpan.FromSeconds(10));
            foreach (string user in users)
            {
                Console.WriteLine("Unsubscribe({0}): {1}", user, receiver.Unsubscribe(user));
            }
        }
    }
}
