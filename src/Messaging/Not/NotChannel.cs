/*
 * Wraps a notification service reached over HTTP, used for managing and publishing to channels,
 * and a PubNub client used for receiving. Init must run first: it reads the base URI, subscribe
 * keys, channel namespace and OAuth settings from a property map, and it fails if no OAuth
 * provider results. Create, Get and PushMessage send OAuth-signed JSON requests through
 * SecureHttpClient to channel names prefixed with the namespace. Subscribe and Unsubscribe work on
 * the channel id those calls return. Configuration lives in instance fields, so callers sharing
 * one instance share it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using PubNubMessaging.Core;
using SmartMonkey.Common.Security;

namespace SmartMonkey.Messaging.Not
{
    public class NotChannel
    {
        private static readonly string DEFAULT_CHANNEL_NAMESPACE = "smk";

        private static readonly string HTTP_GET = "GET";
        private static readonly string HTTP_POST = "POST";

        private static readonly string createChannelService = "/notifications/v1/channel";
        private static readonly string getChannelService = "/notifications/v1/channel/"; // + channel-name
        private static readonly string publishMessageService = "/notifications/v1/channel/"; // + channel-name

        /// <summary>
        /// Only Init sets these fields, so every other method depends on Init having run.
        /// </summary>
        private string notificationsBaseUri = null;
        private string subscribeKey = null;
        private string subscribeCipherkey = null;
        private string consumerKey = null;
        private string consumerSecret = null;  
        private IOAuthProvider oauthProvider = null;
        private string channelNamespace = DEFAULT_CHANNEL_NAMESPACE; //channel namespace, default is "smk"

        public void Init(Dictionary<string, string> properties)
        {
            // Required key: a missing entry throws KeyNotFoundException, while every other key is
            // optional.
            notificationsBaseUri = properties["Notifications_Server_Base_Uri"];
            if (properties.ContainsKey("Subscribe_Key"))
            {
                subscribeKey = properties["Subscribe_Key"];
            }
            if (properties.ContainsKey("Subscribe_Cipher_Key"))
            {
                subscribeCipherkey = properties["Subscribe_Cipher_Key"];
            }

            if (properties.ContainsKey("Consumer_Key"))
            {
                consumerKey = properties["Consumer_Key"];
            }
            if (properties.ContainsKey("Consumer_Secret"))
            {
                consumerSecret = properties["Consumer_Secret"];
            }
            if (properties.ContainsKey("Channel_Namespace"))
            {
                channelNamespace = properties["Channel_Namespace"];
            }

            // The built-in OAuth1Provider is used only when both the consumer key and the consumer
            // secret are non-empty.
            if (!string.IsNullOrEmpty(consumerKey) && !string.IsNullOrEmpty(consumerSecret))
            {
                oauthProvider = new OAuth1Provider(consumerKey, consumerSecret);
            }

            string oAuthProviderDll = String.Empty;
            if (properties.ContainsKey("OAuth_Provider_Dll"))
            {
                oAuthProviderDll = properties["OAuth_Provider_Dll"];
            }

            // A named provider class replaces the built-in provider when it loads; if loading
            // returns null, the earlier provider is kept.
            if (properties.ContainsKey("OAuth_Provider"))
            {
                oauthProvider = LoadOAuthProvider(properties["OAuth_Provider"], oAuthProviderDll) ?? oauthProvider;
            }
            // Init therefore fails unless a key and secret pair was given or the named class could
            // be created.
            if (oauthProvider == null)
            {
                throw new ApplicationException("No OAuth Provider found");
            }
        }

        /// <summary>
        /// Looks the channel up first and creates it only when the lookup yields null or empty;
        /// returns the channel id, or null if both steps fail.
        /// </summary>
        public string GetOrCreate(string channelName, string channelType)
        {
            string channelId = Get(channelName);
            if (string.IsNullOrEmpty(channelId))
            {
                channelId = Create(channelName, channelType);
            }
            return channelId;
        }

        /// <summary>
        /// Posts the namespaced name and the type to the create endpoint and returns the id parsed
        /// from a reply containing "channelId"; otherwise it returns null.
        /// </summary>
        public string Create(string channelName, string channelType)
        {
            //{ "channelName" : "channelName", "channelType" : "broadcast|unicast|multicast"}
            string request = @"{  ""channelName"" : """ + GetChannelName(channelName) + @""",   ""channelType"" : """ + channelType + @""" }";
            Uri url = new Uri(notificationsBaseUri + createChannelService);
            try
            {
                string result = SecureHttpClient.DoHttpRequest(url, HTTP_POST, request, oauthProvider);
                if (result != null && result.IndexOf("channelId") >= 0)
                {
                    return GetChannelId(result);
                }
            }
            catch (WebException we)
            {
                // A conflict means the channel already exists, so its id is fetched with Get
                // instead; the check looks for "409" in the exception message text. Other failures
                // are logged and lead to null.
                if (we.Message != null && we.Message.IndexOf("409") > 0) //Conflict
                {
                    return Get(channelName);
                }
                LogDebug(string.Format("Create channel {0} failed with exception {1}", channelName, we.ToString()));
            }
            return null;
        }

        /// <summary>
        /// A reply containing "Channel" is parsed for the id; a failed request or any other reply
        /// gives null.
        /// </summary>
        public string Get(string channelName)
        {
            Uri url = new Uri(notificationsBaseUri + getChannelService + GetChannelName(channelName));
            try
            {
                string result = SecureHttpClient.DoHttpRequest(url, HTTP_GET, null, oauthProvider);
                if (result != null && result.IndexOf("Channel") >= 0)
                {
                    return GetChannelId(result);
                }
            }
            catch (WebException we)
            {
                LogDebug(string.Format("Get channel {0} failed with exception {1}", channelName, we.ToString()));
            }
            return null;
        }

        /// <summary>
        /// The payload goes through JsonConvert.ToString, so it is sent as a quoted, escaped string
        /// value rather than nested JSON: {"a":1} becomes "{\"a\":1}". A reply containing "OK" in
        /// any letter case counts as success, and a WebException is logged and rethrown.
        /// </summary>
        public bool PushMessage(string channelName, string jsonMsg)
        {
            //{ "message" : "your message text here" }
            string request = @"{ ""message"" : " + JsonConvert.ToString(jsonMsg) + @" }";
            Uri url = new Uri(notificationsBaseUri + publishMessageService + GetChannelName(channelName));
            try
            {
                string result = SecureHttpClient.DoHttpRequest(url, HTTP_POST, request, oauthProvider);
                return result != null && result.ToUpper().IndexOf("OK") >= 0;
            }
            catch (WebException we)
            {
                LogDebug(string.Format("Push message to {0} failed with exception {1}", channelName, we.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Sends one request to the URL built by BuildBatchPublishUrl. An empty array throws
        /// IndexOutOfRangeException while the URL is built.
        /// </summary>
        public bool PushMessage(string[] channelNames, string jsonMsg)
        {
            //{ "message" : "your message text here" }
            string request = @"{ ""message"" : " + JsonConvert.ToString(jsonMsg) + @" }";
            try
            {
                Uri url = new Uri(BuildBatchPublishUrl(channelNames));
                string result = SecureHttpClient.DoHttpRequest(url, HTTP_POST, request, oauthProvider);
                return result != null && result.ToUpper().IndexOf("OK") >= 0;
            }
            catch (WebException we)
            {
                LogDebug(string.Format("Batch push message failed with exception {0}", we.ToString()));
                throw;
            }
        }

        /// <summary>
        /// Each call creates its own Pubnub client holding only the subscribe and cipher keys from
        /// Init. True means the subscribe call was issued without throwing; messages arrive later
        /// through OnMessage. Any exception is logged and gives false.
        /// </summary>
        public bool Subscribe(string channelId, Action<string> OnMessage)
        {
            Pubnub pb = new Pubnub("", subscribeKey, "", subscribeCipherkey, true);
            try
            {
                pb.Subscribe<string>(channelId, OnMessage, DefaultConnectCallback, DefaultErrorCallback);
                return true;
            }
            catch (Exception ex)
            {
                LogDebug(string.Format("Subscribe to channel {0} failed with exception {1}", channelId, ex.ToString()));
                return false;
            }
        }

        public bool Unsubscribe(string channelId)
        {
            // This is a new client instance, separate from the one Subscribe created.
            Pubnub pb = new Pubnub("", subscribeKey, "", subscribeCipherkey, true);
            try
            {
                pb.Unsubscribe<string>(channelId, DefaultConnectCallback, DefaultConnectCallback, DefaultDisconnectCallback, DefaultErrorCallback);
                return true;
            }
            catch (Exception ex)
            {
                LogDebug(string.Format("Unsubscribe to channel {0} failed with exception {1}", channelId, ex.ToString()));
                return false;
            }
        }

        private void DefaultConnectCallback(string receivedMessage)
        {
            LogDebug(receivedMessage);
        }

        private void DefaultDisconnectCallback(string receivedMessage)
        {
            LogDebug(receivedMessage);
        }

        private void DefaultErrorCallback(PubnubClientError result)
        {
            LogDebug(result.Message);
        }

        /// <summary>
        /// Joins the namespace and id with no separator, so with the default "smk" the id "u42"
        /// becomes "smku42".
        /// </summary>
        private string GetChannelName(string userId)
        {
            return channelNamespace + userId;
        }

        /// <summary>
        /// Reads the reply as a flat JSON object of strings, preferring "Channel" over "channelId"
        /// and returning null when neither is present.
        /// </summary>
        private string GetChannelId(string response)
        {
            Dictionary<string, string> result = JsonConvert.DeserializeObject<Dictionary<string, string>>(response);
            if(result.ContainsKey("Channel")) {
                return result["Channel"];
            }
            else if(result.ContainsKey("channelId")) {
                return result["channelId"];
            }
            return null;
        }

        public static void LogDebug(string logText)
        {
        }

        /// <summary>
        /// The first channel goes into the path, and each further channel becomes a relatedChannel
        /// query parameter. For ["a","b","c"] with the default namespace, the URL ends in
        /// /channel/smka?relatedChannel=smkb&amp;relatedChannel=smkc.
        /// </summary>
        private string BuildBatchPublishUrl(string[] channelNames)
        {
            //https://host.example/notifications/v1/channel/:channel-name?relatedChannel=:related-channel-name

            string url = notificationsBaseUri + publishMessageService + GetChannelName(channelNames[0]);
            if (channelNames.Length > 1)
            {
                url = url + "?relatedChannel=" + GetChannelName(channelNames[1]);
            }
            if (channelNames.Length > 2)
            {
                for (int i = 2; i < channelNames.Length; i++)
                {
                    url = url + "&relatedChannel=" + GetChannelName(channelNames[i]);
                }
            }
            return url;
        }

        /// <summary>
        /// Searches only assemblies already loaded in the current AppDomain, narrowed to those
        /// whose full name starts with the given DLL name when one is set. It returns the first
        /// type with the given full name that can be created through a parameterless constructor
        /// and cast to IOAuthProvider. Errors from a single assembly are ignored, and null means no
        /// match was found.
        /// </summary>
        private IOAuthProvider LoadOAuthProvider(string providerClass, string oauthProviderDll)
        {
            IOAuthProvider provider = null;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                if (string.IsNullOrEmpty(oauthProviderDll) || assembly.FullName.StartsWith(oauthProviderDll))
                {
                    try
                    {
                        Type type = assembly.GetType(providerClass);
                        if (type == null)
                        {
                            continue;
                        }
                        provider = Activator.CreateInstance(type) as IOAuthProvider;
                        if (provider != null)
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return provider;
        }
    }
}
