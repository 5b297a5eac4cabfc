/*
 * Moves one document into a destination binder, and optionally a folder, by sending an
 * authenticated JSON PATCH to the eBinder documents endpoint. The IDs are validated first, then
 * the request body is built and serialized. Authentication headers are generated from that body
 * and attached, and the request is sent. The response is mapped onto a ResponseMoveDocument
 * according to its status code. Exceptions are logged and rethrown, not swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Landevio.eBinder.Models;
using Landevio.eBinder.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Landevio.eBinder.Clients
{
    public partial class ApiClient
    {
        /// <summary>
        /// Moves a document to another binder and, optionally, folder.
        /// </summary>
        /// <param name="documentId">
        ///     String representing a document ID
        /// </param>
        /// <param name="destinationBinderId">
        ///     String representing a binder ID
        /// </param>
        /// <param name="destinationFolderId">
        ///     String representing a folder ID
        /// </param>
        /// <returns>
        /// The result of the move operation.
        /// </returns>
        /// <exception cref="Exception">Raise exception at error</exception>
        public ResponseMoveDocument MoveDocument(string documentId, string destinationBinderId, string destinationFolderId) {
            // Each ID is checked with a length argument of 24; the folder uses the optional
            // variant because it may be left out.
            Validator.ValidateHex(documentId, "documentId", 24);
            Validator.ValidateHex(destinationBinderId, "destinationBinderId", 24);
            Validator.ValidateOptionalHex(destinationFolderId, "destinationFolderId", 24);

            // setup the URI to hit eBinder with.
            var uri = string.Format("/api/documents", documentId);
            var content = "";

            // Set up the method of query to eBinder server
            var requestType = Method.PATCH;

            IRestResponse response = null;
            try {
                var client = new RestClient(authenticationProvider.ServerUrl);
                var request = new RestRequest(uri, requestType);
                // The single ID is wrapped so the payload carries a documentIds array, and
                // allVersion is always sent as false.
                var documentIds = new List<string>() { documentId };
                var destination = new { documentIds = documentIds.ToArray(), binderId = destinationBinderId, folderId = destinationFolderId, allVersion = false };
                var destinationWithoutFolder = new { documentIds = documentIds.ToArray(), binderId = destinationBinderId, allVersion = false };

                // A null, empty or whitespace folder ID selects the payload with no folderId key
                // at all, e.g. folder "  " gives only documentIds, binderId and allVersion.
                content = !string.IsNullOrWhiteSpace(destinationFolderId) ? JsonConvert.SerializeObject(destination) : JsonConvert.SerializeObject(destinationWithoutFolder);
                
                // Setup the headers in order to do an authenticate call.
                var headers = authenticationProvider.CreateHeaders(requestType.ToString(), null, "application/json", content.Length, null);
                // The headers depend on the serialized content length, so this must follow
                // serialization. They become defaults on a client created fresh for this call.
                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(content);

                response = client.Execute(request);
                try {
                    // Parsing happens before the switch, so a non-JSON body throws here. The inner
                    // catch logs and rethrows it, and the outer catch then logs it again.
                    dynamic jsonParsed = JObject.Parse(response.Content);
                    ResponseMoveDocument result;
                    // STATUS: 401. Unauthorized response
                    switch ((int) response.StatusCode) {
                        case 401:
                            // Authentication-failure subscribers are notified before the 401 body
                            // is still deserialized and returned to the caller.
                            OnAuthenticationFailed(EventArgs.Empty);
                            result = JsonConvert.DeserializeObject<ResponseMoveDocument>(response.Content);
                            break;
                        case 400:
                        case 404:
                            result = JsonConvert.DeserializeObject<ResponseMoveDocument>(response.Content);
                            break;
                        case 200:
                            result = JsonConvert.DeserializeObject<ResponseMoveDocument>(response.Content);
                            // A 200 can still report failures in an errors array. Only the first
                            // entry's payload status code, error and message are copied onto the
                            // result.
                            if ((jsonParsed.errors != null) && (jsonParsed.errors.Count > 0)) {
                                dynamic rJson = ((JArray)jsonParsed.errors)[0];
                                result.StatusCode = rJson.error.output.payload.statusCode;
                                result.Error = rJson.error.output.payload.error;
                                result.Message = rJson.error.output.payload.message;
                            }
                            break;
                        default:
                            // Unexpected status codes are logged but not thrown; the body is
                            // deserialized and returned like the other cases.
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", uri, response.StatusCode);
                            result = JsonConvert.DeserializeObject<ResponseMoveDocument>(response.Content);
                            break;

                    }
                    return result;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed retrieving teams with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                // The response is null here if the failure happened before Execute returned.
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", uri, response, e);
                throw e;
            }
    }
    }
}
