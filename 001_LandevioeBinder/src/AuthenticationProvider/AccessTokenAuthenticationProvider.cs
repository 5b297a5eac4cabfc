/*
 * Sends a fixed bearer token as the Authorization header, with optional Content-Type and client
 * request id headers. The user-profile properties throw instead of returning a value.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Landevio.eBinder.AuthenticationProvider {
	public class AccessTokenAuthenticationProvider : IAuthenticationProvider {
		/// <summary>
		/// A lifetime below 60000, including the default 0, becomes 1500000. For example, 30000
		/// yields 1500000 and 90000 is kept. The creation time is taken at construction.
		/// </summary>
		public AccessTokenAuthenticationProvider(string serverUrl, string username, string accessToken, int tokenLifetime = 0) {
			ServerUrl = serverUrl;
			token = accessToken;
			this.username = username;
			tokenCreatedDate = DateTime.Now;
			tokenLifeTime = tokenLifetime < 60000 ? 1500000 : tokenLifetime;
		}
		public string ServerUrl { get; set; }
		public int tokenLifeTime;
		public bool IsAuthenticated => throw new InvalidOperationException("Not supported");
		public string UserFirstName => throw new InvalidOperationException("Not supported");
		public string UserLastName => throw new InvalidOperationException("Not supported");
		private DateTime tokenCreatedDate;
		private string username;
		private string token;

		public Dictionary<string, string> CreateHeaders(
			string method,
			string teamId = null,
			string contentType = null,
			int contentLength = 0,
			String clientRequestId = null
		)
		{
			// A null, empty or whitespace token fails here, before any header is built. Callers
			// see InvalidOperationException rather than a request without Authorization.
			if(string.IsNullOrWhiteSpace(token)) {
				throw new InvalidOperationException("The required Access Token is not available.");
			}

			var headers = new Dictionary<string, string>();
			headers.Add("Authorization", "Bearer " + token);
			if(!string.IsNullOrWhiteSpace(contentType)) {
				headers.Add("Content-Type", contentType);
			}

			if (!string.IsNullOrWhiteSpace(clientRequestId)) {
				headers.Add("x-fhc-client-request-id", clientRequestId);
			}

			return headers;
		}
	}
}
