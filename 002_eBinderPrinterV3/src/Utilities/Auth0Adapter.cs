using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Auth0.OidcClient;
using eBinderPrinterV3.Interfaces;
using eBinderPrinterV3.Models;
using IdentityModel.OidcClient;
using log4net;

namespace eBinderPrinterV3.Utilities
{
    /// <summary>
    /// Signs the user in and out through Auth0 for the chosen region, keeps the credentials in
    /// CustomSettings (static, so every instance sees the same sign-in) and hands the access token
    /// to the API client.
    /// </summary>
    public class Auth0Adapter : IAuthAdapter
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name of the App.config section that lists the regions.
        /// </summary>
        public static readonly string RegionalSectionName = "regionalConfiguration";

        public class AuthenticationSucceededEventArgs : EventArgs
        {
            public string Username { get; set; }
        }

        public class UserLoggedOutEventArgs : EventArgs
        {
        }

        private readonly IApiClientAdapter _apiClient;
        private static LoginResult loginResult;

        public EventHandler<AuthenticationSucceededEventArgs> AuthenticationSucceeded { get; set; }
        public EventHandler<UserLoggedOutEventArgs> UserLoggedOut { get; set; }

        public Auth0Adapter(IApiClientAdapter apiClient)
        {
            _apiClient = apiClient;
        }

        /// <summary>
        /// The region named by CustomSettings.DefaultRegion, or the first one listed when none is chosen.
        /// </summary>
        internal static RegionalConfigInstanceElement GetRegion()
        {
            var section = (RegionalConfigurationSection)ConfigurationManager.GetSection(RegionalSectionName);
            return section.Instances[CustomSettings.DefaultRegion] ?? section.Instances.OfType<RegionalConfigInstanceElement>().First();
        }

        public Auth0Client Instantiate()
        {
            var region = GetRegion();
            return new Auth0Client(new Auth0ClientOptions
            {
                Domain = region.Domain,
                ClientId = region.ClientId,
                RedirectUri = region.RedirectUri,
                PostLogoutRedirectUri = region.RedirectUri,
                Scope = "openid profile email offline_access",
                Browser = new WebBrowserLandevio()
            });
        }

        /// <summary>
        /// Signs in; on success stores the credentials, makes the API client and raises
        /// AuthenticationSucceeded. On failure GetLoginResult tells why.
        /// </summary>
        public async Task<bool> Login()
        {
            try
            {
                loginResult = await Instantiate().LoginAsync(new { audience = GetRegion().ApiAudience });
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Sign-in failed: {0}", ex);
                loginResult = new LoginResult(ex.Message);
            }
            if (loginResult.IsError)
            {
                log.ErrorFormat("Sign-in failed: {0} {1}", loginResult.Error, loginResult.ErrorDescription);
                return false;
            }

            string username = loginResult.User?.FindFirst("email")?.Value ?? loginResult.User?.Identity?.Name;
            StartSession(username, loginResult.AccessToken, loginResult.RefreshToken, loginResult.AccessTokenExpiration);
            log.InfoFormat("{0} signed in", username);
            AuthenticationSucceeded?.Invoke(this, new AuthenticationSucceededEventArgs { Username = username });
            return true;
        }

        public void Logout()
        {
            try
            {
                Instantiate().LogoutAsync();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Sign-out from Auth0 failed: {0}", ex.Message);
            }
            CustomSettings.ClearCredentials();
            loginResult = null;
            log.Info("Signed out");
            UserLoggedOut?.Invoke(this, new UserLoggedOutEventArgs());
        }

        /// <summary>
        /// Renews the access token from the stored refresh token, stores the new credentials and
        /// hands the new token to the API client.
        /// </summary>
        public async Task<bool> RefreshAccessToken()
        {
            string refreshToken = CustomSettings.RefreshToken;
            if (string.IsNullOrWhiteSpace(refreshToken))
                return false;
            try
            {
                var result = await Instantiate().RefreshTokenAsync(refreshToken);
                if (result.IsError)
                {
                    log.ErrorFormat("Token refresh failed: {0} {1}", result.Error, result.ErrorDescription);
                    return false;
                }
                StartSession(CustomSettings.Username, result.AccessToken, result.RefreshToken ?? refreshToken, result.AccessTokenExpiration);
                return true;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Token refresh failed: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True while the stored access token has not expired; an expired one is renewed first.
        /// </summary>
        public async Task<bool> IsAccessTokenValid()
        {
            if (!string.IsNullOrWhiteSpace(CustomSettings.AccessToken) && CustomSettings.AccessTokenExpiration > DateTime.Now)
                return true;
            return await RefreshAccessToken();
        }

        public Task<LoginResult> GetLoginResult()
        {
            return Task.FromResult(loginResult);
        }

        /// <summary>
        /// The signed-in user's e-mail, or null when signed out.
        /// </summary>
        public string GetCurrentUser()
        {
            return CustomSettings.IsAuthenticated ? CustomSettings.CurrentLoggedInUser : null;
        }

        /// <summary>
        /// At start: renews the stored sign-in, if any, so the user is signed in again without a
        /// prompt. A sign-in that cannot be renewed is cleared.
        /// </summary>
        public void ReLogin()
        {
            if (string.IsNullOrWhiteSpace(CustomSettings.Username) || string.IsNullOrWhiteSpace(CustomSettings.RefreshToken))
                return;
            // Run off the UI thread so the wait cannot block a continuation posted back to it.
            if (Task.Run(() => RefreshAccessToken()).Result)
            {
                log.InfoFormat("{0} signed in again from the stored session", CustomSettings.Username);
            }
            else
            {
                CustomSettings.ClearCredentials();
            }
        }

        private void StartSession(string username, string accessToken, string refreshToken, DateTimeOffset expiration)
        {
            CustomSettings.SetCredentials(username, accessToken, refreshToken, expiration.LocalDateTime);
            CustomSettings.CurrentLoggedInUser = username;
            _apiClient.Instantiate(_apiClient.GetAccessTokenAuthenticationProvider(GetRegion().ServerUrl, username, accessToken));
        }
    }
}
