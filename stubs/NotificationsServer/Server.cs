// Stand-in for the notifications web service and for the PubNub network that relays its
// messages: channels and their delivery feeds are kept in memory, every channel request must carry
// a two-legged OAuth 1.0 HMAC-SHA1 signature made with this server's key and secret, and
// GET /subscribe/<channelId>/<since> serves the feed that the PubNub client stand-in reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace NotificationsServer
{
    public class Server
    {
        private static readonly string ChannelPath = "/notifications/v1/channel";
        private static readonly string SubscribePath = "/subscribe/";
        private static readonly TimeSpan FeedWait = TimeSpan.FromSeconds(20);

        private readonly HttpListener listener = new HttpListener();
        private readonly string consumerKey;
        private readonly string consumerSecret;
        private readonly Dictionary<string, string> channelIds = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> feeds = new Dictionary<string, List<string>>();

        /// <summary>
        /// Usage: NotificationsServer &lt;listen prefix&gt; &lt;consumerKey&gt; &lt;consumerSecret&gt;; runs
        /// until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            new Server(args[0], args[1], args[2]).Start();
            Console.WriteLine("Listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(string prefix, string consumerKey, string consumerSecret)
        {
            listener.Prefixes.Add(prefix);
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        /// <summary>
        /// Listens on a background thread and answers each request on a thread of its own, since
        /// feed requests wait for messages.
        /// </summary>
        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    new Thread(() => Handle(context)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                (HttpStatusCode status, object body) = Route(context.Request);
                byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body ?? new { error = status.ToString() }));
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The caller has gone, or asked for a feed position that is not a number.
                context.Response.Abort();
            }
        }

        private (HttpStatusCode, object) Route(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (path.StartsWith(SubscribePath) && request.HttpMethod == "GET")
            {
                string[] parts = path.Substring(SubscribePath.Length).Split('/');
                return ReadFeed(Uri.UnescapeDataString(parts[0]), long.Parse(parts[1]));
            }
            if (!path.StartsWith(ChannelPath))
            {
                return (HttpStatusCode.NotFound, null);
            }
            if (!Authorized(request))
            {
                return (HttpStatusCode.Unauthorized, null);
            }
            string name = Uri.UnescapeDataString(path.Substring(ChannelPath.Length).TrimStart('/'));
            return request.HttpMethod == "GET" ? GetChannel(name) : name == "" ? CreateChannel(request) : Publish(name, request);
        }

        private (HttpStatusCode, object) CreateChannel(HttpListenerRequest request)
        {
            string name = BodyField(request, "channelName");
            if (name == null)
            {
                return (HttpStatusCode.BadRequest, null);
            }
            lock (feeds)
            {
                if (channelIds.ContainsKey(name))
                {
                    return (HttpStatusCode.Conflict, null);
                }
                string id = Guid.NewGuid().ToString("N");
                channelIds[name] = id;
                feeds[id] = new List<string>();
                return (HttpStatusCode.OK, new { channelId = id });
            }
        }

        private (HttpStatusCode, object) GetChannel(string name)
        {
            lock (feeds)
            {
                string id;
                return channelIds.TryGetValue(name, out id) ? (HttpStatusCode.OK, new { Channel = id }) : (HttpStatusCode.NotFound, null);
            }
        }

        /// <summary>
        /// Appends the message to the feed of the named channel and of each relatedChannel.
        /// </summary>
        private (HttpStatusCode, object) Publish(string name, HttpListenerRequest request)
        {
            string message = BodyField(request, "message");
            if (message == null)
            {
                return (HttpStatusCode.BadRequest, null);
            }
            string[] names = new[] { name }.Concat(request.QueryString.GetValues("relatedChannel") ?? new string[0]).ToArray();
            lock (feeds)
            {
                if (!names.All(channelIds.ContainsKey))
                {
                    return (HttpStatusCode.NotFound, null);
                }
                foreach (string channelName in names)
                {
                    feeds[channelIds[channelName]].Add(message);
                }
                Monitor.PulseAll(feeds);
            }
            return (HttpStatusCode.OK, new { status = "OK" });
        }

        /// <summary>
        /// The channel's messages from position since on, waiting a while for one when there are
        /// none yet; since = -1 answers the current position alone.
        /// </summary>
        private (HttpStatusCode, object) ReadFeed(string channelId, long since)
        {
            DateTime until = DateTime.UtcNow + FeedWait;
            lock (feeds)
            {
                List<string> feed;
                if (!feeds.TryGetValue(channelId, out feed))
                {
                    return (HttpStatusCode.NotFound, null);
                }
                TimeSpan left;
                while (since >= feed.Count && (left = until - DateTime.UtcNow) > TimeSpan.Zero)
                {
                    Monitor.Wait(feeds, left);
                }
                string[] messages = since < 0 ? new string[0] : feed.Skip((int)since).ToArray();
                return (HttpStatusCode.OK, new { next = feed.Count, messages = messages });
            }
        }

        /// <summary>
        /// Works the HMAC-SHA1 signature out of the request itself (RFC 5849): the method, the URL
        /// without its query, and its query and oauth_ parameters, signed with this server's secret.
        /// </summary>
        private bool Authorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("OAuth "))
            {
                return false;
            }
            Dictionary<string, string> oauth = new Dictionary<string, string>();
            foreach (string part in header.Substring("OAuth ".Length).Split(','))
            {
                string[] pair = part.Trim().Split('=', 2);
                oauth[pair[0]] = pair.Length < 2 ? "" : Uri.UnescapeDataString(pair[1].Trim('"'));
            }
            string signature;
            oauth.Remove("realm");
            if (!oauth.Remove("oauth_signature", out signature) || oauth.GetValueOrDefault("oauth_consumer_key") != consumerKey || oauth.GetValueOrDefault("oauth_signature_method") != "HMAC-SHA1")
            {
                return false;
            }
            List<Tuple<string, string>> parameters = oauth.Select(p => Tuple.Create(Encode(p.Key), Encode(p.Value))).ToList();
            foreach (string name in request.QueryString.AllKeys)
            {
                parameters.AddRange(request.QueryString.GetValues(name).Select(value => Tuple.Create(Encode(name), Encode(value))));
            }
            string normalized = string.Join("&", parameters.OrderBy(p => p.Item1, StringComparer.Ordinal).ThenBy(p => p.Item2, StringComparer.Ordinal).Select(p => p.Item1 + "=" + p.Item2));
            string signed = request.HttpMethod.ToUpperInvariant() + "&" + Encode(request.Url.GetLeftPart(UriPartial.Path)) + "&" + Encode(normalized);
            byte[] expected = HMACSHA1.HashData(Encoding.UTF8.GetBytes(Encode(consumerSecret) + "&"), Encoding.UTF8.GetBytes(signed));
            return signature == Convert.ToBase64String(expected);
        }

        private static string Encode(string value)
        {
            return Uri.EscapeDataString(value);
        }

        /// <summary>
        /// A string field of the JSON body, or null when the body is not such JSON.
        /// </summary>
        private static string BodyField(HttpListenerRequest request, string name)
        {
            try
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd())?.GetValueOrDefault(name);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
