using System;

namespace SmartMonkey.Common.Security
{
    /// <summary>
    /// Signs requests with two-legged OAuth 1.0 from a consumer key and secret.
    /// </summary>
    public class OAuth1Provider : IOAuthProvider
    {
        private readonly string consumerKey;
        private readonly string consumerSecret;

        public OAuth1Provider(string consumerKey, string consumerSecret)
        {
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        public string GenerateOAuthHeader(Uri uri, string method)
        {
            return SecureHttpClient.Get2LeggedOAuthHeader(uri, method, consumerKey, consumerSecret);
        }
    }
}
