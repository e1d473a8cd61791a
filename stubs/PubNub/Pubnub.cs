// Stand-in for PubNub's C# client, which no package registry serves here: only the members that
// NotChannel calls. A subscription reads the channel's delivery feed that the notifications
// stand-in serves at the base URL in the setting PUBNUB_ORIGIN. The keys go unused.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace PubNubMessaging.Core
{
    public class Pubnub
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Held process-wide by channel, since callers make a new client for every call.
        /// </summary>
        private static readonly ConcurrentDictionary<string, CancellationTokenSource> Subscriptions = new ConcurrentDictionary<string, CancellationTokenSource>();

        public Pubnub(string publishKey, string subscribeKey, string secretKey, string cipherKey, bool sslOn)
        {
        }

        /// <summary>
        /// Learns the feed's current position before it returns, then hands each later message to
        /// userCallback, in order, from a background thread.
        /// </summary>
        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            string feed = Environment.GetEnvironmentVariable("PUBNUB_ORIGIN").TrimEnd('/') + "/subscribe/" + Uri.EscapeDataString(channel) + "/";
            long since = Read(feed + "-1", CancellationToken.None)["next"].Value<long>();
            CancellationTokenSource cancel = new CancellationTokenSource();
            Subscriptions.AddOrUpdate(channel, cancel, (name, old) => { old.Cancel(); return cancel; });
            connectCallback((T)(object)("Connected to " + channel));

            Thread reader = new Thread(() =>
            {
                while (!cancel.IsCancellationRequested)
                {
                    try
                    {
                        JObject answer = Read(feed + since, cancel.Token);
                        since = answer["next"].Value<long>();
                        foreach (JToken message in answer["messages"])
                        {
                            if (cancel.IsCancellationRequested)
                            {
                                return;
                            }
                            userCallback(message.ToObject<T>());
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!cancel.IsCancellationRequested)
                        {
                            errorCallback(new PubnubClientError { Message = ex.Message });
                            cancel.Token.WaitHandle.WaitOne(1000);
                        }
                    }
                }
            });
            reader.IsBackground = true;
            reader.Start();
        }

        public void Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            CancellationTokenSource cancel;
            if (Subscriptions.TryRemove(channel, out cancel))
            {
                cancel.Cancel();
            }
            disconnectCallback((T)(object)("Disconnected from " + channel));
        }

        private static JObject Read(string url, CancellationToken token)
        {
            return JObject.Parse(Http.GetStringAsync(url, token).GetAwaiter().GetResult());
        }
    }

    public class PubnubClientError
    {
        public string Message { get; set; }
    }
}
