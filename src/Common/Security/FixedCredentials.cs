/*
 * Immutable holder of a consumer key and secret, visible only inside its assembly;
 * SecureHttpClient wraps the pair in it when signing two-legged OAuth headers.
 */
namespace SmartMonkey.Common.Security
{
    sealed class FixedCredentials
    {
        public FixedCredentials(string consumerKey, string consumerSecret)
        {
            ConsumerKey = consumerKey;
            ConsumerSecret = consumerSecret;
        }

        public string ConsumerKey
        {
            get;
            private set;
        }

        public string ConsumerSecret
        {
            get;
            private set;
        }
    }
}
