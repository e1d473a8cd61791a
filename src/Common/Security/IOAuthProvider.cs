using System;

namespace SmartMonkey.Common.Security
{
    /// <summary>
    /// Makes the Authorization header value that signs a request.
    /// </summary>
    public interface IOAuthProvider
    {
        string GenerateOAuthHeader(Uri uri, string method);
    }
}
