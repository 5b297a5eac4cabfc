// Stands in for the Auth0.OidcClient package (Auth0Client, Auth0ClientOptions), which no served feed
// has, and for the Auth0 sign-in service behind it. A plain stand-in: it signs in without a browser
// the user that the appSetting "SignInUser" names (the environment variable EBINDER_SIGNIN_USER
// overrides it), when that e-mail is one of the appSetting "SignInKnownUsers" (comma-separated);
// anyone else gets an error result. Tokens are in the form the binder-service stand-in accepts:
//   access token  at.<base64url(email)>.<expiryUnixSeconds>.<random>
//   refresh token rt.<base64url(email)>.<random>
// A refresh checks the refresh token's user again and issues new ones. Results are the served
// IdentityModel.OidcClient types.
using System;
using System.Configuration;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;

namespace Auth0.OidcClient
{
    /// <summary>Where and how to sign in.</summary>
    public class Auth0ClientOptions
    {
        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public string PostLogoutRedirectUri { get; set; }
        public string Scope { get; set; } = "openid profile email";
        /// <summary>Kept for the callers; the stand-in signs in without showing it.</summary>
        public IBrowser Browser { get; set; }
    }

    /// <summary>Signs the configured user in, out, and renews tokens.</summary>
    public class Auth0Client
    {
        /// <summary>Lifetime of an issued access token.</summary>
        public static TimeSpan AccessTokenLifetime = TimeSpan.FromHours(1);

        public Auth0ClientOptions Options { get; }

        public Auth0Client(Auth0ClientOptions options)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>Signs in the configured user; an unknown or missing user gives an error result.</summary>
        public Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default)
        {
            string email = Environment.GetEnvironmentVariable("EBINDER_SIGNIN_USER");
            if (string.IsNullOrWhiteSpace(email))
                email = ConfigurationManager.AppSettings["SignInUser"];
            if (!IsKnownUser(email))
                return Task.FromResult(new LoginResult("access_denied", string.Format("Unknown user '{0}'.", email)));
            var tokens = Issue(email);
            var user = new ClaimsPrincipal(new ClaimsIdentity(new[]
            {
                new Claim("sub", email), new Claim("email", email), new Claim("name", email)
            }, "stand-in", "name", "role"));
            return Task.FromResult<LoginResult>(new StandInLoginResult(user, tokens.Item1, tokens.Item2, tokens.Item3));
        }

        /// <summary>Ends the sign-in session; the tokens stay valid until they expire.</summary>
        public Task<BrowserResultType> LogoutAsync(bool federated = false, object extraParameters = null, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(BrowserResultType.Success);
        }

        /// <summary>Issues new tokens for the user of a refresh token this stand-in issued.</summary>
        public Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, object extraParameters = null, CancellationToken cancellationToken = default)
        {
            string[] parts = (refreshToken ?? "").Split('.');
            string email = parts.Length == 3 && parts[0] == "rt" ? FromBase64Url(parts[1]) : null;
            if (!IsKnownUser(email))
                return Task.FromResult(new RefreshTokenResult { Error = "invalid_grant", ErrorDescription = "Unknown or invalid refresh token." });
            var tokens = Issue(email);
            return Task.FromResult<RefreshTokenResult>(new StandInRefreshTokenResult(tokens.Item1, tokens.Item2, tokens.Item3));
        }

        private static bool IsKnownUser(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
            return (ConfigurationManager.AppSettings["SignInKnownUsers"] ?? "").Split(',')
                .Any(u => string.Equals(u.Trim(), email, StringComparison.OrdinalIgnoreCase));
        }

        private static Tuple<string, string, DateTimeOffset> Issue(string email)
        {
            var expiry = DateTimeOffset.UtcNow.Add(AccessTokenLifetime);
            string user = ToBase64Url(Encoding.UTF8.GetBytes(email));
            string access = string.Format("at.{0}.{1}.{2}", user, expiry.ToUnixTimeSeconds(), Random());
            string refresh = string.Format("rt.{0}.{1}", user, Random());
            return Tuple.Create(access, refresh, DateTimeOffset.FromUnixTimeSeconds(expiry.ToUnixTimeSeconds()));
        }

        private static string Random()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return ToBase64Url(bytes);
        }

        private static string ToBase64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static string FromBase64Url(string text)
        {
            try
            {
                string s = text.Replace('-', '+').Replace('_', '/');
                return Encoding.UTF8.GetString(Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=')));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>A successful sign-in (the served type's setters are internal).</summary>
        private class StandInLoginResult : LoginResult
        {
            private readonly ClaimsPrincipal user;
            private readonly string accessToken, refreshToken;
            private readonly DateTimeOffset expiration;

            internal StandInLoginResult(ClaimsPrincipal user, string accessToken, string refreshToken, DateTimeOffset expiration)
            {
                this.user = user; this.accessToken = accessToken; this.refreshToken = refreshToken; this.expiration = expiration;
            }

            public override ClaimsPrincipal User => user;
            public override string AccessToken => accessToken;
            public override string RefreshToken => refreshToken;
            public override DateTimeOffset AccessTokenExpiration => expiration;
            public override DateTimeOffset? AuthenticationTime => DateTimeOffset.UtcNow;
        }

        /// <summary>A successful refresh (the served type's setters are internal).</summary>
        private class StandInRefreshTokenResult : RefreshTokenResult
        {
            private readonly string accessToken, refreshToken;
            private readonly DateTimeOffset expiration;

            internal StandInRefreshTokenResult(string accessToken, string refreshToken, DateTimeOffset expiration)
            {
                this.accessToken = accessToken; this.refreshToken = refreshToken; this.expiration = expiration;
            }

            public override string AccessToken => accessToken;
            public override string RefreshToken => refreshToken;
            public override DateTimeOffset AccessTokenExpiration => expiration;
            public override int ExpiresIn => (int)(expiration - DateTimeOffset.UtcNow).TotalSeconds;
        }
    }
}
