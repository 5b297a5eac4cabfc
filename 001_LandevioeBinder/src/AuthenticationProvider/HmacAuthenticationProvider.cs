/*
 * Builds request headers and signs them in a keyed-hash authorization header, using HMAC-SHA512
 * with the private key and the username as keyId. CreateHeaders collects date, host, an optional
 * team id, content type and request id. It then passes that same dictionary to
 * CreateAuthorizationHeader and adds the result last, so the authorization header is never part of
 * what it signs. The provider always reports itself as not authenticated and has no user names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Landevio.eBinder.Utilities;
using RestSharp;

namespace Landevio.eBinder.AuthenticationProvider
{
    public class HmacAuthenticationProvider : IAuthenticationProvider
    {
        public string ServerUrl { get; set; }
        public string PrivateKey { get; set; }
        public string Username { get; set; }
        public string TeamId { get; set; }
        public bool IsAuthenticated { get { return false; } }
        public string UserFirstName { get { return null; } }
        public string UserLastName { get { return null; } }

        public HmacAuthenticationProvider(String serverUrl, String username, String privateKey, String teamId = null)
        {
            Validator.ValidateNonNullString(serverUrl, "serverUrl", -1);
            Validator.ValidateNonNullString(username, "username", -1);
            Validator.ValidateNonNullString(privateKey, "privateKey", -1);
            Validator.ValidateOptionalHex(teamId, "teamId", 24);

            ServerUrl = serverUrl;
            Username = username;
            PrivateKey = privateKey;
            TeamId = teamId;
        }

        public Dictionary<String, String> CreateHeaders(String method, String teamId = null, String contentType = null, Int32 contentLength = 0, String clientRequestId = null)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("x-must-collect", "1");

            // The "r" format gives the RFC 1123 GMT form of the current UTC time, so each call
            // produces a fresh signature.
            var dtString = DateTime.UtcNow.ToString("r");
            headers.Add("date", dtString);
            // Only the host name goes into the header, without scheme, port or path. The Uri
            // constructor throws if ServerUrl is not an absolute URI.
            var hostString = new Uri(ServerUrl).Host;
            headers.Add("host", hostString);

            // A team id passed to this call wins over the one given to the constructor. Only one
            // x-fhc-team-id header is ever added.
            if (!String.IsNullOrWhiteSpace(teamId))
            {
                headers.Add("x-fhc-team-id", teamId);
            }
            else if (!String.IsNullOrWhiteSpace(this.TeamId))
            {
                headers.Add("x-fhc-team-id", this.TeamId);
            }
            if (!String.IsNullOrWhiteSpace(contentType))
            {
                headers.Add("Content-Type", contentType);
            }
            if (!String.IsNullOrWhiteSpace(clientRequestId))
            {
                headers.Add("x-fhc-client-request-id", clientRequestId);
            }
            // Signing happens before authorization is added, so the signature covers exactly the
            // headers listed in its headers field.
            var secHeader = CreateAuthorizationHeader(headers);
            headers.Add("authorization", secHeader);

            return headers;
        }

        private string CreateAuthorizationHeader(Dictionary<string, string> headers)
        {
            // The header names are joined with spaces and lowercased, for example "x-must-collect
            // date host". They come from the same dictionary walk as the signed lines, so both
            // stay in the same order.
            var headerString = String.Join(" ", headers.Keys).ToLowerInvariant();

            var sb = new StringBuilder();
            foreach (var kvp in headers)
            {
                // Each header becomes a line of the form "name: value", for example "host:
                // example.org", with the name lowercased and the value unchanged.
                sb.AppendFormat("{0}: {1}\n", kvp.Key.ToLowerInvariant(), kvp.Value);
            }
            String signedString = sb.ToString();
            // Removing the final newline leaves the lines joined by single newlines, with no
            // newline at the end of the signed text.
            signedString = signedString.Trim('\n');

            String signature = CrypotUtil.CreateHmacSha512(Encoding.UTF8.GetBytes(this.PrivateKey), Encoding.UTF8.GetBytes(signedString));
            return String.Format("Signature keyId=\"{0}\",algorithm=\"hmac-sha512\",headers=\"{1}\",signature=\"{2}\"", this.Username, headerString, signature);
        }
    }
}
