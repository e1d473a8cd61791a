/*
 * Builds the two-legged OAuth 1.0 HMAC-SHA1 signature and the Authorization header value that
 * carries it. OauthSignature and AuthHeaderValue both take their oauth_ parameters from
 * OAuthParameters, so one NewNonce and one NewTimeStamp value must be passed to both calls.
 * Otherwise the receiving side, which signs the header's parameters again, gets a different
 * signature.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace SmartMonkey.Common.Security
{
    /// <summary>
    /// Two-legged OAuth 1.0 signing (RFC 5849) with HMAC-SHA1; the token is empty and then left
    /// out.
    /// </summary>
    internal static class HttpClientHelper
    {
        private static readonly string SignatureMethod = "HMAC-SHA1";
        private static readonly string OAuthVersion = "1.0";

        public static string NewNonce
        {
            // Thirty-two hex digits with no dashes, so the nonce needs no percent-encoding.
            get { return Guid.NewGuid().ToString("N"); }
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static string NewTimeStamp
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(); }
        }

        /// <summary>
        /// Signs the upper-case method, the URL without its query and the sorted query and oauth_
        /// parameters; the key is the encoded consumer secret followed by "&amp;".
        /// </summary>
        public static string OauthSignature(Uri uri, string method, FixedCredentials creds, string timestamp, string nonce)
        {
            // The signature itself is not among the signed parameters; AuthHeaderValue adds it
            // afterwards.
            List<KeyValuePair<string, string>> parameters = OAuthParameters(timestamp, nonce, creds.ConsumerKey);
            // Query values come back decoded and are encoded again below; a name given twice
            // yields each of its values.
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            foreach (string name in query.AllKeys)
            {
                foreach (string value in query.GetValues(name))
                {
                    parameters.Add(new KeyValuePair<string, string>(name, value));
                }
            }
            // Pairs are encoded first, then ordered by encoded name and then by value, and
            // duplicates are kept. For the query "?b=2&a=1" this gives
            // a=1&b=2&oauth_consumer_key=…, since "a" < "b" < "oauth_" in ordinal order.
            string normalized = string.Join("&", parameters
                .Select(p => new KeyValuePair<string, string>(Encode(p.Key), Encode(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            // GetLeftPart(Path) drops the query and fragment, and the parameter string is encoded
            // again as a whole, so each of its "&" and "=" becomes %26 and %3D.
            string baseString = method.ToUpperInvariant() + "&" + Encode(uri.GetLeftPart(UriPartial.Path)) + "&" + Encode(normalized);

            // The token secret is empty, so the key is just the encoded consumer secret followed
            // by "&".
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Encode(creds.ConsumerSecret) + "&")))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString)));
            }
        }

        /// <summary>
        /// The oauth_ parameters and the signature as name="encoded value", comma-separated.
        /// </summary>
        public static string AuthHeaderValue(string timestamp, string nonce, string signature, string token, string consumerKey)
        {
            List<KeyValuePair<string, string>> parameters = OAuthParameters(timestamp, nonce, consumerKey);
            parameters.Add(new KeyValuePair<string, string>("oauth_signature", signature));
            if (!string.IsNullOrEmpty(token))
            {
                parameters.Add(new KeyValuePair<string, string>("oauth_token", token));
            }
            // Base64 "+", "/" and "=" in the signature become %2B, %2F and %3D. The value has no
            // "OAuth " prefix, and its order does not matter because it is not sorted.
            return string.Join(",", parameters.Select(p => p.Key + "=\"" + Encode(p.Value) + "\""));
        }

        private static List<KeyValuePair<string, string>> OAuthParameters(string timestamp, string nonce, string consumerKey)
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("oauth_consumer_key", consumerKey),
                new KeyValuePair<string, string>("oauth_nonce", nonce),
                new KeyValuePair<string, string>("oauth_signature_method", SignatureMethod),
                new KeyValuePair<string, string>("oauth_timestamp", timestamp),
                new KeyValuePair<string, string>("oauth_version", OAuthVersion)
            };
        }

        /// <summary>
        /// RFC 3986 percent-encoding: all but letters, digits and "-._~".
        /// </summary>
        private static string Encode(string value)
        {
            return Uri.EscapeDataString(value);
        }
    }
}
