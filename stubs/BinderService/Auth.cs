// Part of the binder web service stand-in: access tokens and HMAC signatures (see the token form
// in BinderServer.cs).
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace BinderService
{
    public partial class BinderServer
    {
        /// <summary>A token at.&lt;base64url(email)&gt;.&lt;expiryUnixSeconds&gt;.&lt;random&gt;.</summary>
        public static string IssueToken(string email, TimeSpan lifetime)
        {
            var expiry = DateTimeOffset.UtcNow.Add(lifetime).ToUnixTimeSeconds();
            var random = new byte[12];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(random);
            return "at." + Base64Url(Encoding.UTF8.GetBytes(email)) + "." + expiry + "." + Base64Url(random);
        }

        /// <summary>The user a token names, or null when malformed, expired or unknown.</summary>
        public JObject UserFromToken(string token)
        {
            var parts = (token ?? "").Split('.');
            if (parts.Length != 4 || parts[0] != "at" || !long.TryParse(parts[2], out var expiry)) return null;
            if (expiry <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return null;
            string email;
            try
            {
                var b64 = parts[1].Replace('-', '+').Replace('_', '/');
                email = Encoding.UTF8.GetString(Convert.FromBase64String(b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=')));
            }
            catch (FormatException) { return null; }
            return Data.UserByEmail(email);
        }

        /// <summary>The signed-in user of a request; throws 401 otherwise.</summary>
        private JObject Authenticate(Request req)
        {
            var auth = req.Header("Authorization");
            if (auth != null && auth.StartsWith("Signature ", StringComparison.OrdinalIgnoreCase))
            {
                return CheckSignature(req, auth) ?? throw new HttpError(401, "Invalid signature.");
            }
            string token = req.Header("x_access_token");
            if (string.IsNullOrWhiteSpace(token) && auth != null && auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                token = auth.Substring(7).Trim();
            }
            if (string.IsNullOrWhiteSpace(token)) throw new HttpError(401, "No access token.");
            return UserFromToken(token) ?? throw new HttpError(401, "Invalid or expired access token.");
        }

        /// <summary>
        /// Recomputes the HMAC-SHA512 over "name: value" lines of the listed headers, joined by
        /// newlines, with the HMAC key of the keyId user.
        /// </summary>
        private JObject CheckSignature(Request req, string auth)
        {
            string Field(string key) => Regex.Match(auth, key + "=\"([^\"]*)\"").Groups[1].Value;
            var user = Data.UserByEmail(Field("keyId"));
            var key = (string)user?["hmacKey"];
            if (key == null || Field("algorithm") != "hmac-sha512") return null;
            var lines = Field("headers").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(h => h + ": " + SignedHeaderValue(req, h));
            using (var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(key)))
            {
                var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", lines))));
                return expected == Field("signature") ? user : null;
            }
        }

        private static string SignedHeaderValue(Request req, string name)
        {
            var value = req.Header(name);
            // A multipart type is signed before the transport appends "; boundary=...".
            if (name == "content-type" && value != null && value.StartsWith("multipart/form-data")) value = value.Split(';')[0];
            return value;
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
