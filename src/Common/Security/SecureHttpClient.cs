/*
 * Sends a JSON HTTP request with an optional OAuth Authorization header and returns the response
 * body as text. DoHttpRequest builds the request through CreateHttpRequest, writes the UTF-8 body,
 * then reads and HTML-decodes the reply. On a WebException it attaches the method, URI and headers
 * to the exception before rethrowing. Get2LeggedOAuthHeader separately produces a signed header
 * from a consumer key and secret alone.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Web;

namespace SmartMonkey.Common.Security
{
    public class SecureHttpClient
    {
        private static readonly string JsonContentType = "application/json; charset=utf-8";

        public static string DoHttpRequest(Uri uri, string method, string jsonRequest, IOAuthProvider provider)
        {
            HttpWebRequest request = null;
            try
            {
                // This sets the connection limit for the whole process, not just this request, and
                // it runs on every call.
                ServicePointManager.DefaultConnectionLimit = 1000;
                request = CreateHttpRequest(uri, method, provider);
                
                
                if (request == null)
                {
                    // An empty string means the URI did not produce an HTTP request.
                    return string.Empty;
                }

                // A null or empty body is sent with ContentLength 0, and no request stream is
                // opened.
                byte[] bytes = jsonRequest == null ? null : Encoding.UTF8.GetBytes(jsonRequest);

                if (bytes != null && bytes.Length > 0)
                {
                    request.ContentLength = bytes.Length;

                    using (Stream reqStream = request.GetRequestStream())
                    {
                        reqStream.Write(bytes, 0, bytes.Length);
                    }
                }
                else
                {
                    request.ContentLength = 0;
                }

                using (WebResponse resp = request.GetResponse())
                using (Stream responseStream = resp.GetResponseStream())
                using (StreamReader sr = new StreamReader(responseStream))
                {
                    if (sr != null)
                    {
                        var jsonResponse = sr.ReadToEnd().Trim();
                        // The trimmed reply is HTML-decoded, so entities such as &amp; come back
                        // as plain characters before callers search or parse it.
                        return HttpUtility.HtmlDecode(jsonResponse);
                    }
                }
            }
            catch (WebException ex)
            {
                // Diagnostic details are added only when the request object was created;
                // exceptions other than WebException pass through untouched.
                if (request != null)
                {
                    ex.Data.Add("Method", request.Method);
                    ex.Data.Add("uri", request.RequestUri);
                    ex.Data.Add("Headers", request.Headers);
                }

                throw ex;
            }

            return null;
        }

        internal static string Get2LeggedOAuthHeader(Uri uri, string method, string key, string secret)
        {
            // Each header gets a new nonce and timestamp, so two calls for the same URI and method
            // yield different headers.
            string nonce = HttpClientHelper.NewNonce;
            string timestamp = HttpClientHelper.NewTimeStamp;

            FixedCredentials creds = new FixedCredentials(key, secret);

            string signatureText = HttpClientHelper.OauthSignature(uri, method, creds, timestamp, nonce);

            string headerValue = HttpClientHelper.AuthHeaderValue(timestamp, nonce, signatureText, "", creds.ConsumerKey);

            return "OAuth " + headerValue;
        }

        private static HttpWebRequest CreateHttpRequest(Uri uri, string method, IOAuthProvider provider)
        {
            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
            if (request == null)
            {
                return null;
            }

            // Without a provider the request goes out with no Authorization header; with one, the
            // header is generated for this exact URI and method.
            if (provider != null)
            {
                string authorization = provider.GenerateOAuthHeader(uri, method);
                request.Headers.Add("Authorization", authorization);
            }
            request.Method = method;
            request.ContentType = JsonContentType;
            // The timeout is in milliseconds, so this is 60 seconds.
            request.Timeout = 60000;
            return request;
        }

    }
}
