/*
 * Logs in at api/sessions with email and password and keeps the returned access token together
 * with the time it was obtained. CreateHeaders sends that token as an x_access_token header. The
 * constructor fetches a token at once. CreateHeaders fetches a new one when the token is missing
 * or older than TokenLifeTime milliseconds. First and last names come from the login response body
 * and are exposed only while a token is held.
 */
using System;
using System.Collections.Generic;
using Landevio.eBinder.AuthenticationProvider;
using System.Net;
using System.Linq;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Landevio.eBinder.AuthenticationProvider
{
    public class JWTAuthenticationProvider : IAuthenticationProvider
    {
        /// <summary>
        /// MinValue makes the age check in RequestApiToken pass on the first call, so the
        /// constructor always contacts the server.
        /// </summary>
        private DateTime tokenCreatedDate = DateTime.MinValue;
        private string token = null;
        private string firstName;
        private string lastName;

        public string ServerUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public Int32 TokenLifeTime { get; set; }

        /// <summary>
        /// Check to see if user has been authenticated  with a token.
        /// </summary>
        public Boolean IsAuthenticated
        {
            get
            {
                // Only the presence of a token is checked, not its age.
                return this.token != null;
            }
        }

        /// <summary>
        /// Gets the User first name when authenticated.
        /// </summary>
        public String UserFirstName
        {
            get
            {
                // The names stay in their fields but are hidden whenever no token is held.
                if (token != null)
                {
                    return firstName;

                }
                return null;
            }
        }

        /// <summary>
        /// Gets the User last name when authenticated.
        /// </summary>
        public String UserLastName
        {
            get
            {
                if (token != null)
                {
                    return lastName;
                }
                return null;
            }
        }


        /// <summary>
        /// JWT Token Authenticatio Provider.
        /// </summary>
        public JWTAuthenticationProvider(String serverUrl, String username, String password, Int32 tokenLifetime = 0)
        {
            this.ServerUrl = serverUrl;
            this.Username = username;
            this.Password = password;
            // Lifetimes below 60000 ms, including the default 0, become 300000 ms, which is five
            // minutes. For example, 30000 becomes 300000, while 120000 is kept.
            this.TokenLifeTime = tokenLifetime < 60000 ? 1000 * 60 * 5 : tokenLifetime;
            // Constructing the provider therefore performs a network call and can throw
            // ApiAuthenticationException.
            this.RequestApiToken();
        }



        private void RequestApiToken()
        {
            // Missing settings throw with InvalidConnectionArguments before any request is sent.
            this.ValidateProperties();

            // Age is measured in local time against tokenCreatedDate. Because the check is >=, a
            // token exactly TokenLifeTime old is also renewed.
            if ((DateTime.Now - this.tokenCreatedDate).TotalMilliseconds >= this.TokenLifeTime)
            {
                var client = new RestClient(this.ServerUrl);
                client.AddDefaultParameter("email", this.Username);
                client.AddDefaultParameter("password", this.Password);

                RestRequest request = new RestRequest(String.Format("api/sessions"), Method.POST);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The token is cleared first, so an OK response without the header leaves no
                    // old token behind. In that case tokenCreatedDate keeps its previous value.
                    this.token = null;
                    // The header name must match exactly, and only the first matching header is
                    // used.
                    var accessToken = response.Headers.Where(x => x.Name == "x_access_token").FirstOrDefault();
                    if (accessToken != null)
                    {
                        this.token = Convert.ToString(accessToken.Value);
                        this.tokenCreatedDate = DateTime.Now;
                    }

                    // Set First, Last name, and Confirmation.
                    dynamic json = JObject.Parse(response.Content);
                    // The body must contain user.profile.firstName, user.profile.lastName and
                    // user.isConfirmed. If any of these paths is absent, the dynamic access throws
                    // at runtime.
                    firstName = (string)json.user.profile.firstName.Value;
                    lastName = (string)json.user.profile.lastName.Value;
                    bool confirmation = (bool)json.user.isConfirmed;

                    //Check for User Confirmation.
                    if (!confirmation)
                    {
                        // Token and names are already stored when this throws, so the provider
                        // still reports IsAuthenticated as true afterwards.
                        throw new ApiAuthenticationException("The user is valid but has not been confirmed yet.", ApiAuthenticationException.ApiAuthenticationErrorCode.UserIsNotConfirmed);
                    }
                }
                else
                {
                    // A non-OK response raises no exception. Clearing the token and resetting the
                    // date makes the next CreateHeaders call try again.
                    this.token = null;
                    this.tokenCreatedDate = DateTime.MinValue;
                }
            }
        }


        /// <summary>
        /// Checks ServerUrl, then Username, then Password, and only the first missing value is
        /// reported. The inner ArgumentNullException names that property.
        /// </summary>
        private void ValidateProperties()
        {

            if (String.IsNullOrWhiteSpace(this.ServerUrl))
            {
                throw new ApiAuthenticationException("Could not connect to server due to missing argument", new ArgumentNullException("ServerUrl"), ApiAuthenticationException.ApiAuthenticationErrorCode.InvalidConnectionArguments);
            }

            if (String.IsNullOrWhiteSpace(this.Username))
            {
                throw new ApiAuthenticationException("Could not connect to server due to missing argument", new ArgumentNullException("Username"), ApiAuthenticationException.ApiAuthenticationErrorCode.InvalidConnectionArguments);
            }

            if (String.IsNullOrWhiteSpace(this.Password))
            {
                throw new ApiAuthenticationException("Could not connect to server due to missing argument", new ArgumentNullException("Password"), ApiAuthenticationException.ApiAuthenticationErrorCode.InvalidConnectionArguments);
            }
        }

        public Dictionary<String, String> CreateHeaders(String method, String teamId = null, String contentType = null, Int32 contentLength = 0, String clientRequestId = null)
        {
            // A missing or expired token triggers a new login before the headers are built. If
            // that login fails, the token stays null and the header below is added with a null
            // value.
            if (String.IsNullOrWhiteSpace(this.token) || (DateTime.Now - this.tokenCreatedDate).TotalMilliseconds > this.TokenLifeTime)
            {
                this.RequestApiToken();
            }

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("x_access_token", this.token);

            if (!String.IsNullOrWhiteSpace(contentType))
            {
                headers.Add("Content-Type", contentType);
            }
            if (!String.IsNullOrWhiteSpace(clientRequestId))
            {
                headers.Add("x-fhc-client-request-id", clientRequestId);
            }

            return headers;
        }
    }
}
