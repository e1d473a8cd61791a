/*
 * Runs NotDispatcher and NotReceiver end to end against an in-process Server. The static
 * initializer starts the Server once on a free loopback port and points PUBNUB_ORIGIN at it, so
 * subscriptions read that server's feeds. Each test uses a new GUID user id, so channels from
 * earlier tests never collide. A subscription starts reading at the feed's position when it
 * subscribes, so each test subscribes before it dispatches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using NotificationsServer;
using SmartMonkey.Common;
using SmartMonkey.Common.Security;
using SmartMonkey.Messaging;
using SmartMonkey.Messaging.Not;
using Xunit;

// NotDispatcher and NotReceiver share static channels, so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartMonkey.Tests
{
    /// <summary>
    /// Runs the jobs through NotDispatcher and NotReceiver against the notifications stand-in on a
    /// free loopback port.
    /// </summary>
    public class NotTests
    {
        /// <summary>
        /// Key and Secret are shared by the Server, Props and TestOAuthProvider, so any signature
        /// made from them matches what the Server works out.
        /// </summary>
        internal static readonly string Key = "test-key";
        internal static readonly string Secret = "test-secret";
        /// <summary>
        /// StartServer runs during static initialization, before any test, so PUBNUB_ORIGIN is set
        /// before any subscription reads it.
        /// </summary>
        private static readonly string BaseUri = StartServer();
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

        [Fact]
        public void InitWithoutKeysOrALoadableProviderFails()
        {
            // A fresh channel each time: the dispatcher's and receiver's keep the keys of an
            // earlier Init.
            Dictionary<string, string> props = new Dictionary<string, string> { { "Notifications_Server_Base_Uri", "http://localhost" } };
            // With neither Consumer_Key nor a provider class, Init must fail with this exact
            // message.
            Assert.Equal("No OAuth Provider found", Assert.Throws<ApplicationException>(() => new NotChannel().Init(props)).Message);

            // A type name that does not resolve must fail the same way.
            props["OAuth_Provider"] = "SmartMonkey.Tests.NoSuchProvider";
            Assert.Equal("No OAuth Provider found", Assert.Throws<ApplicationException>(() => new NotChannel().Init(props)).Message);
        }

        [Fact]
        public void EmptyReceiversAreRefusedWithoutACall()
        {
            // None of these instances has had Init, so an empty id or an empty array must be
            // refused with false before any server settings are needed.
            Assert.False(new NotDispatcher().Dispatch("", "{}"));
            Assert.False(new NotDispatcher().Dispatch(new string[0], "{}"));
            Assert.False(new NotReceiver().Subscribe("", message => { }));
            Assert.False(new NotReceiver().Unsubscribe(""));
        }

        [Fact]
        public void ChatMessageDispatchedToASubscribedUserArrivesAsTheSameJson()
        {
            string user = NewUser();
            BlockingCollection<string> inbox = new BlockingCollection<string>();
            Assert.True(Receiver().Subscribe(user, inbox.Add));

            // Quotes, "&" and angle brackets check that the JSON survives signing, the feed and
            // deserializing unchanged; the comparison below is exact string equality.
            string json = JsonConvert.SerializeObject(new ChatMessage
            {
                ChatType = ChatType.Group,
                FromUserId = "alice",
                Message = "Pour at \"9\" & bring <plans>",
                Attachment = new FileData { FileName = "plan.pdf" },
                SendTime = DateTime.UtcNow
            });
            Assert.True(Dispatcher(Secret).Dispatch(user, json));

            Assert.Equal(json, Receive(inbox));
            Receiver().Unsubscribe(user);
        }

        [Fact]
        public void BatchReachesEachUserOnce()
        {
            string[] users = { NewUser(), NewUser(), NewUser() };
            NotReceiver receiver = Receiver();
            BlockingCollection<string>[] inboxes = users.Select(user =>
            {
                BlockingCollection<string> inbox = new BlockingCollection<string>();
                Assert.True(receiver.Subscribe(user, inbox.Add));
                return inbox;
            }).ToArray();

            string json = JsonConvert.SerializeObject(new ActivityMessage { MessageId = "m1", ProjectId = "p1", Action = 2 });
            Assert.True(Dispatcher(Secret).Dispatch(users, json));

            Assert.All(inboxes, inbox => Assert.Equal(json, Receive(inbox)));
            // Half a second of quiet after the first delivery catches a second copy in any inbox.
            Thread.Sleep(500);
            Assert.All(inboxes, inbox => Assert.Empty(inbox));
            Array.ForEach(users, user => receiver.Unsubscribe(user));
        }

        [Fact]
        public void CreateChannelOnAbsenceMakesTheChannel()
        {
            string user = NewUser();
            NotDispatcher dispatcher = Dispatcher(Secret);

            Assert.True(dispatcher.CreateChannelOnAbsence(user));
            // A second call for a channel that already exists must still report true.
            Assert.True(dispatcher.CreateChannelOnAbsence(user));
            Assert.True(dispatcher.Dispatch(user, "{}"));
        }

        [Fact]
        public void NothingArrivesAfterUnsubscribe()
        {
            string user = NewUser();
            NotReceiver receiver = Receiver();
            NotDispatcher dispatcher = Dispatcher(Secret);
            BlockingCollection<string> inbox = new BlockingCollection<string>();
            Assert.True(receiver.Subscribe(user, inbox.Add));
            Assert.True(dispatcher.Dispatch(user, "{\"n\":1}"));
            Assert.Equal("{\"n\":1}", Receive(inbox));

            Assert.True(receiver.Unsubscribe(user));
            Assert.True(dispatcher.Dispatch(user, "{\"n\":2}"));

            // Waits one second for a message sent after Unsubscribe; receiving it fails the test.
            Assert.False(inbox.TryTake(out string late, TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void CreatingAnExistingChannelReturnsItsId()
        {
            NotChannel channel = new NotChannel();
            channel.Init(Props(Secret));
            string user = NewUser();

            string id = channel.Create(user, "broadcast");

            Assert.False(string.IsNullOrEmpty(id));
            // The Server answers a repeated create with Conflict, yet the test expects the first
            // id back.
            Assert.Equal(id, channel.Create(user, "broadcast"));
        }

        [Fact]
        public void WrongSecretIsRefusedWithTheRequestInTheError()
        {
            // The Server signs with its own secret, so the signatures differ and it answers 401.
            WebException error = Assert.Throws<WebException>(() => Dispatcher("wrong-secret").Dispatch("anyone", "{}"));

            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
            Assert.Equal("POST", error.Data["Method"]);
            // The error carries the request's method and URI, whose path ends in the user id after
            // a fixed prefix.
            Assert.Equal(new Uri(BaseUri + "/notifications/v1/channel/smkanyone"), error.Data["uri"]);
        }

        [Fact]
        public void NamedProviderClassIsLoadedAndSignsTheRequests()
        {
            NotDispatcher dispatcher = new NotDispatcher();
            // No Consumer_Key is given, so signing must come from TestOAuthProvider, loaded by its
            // full name from the Program.Tests assembly.
            dispatcher.Init(new Dictionary<string, string>
            {
                { "Notifications_Server_Base_Uri", BaseUri },
                { "OAuth_Provider", typeof(TestOAuthProvider).FullName },
                { "OAuth_Provider_Dll", "Program.Tests" }
            });

            Assert.True(dispatcher.CreateChannelOnAbsence(NewUser()));
        }

        private static string StartServer()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped so the Server's listener
            // can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string baseUri = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end in "/", hence the added slash.
            new Server(baseUri + "/", Key, Secret).Start();
            Environment.SetEnvironmentVariable("PUBNUB_ORIGIN", baseUri);
            return baseUri;
        }

        private static Dictionary<string, string> Props(string secret)
        {
            return new Dictionary<string, string>
            {
                { "Notifications_Server_Base_Uri", BaseUri },
                { "Consumer_Key", Key },
                { "Consumer_Secret", secret }
            };
        }

        private static NotDispatcher Dispatcher(string secret)
        {
            NotDispatcher dispatcher = new NotDispatcher();
            dispatcher.Init(Props(secret));
            return dispatcher;
        }

        private static NotReceiver Receiver()
        {
            NotReceiver receiver = new NotReceiver();
            receiver.Init(Props(Secret));
            return receiver;
        }

        private static string NewUser()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static string Receive(BlockingCollection<string> inbox)
        {
            string message;
            // Waits up to Patience for a message and fails the test instead of hanging when none
            // comes.
            Assert.True(inbox.TryTake(out message, Patience));
            return message;
        }
    }

    /// <summary>
    /// A caller's own provider class, named in OAuth_Provider.
    /// </summary>
    public class TestOAuthProvider : IOAuthProvider
    {
        public string GenerateOAuthHeader(Uri uri, string method)
        {
            // Signs with the shared key and secret, so the Server accepts requests made through
            // this class.
            return new OAuth1Provider(NotTests.Key, NotTests.Secret).GenerateOAuthHeader(uri, method);
        }
    }
}
