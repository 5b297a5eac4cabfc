/*
 * Declares login, logout, token refresh and validity checks, and authentication events for the
 * Auth0 sign-in; CustomApplicationContext calls ReLogin on it at startup.
 */
using Auth0.OidcClient;
using eBinderPrinterV3.Utilities;
using IdentityModel.OidcClient;
using System;
using System.Threading.Tasks;

namespace eBinderPrinterV3.Interfaces
{
    public interface IAuthAdapter
    {
        Auth0Client Instantiate();
        /// <summary>
        /// The events are read-write delegate properties, so assigning with = replaces every
        /// existing subscriber.
        /// </summary>
        EventHandler<Auth0Adapter.AuthenticationSucceededEventArgs> AuthenticationSucceeded { get; set; }
        EventHandler<Auth0Adapter.UserLoggedOutEventArgs> UserLoggedOut { get; set; }
        Task<bool> Login();
        void Logout();
        Task<bool> RefreshAccessToken();
        Task<bool> IsAccessTokenValid();
        Task<LoginResult> GetLoginResult();
        string GetCurrentUser();
        void ReLogin();
    }
}
