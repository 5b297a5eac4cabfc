/*
 * Adds no credentials. The only header it can produce is the client request id, and the
 * user-profile properties throw, so its main contribution is the server URL.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Landevio.eBinder.AuthenticationProvider {
	public class NoOpAuthenticationProvider : IAuthenticationProvider {
		public NoOpAuthenticationProvider(string serverUrl) {
			ServerUrl = serverUrl;
		}
		public string ServerUrl { get; set; }
		public bool IsAuthenticated => throw new InvalidOperationException("Not supported");
		public string UserFirstName => throw new InvalidOperationException("Not supported");
		public string UserLastName => throw new InvalidOperationException("Not supported");

		public Dictionary<string, string> CreateHeaders(
			string method,
			string teamId = null,
			string contentType = null,
			int contentLength = 0,
			String clientRequestId = null
		) {
			// method, teamId, contentType and contentLength are ignored. A null or whitespace
			// clientRequestId yields an empty dictionary.
			var headers = new Dictionary<string, string>();

			if(!string.IsNullOrWhiteSpace(clientRequestId)) {
				headers.Add("x-fhc-client-request-id", clientRequestId);
			}

			return headers;
		}
	}
}
