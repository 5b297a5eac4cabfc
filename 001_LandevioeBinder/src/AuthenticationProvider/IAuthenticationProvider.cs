/*
 * Common contract for the HMAC and JWT providers: each turns request details into a header
 * dictionary and reports authentication state and user names.
 */
using System.Collections.Generic;

namespace Landevio.eBinder.AuthenticationProvider
{
    public interface IAuthenticationProvider
    {
        string ServerUrl { get; set; }
        Dictionary<string, string> CreateHeaders(string method, string teamId = null, string contentType = null, int contentLength = 0, string clientRequestId = null);
        bool IsAuthenticated { get; }
        string UserFirstName { get; }
        string UserLastName { get; }
    }
}
