using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Utilities;
using System.Dynamic;

namespace Landevio.eBinder.Clients
{
	public partial class ApiClient
	{
		/// <summary>
		/// [CONTROLLER] Request e-sign request. This base function can be called directly, but expects the caller to fill in the signatureRequests, updatedSignatureRequests, and signatureRequestIdsToCancel parameters.
		/// </summary>
		/// <param name="teamId">Id of the team that owns this document</param>
		/// <param name="documentId">Id of the document we are getting information about</param>
		/// <param name="version">Version of the document we are getting information about</param>
		/// <param name="comment">Comment from the sender</param>
		/// <param name="signatureRequests">List of e-signature requests for new e-signers</param>
		/// <param name="updatedSignatureRequests">List of updated e-signature requests for new e-signers</param>
		/// <param name="signatureRequestIdsToCancel">List of e-signature request ids to cancel</param>
		/// <returns><see cref="ResponseRequestDocumentSignature"/></returns>
		private Models.ResponseRequestDocumentSignature RequestDocumentSignaturesFoundation(string teamId, string documentId, int version, string comment, List<Models.SignatureRequestModel> signatureRequests = null, List<Models.UpdateSignatureRequestModel> updatedSignatureRequests = null, List<string> signatureRequestIdsToCancel = null)
		{
			// The document id must be a 24-character hex string, and it is checked before any
			// request is built, so a bad id never reaches the server.
			Validator.ValidateHex(documentId, nameof(documentId), 24);
			
			string path = $"/api/documents/{documentId}/versions/{version}/signatures";
			var method = Method.PATCH;
			IRestResponse response = null;
			try
			{
				var client = new RestClient(authenticationProvider.ServerUrl);
				var request = new RestRequest(path, method);
				
				dynamic body = new ExpandoObject();
				// A null list becomes an empty one, so the body always carries add, resend and
				// cancel. Each public wrapper fills only one of them, and the other two go out
				// empty.
				body.add = signatureRequests ?? new List<Models.SignatureRequestModel>();
				body.resend = updatedSignatureRequests ?? new List<Models.UpdateSignatureRequestModel>();
				body.cancel = signatureRequestIdsToCancel ?? new List<string>();
				// The version is sent twice, once in the path and once here as contentVersion.
				body.contentVersion = version;
				body.comment = comment;
				// The body is serialized once, and this same string is both sent and measured for
				// the headers. Build the body fully before creating the headers, or the length
				// they carry will not match what is sent.
				string content = JsonConvert.SerializeObject(body);
				request.AddJsonBody(content);
				// The headers depend on the method name, the team, the content type and the body
				// length. For example, a body serialized to 120 characters is passed as length
				// 120.
				foreach (var item in authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", content.Length, null))
				{
					// A new client is created for every call, so default headers added here do not
					// carry over to later requests.
					client.AddDefaultHeader(item.Key, item.Value);
				}

				response = client.Execute(request);

				try
				{
					// The result is discarded. This parse only makes sure the reply is a JSON
					// object, so an empty or non-JSON reply throws here and is logged rather than
					// turned into a result.
					JObject.Parse(response.Content);

					Models.ResponseRequestDocumentSignature result;
					switch ((int)response.StatusCode)
					{
						case 401:
							// The failed-login event is raised before the body is read, and the
							// caller still gets a result for a 401.
							OnAuthenticationFailed(EventArgs.Empty);
							result = JsonConvert.DeserializeObject<Models.ResponseRequestDocumentSignature>(response.Content);
							break;
						case 400:
						case 404:
							result = JsonConvert.DeserializeObject<Models.ResponseRequestDocumentSignature>(response.Content);
							break;
						case 200:
							result = JsonConvert.DeserializeObject<Models.ResponseRequestDocumentSignature>(response.Content);
							break;
						default:
							// Any status other than 200, 400, 401 or 404 is logged, but its body
							// is still turned into a result.
							log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", path, response.StatusCode);
							result = JsonConvert.DeserializeObject<Models.ResponseRequestDocumentSignature>(response.Content);
							break;
					}
					// Every status code produces the same result type, so the numeric code is
					// copied onto it. This is how callers tell a 400 or 404 apart from a 200.
					result.StatusCode = (int)response.StatusCode;
					return result;
				}
				catch (Exception ex)
				{
					log.ErrorFormat("Failed retrieving teams with error: {0}", ex.Message);
					throw ex;
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", path, response, ex);
				throw ex;
			}
		}

		/// <summary>
		/// [CONTROLLER] Request document e-sign request
		/// </summary>
		/// <param name="teamId">Id of the team that owns this document</param>
		/// <param name="documentId">Id of the document we are getting information about</param>
		/// <param name="version">Version of the document we are getting information about</param>
		/// <param name="comment">Comment from the sender</param>
		/// <param name="signatureRequests">List of e-signature requests for new e-signers</param>
		/// <returns><see cref="ResponseRequestDocumentSignature"/></returns>
		public Models.ResponseRequestDocumentSignature RequestDocumentSignatures(string teamId, string documentId, int version, string comment, List<Models.SignatureRequestModel> signatureRequests)
		{
			// Only new signers are sent, and resend and cancel go out as empty lists.
			return RequestDocumentSignaturesFoundation(teamId, documentId, version, comment, signatureRequests);
		}

		/// <summary>
		/// [CONTROLLER] Update e-sign request for a document
		/// </summary>
		/// <param name="teamId">Id of the team that owns this document</param>
		/// <param name="documentId">Id of the document we are getting information about</param>
		/// <param name="version">Version of the document we are getting information about</param>
		/// <param name="comment">Comment from the sender</param>
		/// <param name="updatedSignatureRequests">List of updated e-signature requests for new e-signers</param>
		/// <returns><see cref="ResponseRequestDocumentSignature"/></returns>
		public Models.ResponseRequestDocumentSignature UpdateDocumentSignatureRequests(string teamId, string documentId, int version, string comment, List<Models.UpdateSignatureRequestModel> updatedSignatureRequests)
		{
			// Only resends are sent, using a named argument so the list reaches the
			// updatedSignatureRequests parameter.
			return RequestDocumentSignaturesFoundation(teamId, documentId, version, comment, updatedSignatureRequests: updatedSignatureRequests);
		}

		/// <summary>
		/// [CONTROLLER] Cancel e-sign document signature request
		/// </summary>
		/// <param name="teamId">Id of the team that owns this document</param>
		/// <param name="documentId">Id of the document we are getting information about</param>
		/// <param name="version">Version of the document we are getting information about</param>
		/// <param name="comment">Comment from the sender</param>
		/// <param name="signatureRequestIdsToCancel">List of e-signature request ids to cancel</param>
		/// <returns><see cref="ResponseRequestDocumentSignature"/></returns>
		public Models.ResponseRequestDocumentSignature CancelDocumentSignatureRequests(string teamId, string documentId, int version, string comment, List<string> signatureRequestIdsToCancel)
		{
			// Only cancellations are sent, using a named argument so the list reaches
			// signatureRequestIdsToCancel.
			return RequestDocumentSignaturesFoundation(teamId, documentId, version, comment, signatureRequestIdsToCancel: signatureRequestIdsToCancel);
		}

		/// <summary>
		/// [CONTROLLER] Get necessary data to hand off to the signers for them to sign a document.
		/// </summary>
		/// <param name="teamId">Id of the team that owns this document</param>
		/// <param name="documentId">Id of the document we are getting information about</param>
		/// <param name="version">Version of the document we are getting information about</param>
		/// <returns><see cref="ResponseGetDocumentInfo"/></returns>
		public Models.ResponseGetDocumentInfo GetDocumentInfo(string teamId, string documentId, int version = 1)
		{
			// Here the team id must also be a 24-character hex string, as well as the document id.
			Validator.ValidateHex(teamId, nameof(teamId), 24);
			Validator.ValidateHex(documentId, nameof(documentId), 24);
			
			string path = $"/api/documents/{documentId}/versions/{version}";
			var method = Method.GET;
			IRestResponse response = null;
			try
			{
				var client = new RestClient(authenticationProvider.ServerUrl);
				var request = new RestRequest(path, method);
				// A GET sends no body, so the headers are built with a length of zero.
				var body = "";
				foreach (var item in authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", body.Length, null))
				{
					client.AddDefaultHeader(item.Key, item.Value);
				}

				response = client.Execute(request);

				try
				{
					// As with signature requests, a reply that is not a JSON object throws here
					// instead of producing a result.
					JObject.Parse(response.Content);

					Models.ResponseGetDocumentInfo result;

					switch ((int)response.StatusCode)
					{
						case 401:
							OnAuthenticationFailed(EventArgs.Empty);
							result = JsonConvert.DeserializeObject<Models.ResponseGetDocumentInfo>(response.Content);
							break;
						case 400:
						case 404:
							result = JsonConvert.DeserializeObject<Models.ResponseGetDocumentInfo>(response.Content);
							break;
						case 200:
							result = JsonConvert.DeserializeObject<Models.ResponseGetDocumentInfo>(response.Content);
							break;
						default:
							log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", path, response.StatusCode);
							result = JsonConvert.DeserializeObject<Models.ResponseGetDocumentInfo>(response.Content);
							break;
					}
					// The status code is copied onto the result so that callers can tell error
					// replies from success.
					result.StatusCode = (int)response.StatusCode;
					return result;
				}
				catch (Exception ex)
				{
					log.ErrorFormat("Failed retrieving teams with error: {0}", ex.Message);
					throw ex;
				}
			}
			catch (Exception ex)
			{
				log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", path, response, ex);
				throw ex;
			}
		}
	}
}
