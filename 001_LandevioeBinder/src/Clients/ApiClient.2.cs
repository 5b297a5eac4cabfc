/*
 * Wraps REST endpoints on the server at authenticationProvider.ServerUrl: approve/reject preview
 * and cancel, file downloads, team listing and membership, binder listing and lookup, and browsing
 * binders or folders. Each call builds a new RestClient and RestRequest and gets headers from
 * authenticationProvider.CreateHeaders for the HTTP method, an optional team id, the content type
 * and the body length. It adds those headers to the client, executes the request, and maps the
 * status code to a typed response whose StatusCode is then set to the HTTP code. A 401 also raises
 * OnAuthenticationFailed before the body is read. IsUserInTeam may call GetUserIdFromEmail, which
 * calls GetTeamUsers, DoesBinderExist calls GetBinders, and BrowseBinder and BrowseFolder pass
 * through to Browse. On failure IsUserInTeam and Browse rethrow, while the other request methods
 * log and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Reflection;
using System.Text.RegularExpressions;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Extensions;
using RestSharp.Serializers;

using Landevio.eBinder.Models;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Utilities;

namespace Landevio.eBinder.Clients
{
    public partial class ApiClient
    {
        #region methods

        #region Action groups endpoint
        /// <summary>
        /// Posts the document list and external creator email as JSON to the ApproveReject preview
        /// endpoint. A 200 reply is treated as a file: RawBytes becomes Buffer, the name comes from
        /// Content-Disposition, and two request-id headers are copied. For 400, 401, 403, 404 or
        /// any other code, the JSON body is deserialized into the same ResponseDownloadFile type.
        /// Any exception, including no reply or an empty body, is logged and turns into a null
        /// return.
        /// </summary>
        public ResponseDownloadFile PreviewActionGroupApproveReject(List<ApproveRejectDocumentAttributes> documents, string externalCreatorEmail)
        {
            // The action type is fixed, so the path is always
            // "/api/action-groups/ApproveReject/preview".
            string actionType = "ApproveReject";
            string resourcePath = string.Format(
                "/api/action-groups/{0}/preview", actionType);
   
            var httpMethod = Method.POST;

            IRestResponse response = null;

            try
            {
                // A new client is built on every call, so the default headers added below apply
                // only to this one request and do not pile up across calls.
                var client = new RestClient(authenticationProvider.ServerUrl);
                var request = new RestRequest(
                    string.Format("{0}", resourcePath),
                    httpMethod);
                // The request model carries both arguments unchanged; neither the list nor the
                // email is checked before it is sent.
                var exec = new RequestExecuteActionGroupApproveReject() { Documents = documents, ExternalCreatorEmail = externalCreatorEmail };
                request.RequestFormat = DataFormat.Json;
                // AddBody on the next line uses this serializer, which wraps a default Newtonsoft
                // JsonSerializer, rather than the serializer RestSharp uses by default.
                request.JsonSerializer = new eBinder.RestSharp.Serializers.JsonSerializer(new  Newtonsoft.Json.JsonSerializer());
                request.AddBody(exec);

                // The model is serialized a second time here only to get a length for
                // CreateHeaders. Length is the character count of this string and may differ from
                // what the request serializer writes.
                var content = JsonConvert.SerializeObject(exec);
                // POST is passed as the method name with a null team id, so these headers are
                // built without team scope, unlike the team-based GET calls further down.
                foreach(KeyValuePair<string, string> keyValuePair 
                        in authenticationProvider.CreateHeaders(httpMethod.ToString(), null, "application/json", content.Length, null))
                {
                    client.AddDefaultHeader(keyValuePair.Key, keyValuePair.Value);
                }

                // RestSharp's Execute reports transport failures on the response object instead of
                // throwing, so the checks that follow must inspect the result.
                response = client.Execute(request);
                // A status of 0 means no HTTP reply was received at all, for example when the host
                // cannot be reached. The throw goes to the outer catch, so the caller gets null.
                if ((int)response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        resourcePath);

                    throw new InvalidOperationException(
                        "There was no response from the endpoint");
                }
                // This check runs for every status, including 200. A successful download with an
                // empty body is treated as a failure and returns null.
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        resourcePath, (int)response.StatusCode);

                    throw new InvalidOperationException(
                        "There was no response from the endpoint");
                }

                ResponseDownloadFile result;
                switch (response.StatusCode)
                {
                    // Subscribers to the authentication-failed event are notified first, then the
                    // error body is still parsed and returned like any other error.
                    case System.Net.HttpStatusCode.Unauthorized: // 401
                        OnAuthenticationFailed(EventArgs.Empty);
                        result = JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                    case System.Net.HttpStatusCode.BadRequest: // 400
                    case System.Net.HttpStatusCode.Forbidden: // 403
                    case System.Net.HttpStatusCode.NotFound: // 404
                        result = JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                    case System.Net.HttpStatusCode.OK: // 200
                        // Header names are compared without regard to case. If the
                        // Content-Disposition header is absent, FileName stays null.
                        Parameter contentDisposition = ((new List<Parameter>(response.Headers))
                                                                .Find(x => string.Equals(x.Name, "content-disposition", StringComparison.OrdinalIgnoreCase)));
                        string fileName = null;

                        if (contentDisposition != null)
                        {
                            // System.Net.Mime.ContentDisposition parses the header value. If it
                            // throws on a malformed value, the outer catch returns null; there is
                            // no regex fallback here as in the teamId overload of
                            // DownloadDocument.
                            var reader = new ContentDisposition(contentDisposition.Value.ToString());
                            // UrlDecode comes from RestSharp.Extensions and undoes
                            // percent-encoding, for example "Q1%20report.pdf" becomes "Q1
                            // report.pdf".
                            fileName = reader.FileName.UrlDecode();
                        }


                        // The request-id headers are matched by exact name, unlike
                        // Content-Disposition. Each header is searched once to test whether it
                        // exists and again to read its value; if it is absent, the field is null.
                        result = new ResponseDownloadFile
                        {
                            Buffer = response.RawBytes,
                            FileName = fileName,
                            RequestId = (response.Headers.Where(x => x.Name == "x-fhc-request-id").FirstOrDefault()) != null ? (new List<Parameter>(response.Headers)).Find(x => x.Name == "x-fhc-request-id").Value.ToString() : null,
                            ExtendedRequestId = (response.Headers.Where(x => x.Name == "x-fhc-extended-request-id").FirstOrDefault() != null ? (new List<Parameter>(response.Headers)).Find(x => x.Name == "x-fhc-extended-request-id").Value.ToString() : null)
                        };
                        break;
                    default:
                        log.ErrorFormat(
                        "A call to `{0}` returned unexpected status code. {1}",
                        resourcePath, response.StatusCode);

                        result = JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                }
                // The HTTP code replaces whatever StatusCode the body may have carried. If the
                // body deserializes to null (for example the literal "null"), this line throws and
                // the catch returns null.
                result.StatusCode = (int)response.StatusCode;
                return result;
            }
            catch (Exception e)
            {
                // response is still null here when the failure happened before Execute, for
                // example inside CreateHeaders, so the log then shows an empty response.
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}",
                                resourcePath,
                                response,
                                e);
                // A null return covers every failure after the method starts, so callers must
                // check for null before reading StatusCode.
                return null;
            }

        }

        /// <summary>
        /// DELETE /api/action-groups/ApproveReject/cancel/:approveRejectInProgressId event to cancel approve reject execution
        /// </summary>
        /// <param name="externalId">The external ID of the approve reject execution</param>
        /// <param name="externalUserEmail">The external user email</param>
        /// <returns>cancelApproveRejectWorkflow instance model with status</returns>
        public ResponseCancelApproveRejectWorkflow CancelWorkflowApproveReject(string externalId, string externalUserEmail)
        {
            string actionType = "ApproveReject";
            // externalId goes into the path as given, with no validation. For example, "abc" gives
            // "/api/action-groups/ApproveReject/cancel/abc".
            string resourcePath = string.Format("/api/action-groups/{0}/cancel/{1}", actionType, externalId);

            var httpMethod = Method.DELETE;

            IRestResponse response = null;

            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);
                var request = new RestRequest(
                    string.Format("{0}", resourcePath),
                    httpMethod);
                // DELETE carries no body, so the user email travels as a query string parameter.
                request.AddParameter("externalUserEmail", externalUserEmail, ParameterType.QueryString);
                request.RequestFormat = DataFormat.Json;
                request.JsonSerializer = new eBinder.RestSharp.Serializers.JsonSerializer(new Newtonsoft.Json.JsonSerializer());

                // With no body the length passed to CreateHeaders is 0.
                var content = "";

                foreach (KeyValuePair<string, string> keyValuePair in authenticationProvider.CreateHeaders(httpMethod.ToString(), null, "application/json", content.Length, null))
                {
                    client.AddDefaultHeader(keyValuePair.Key, keyValuePair.Value);
                }

                response = client.Execute(request);
                if ((int)response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        resourcePath);

                    throw new InvalidOperationException(
                        "There was no response from the endpoint");
                }
                // A cancel that answers with a status but no body is treated as a failure, and the
                // method returns null.
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        resourcePath, (int)response.StatusCode);

                    throw new InvalidOperationException(
                        "There was no response from the endpoint");
                }

                ResponseCancelApproveRejectWorkflow result;
                switch (response.StatusCode)
                {
                    case System.Net.HttpStatusCode.Unauthorized: // 401
                        OnAuthenticationFailed(EventArgs.Empty);
                        result = JsonConvert.DeserializeObject<ResponseCancelApproveRejectWorkflow>(response.Content);
                        break;
                    case System.Net.HttpStatusCode.BadRequest: // 400
                    case System.Net.HttpStatusCode.Forbidden: // 403
                    case System.Net.HttpStatusCode.NotFound: // 404
                    // Only this method lists 409 among the expected codes. In the other methods a
                    // 409 falls to the default branch, which logs it as unexpected but still
                    // deserializes the body.
                    case System.Net.HttpStatusCode.Conflict: // 409
                        result = JsonConvert.DeserializeObject<ResponseCancelApproveRejectWorkflow>(response.Content);
                        break;
                    // On success the JSON body is deserialized like the error cases; no file
                    // handling applies here.
                    case System.Net.HttpStatusCode.OK: // 200
                        result = JsonConvert.DeserializeObject<ResponseCancelApproveRejectWorkflow>(response.Content);
                        break;
                    default:
                        log.ErrorFormat(
                        "A call to `{0}` returned unexpected status code. {1}",
                        resourcePath, response.StatusCode);

                        result = JsonConvert.DeserializeObject<ResponseCancelApproveRejectWorkflow>(response.Content);
                        break;
                }
                result.StatusCode = (int)response.StatusCode;
                return result;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}",
                                resourcePath,
                                response,
                                e);
                return null;
            }
        }
        #endregion Action groups endpoint

        /// <summary>
        /// GET /api/download/{external-id} event downloads a file
        /// </summary>
        /// <param name="externalId">external ID</param>
        /// <returns>file attributes with buffer</returns>
        public ResponseDownloadFile DownloadDocument(string externalId)
        {
            // Validation sits outside the try, so any exception it raises reaches the caller
            // instead of becoming a null return.
            Validator.ValidateNonNullString(externalId, "externalId", -1);

            // The id becomes part of the path, for example "/api/download/abc".
            string resourcePath = string.Format(
                "/api/download/{0}", externalId);

            var httpMethod = Method.GET;

            IRestResponse response = null;

            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(
                    string.Format("{0}", resourcePath),
                    httpMethod);
               
                // GET has no body, so the length given to CreateHeaders is 0, with no team id.
                var content = "";

                foreach (KeyValuePair<string, string> keyValuePair
                        in authenticationProvider.CreateHeaders(httpMethod.ToString(), null, "application/json", content.Length, null))
                {
                    client.AddDefaultHeader(keyValuePair.Key, keyValuePair.Value);
                }


                response = client.Execute(request);
                if ((int)response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        resourcePath);

                    throw new InvalidOperationException(
                        "There was no response from the endpoint");
                }
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        resourcePath, (int)response.StatusCode);

                    throw new InvalidOperationException(
                        "There was no response from the endpoint");
                }

                ResponseDownloadFile result;
                switch (response.StatusCode)
                {
                    case System.Net.HttpStatusCode.Unauthorized: // 401
                        OnAuthenticationFailed(EventArgs.Empty);
                        result = JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                    case System.Net.HttpStatusCode.BadRequest: // 400
                    case System.Net.HttpStatusCode.Forbidden: // 403
                    case System.Net.HttpStatusCode.NotFound: // 404
                        result = JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                    case System.Net.HttpStatusCode.OK: // 200
                        // The header name is matched without regard to case, and FileName stays
                        // null when the header is absent.
                        Parameter contentDisposition = ((new List<Parameter>(response.Headers))
                                                                .Find(x => string.Equals(x.Name, "content-disposition", StringComparison.OrdinalIgnoreCase)));
                        string fileName = null;

                        if (contentDisposition != null)
                        {
                            var reader = new ContentDisposition(contentDisposition.Value.ToString());
                            fileName = reader.FileName.UrlDecode();
                        }


                        // Unlike the preview method, no request-id headers are copied into this
                        // result.
                        result = new ResponseDownloadFile
                        {
                            Buffer = response.RawBytes,
                            FileName = fileName
                        };
                        break;
                    default:
                        log.ErrorFormat(
                        "A call to `{0}` returned unexpected status code. {1}",
                        resourcePath, response.StatusCode);

                        result = JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                }
                result.StatusCode = (int)response.StatusCode;
                return result;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}",
                                resourcePath,
                                response,
                                e);
                return null;
            }
        }

        /// <summary>
        /// GET /api/download downloads a file from eBinder
        /// </summary>
        /// <param name="teamId">external team Id</param>
        /// <param name="binderId">external binder ID</param>
        /// <param name="documentId">external document ID</param>
        /// <param name="version">document version</param>
        /// <param name="includeSignature">bool include signature</param>
        /// <returns>ResponseDownloadFile instance file buffer</returns>
        public ResponseDownloadFile DownloadDocument(
            string teamId, string binderId, string documentId, int version, bool includeSignature = false)
        {
            // Only documentId is validated. teamId and binderId are sent as given, and the check
            // runs outside the try, so its exceptions reach the caller.
            Validator.ValidateHex(documentId, "documentId", -1);
            // Version 0 is accepted; any negative version throws before a request is built.
            if (version < 0)
            {
                throw new ArgumentException("Invalid version", "version");
            }

            // With no placeholders, string.Format just returns the literal path; the ids travel in
            // the query string below.
            string resourcePath = string.Format(
                "/api/download");

            var httpMethod = Method.GET;

            IRestResponse response = null;

            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);
                var request = new RestRequest(
                    string.Format("{0}", resourcePath),
                    httpMethod);
                // Team, binder, document id, version and the signature flag are sent as query
                // parameters. The single documentId is sent under the name "documentIds".
                request.AddParameter("teamId", teamId, ParameterType.QueryString);
                request.AddParameter("binderId", binderId, ParameterType.QueryString);
                request.AddParameter("documentIds", documentId, ParameterType.QueryString);
                request.AddParameter("version", version, ParameterType.QueryString);
                request.AddParameter("includeSignature", includeSignature, ParameterType.QueryString);

                var content = "";

                foreach (KeyValuePair<string, string> keyValuePair
                        in authenticationProvider.CreateHeaders(httpMethod.ToString(), null, "application/json", content.Length, null))
                {
                    client.AddDefaultHeader(keyValuePair.Key, keyValuePair.Value);
                }

                response = client.Execute(request);
                if ((int)response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        resourcePath);

                    throw new InvalidOperationException(
                        "There was no response from the endpoint");
                }
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        resourcePath, (int)response.StatusCode);

                    throw new InvalidOperationException(
                        "There was no response from the endpoint");
                }

                ResponseDownloadFile result;
                switch (response.StatusCode)
                {
                    case System.Net.HttpStatusCode.Unauthorized: // 401
                        OnAuthenticationFailed(EventArgs.Empty);
                        result = JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                    case System.Net.HttpStatusCode.BadRequest: // 400
                    case System.Net.HttpStatusCode.Forbidden: // 403
                    case System.Net.HttpStatusCode.NotFound: // 404
                        result = JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                    case System.Net.HttpStatusCode.OK: // 200
                        Parameter contentDisposition = ((new List<Parameter>(response.Headers))
                                                                .Find(x => string.Equals(x.Name, "content-disposition", StringComparison.OrdinalIgnoreCase)));
                        string fileName = null;

                        if (contentDisposition != null)
                        {
                            // The structured parse is tried first. If it throws on a value it
                            // cannot read, the regex below extracts the file name instead of
                            // losing the whole download.
                            try
                            {
                                var reader = new ContentDisposition(contentDisposition.Value.ToString());
                                fileName = reader.FileName.UrlDecode();
                            }
                            catch (Exception)
                            {
                                // "filename", then any characters other than ';', '=' or newline
                                // (so "filename*" also matches), then '='. The value is either a
                                // quoted run ending in the same quote character (group 2 with
                                // backreference \2) or everything up to ';' or newline. Group 1
                                // holds the value.
                                Regex reFileName = new Regex("filename[^;=\\n]*=((['\"]).*?\\2|[^;\\n]*)");
                                // Match finds the first occurrence. For 'attachment;
                                // filename="a%20b.pdf"', group 1 is "\"a%20b.pdf\"", which the
                                // next step turns into "a b.pdf".
                                Match match = reFileName.Match(contentDisposition.Value.ToString());
                                if (match.Success)
                                {
                                    // Only double quotes are trimmed, so a single-quoted value
                                    // keeps its quotes before URL decoding.
                                    fileName = match.Groups[1].Value.Trim(new[] { '"' }).UrlDecode();
                                }
                            }
                        }


                        // If neither parse found a name, FileName is null while Buffer still holds
                        // the bytes.
                        result = new ResponseDownloadFile
                        {
                            Buffer = response.RawBytes,
                            FileName = fileName
                        };
                        break;
                    default:
                        log.ErrorFormat(
                        "A call to `{0}` returned unexpected status code. {1}",
                        resourcePath, response.StatusCode);

                        result = JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                }
                result.StatusCode = (int)response.StatusCode;
                return result;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}",
                                resourcePath,
                                response,
                                e);
                return null;
            }
        }

        /// <summary>
        /// GET /api/teams event to obtain teams from eBinder
        /// </summary>
        /// <returns>teams</returns>
        public ResponseGetTeams GetTeams()
        {
            // Lists teams without any arguments; no team id is sent to CreateHeaders.
            string resourcePath = "/api/teams";

            var httpMethod = Method.GET;

            IRestResponse response = null;
            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);
                var request = new RestRequest(
                    resourcePath,
                    httpMethod);

                var content = "";

                foreach (KeyValuePair<string, string> keyValuePair in authenticationProvider.CreateHeaders(httpMethod.ToString(), null, "application/json", content.Length, null))
                {
                    // Header names are lowercased before they are added, unlike every other method
                    // here; values are unchanged.
                    client.AddDefaultHeader(keyValuePair.Key.ToLowerInvariant(), keyValuePair.Value);
                }

                // This method has no status-0 or empty-body checks; the JSON parse below takes
                // their place.
                response = client.Execute(request);
                try
                {
                    // The parsed object is discarded. The call only proves that the body is a JSON
                    // object: an empty body, an array or an HTML page throws here, and the inner
                    // catch returns null.
                    JObject.Parse(response.Content);

                    ResponseGetTeams result;
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Unauthorized:// 401
                            OnAuthenticationFailed(EventArgs.Empty);
                            result = JsonConvert.DeserializeObject<ResponseGetTeams>(response.Content);
                            break;
                        case System.Net.HttpStatusCode.BadRequest: // 400
                        // 403 is not listed here, so it falls to the default branch, which logs it
                        // as unexpected.
                        case System.Net.HttpStatusCode.NotFound: // 404
                            result = JsonConvert.DeserializeObject<ResponseGetTeams>(response.Content);
                            break;
                        case System.Net.HttpStatusCode.OK: // 200
                            result = JsonConvert.DeserializeObject<ResponseGetTeams>(response.Content);
                            break;
                        default:
                            log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}",
                            resourcePath, response.StatusCode);

                            result = JsonConvert.DeserializeObject<ResponseGetTeams>(response.Content);
                            break;
                    }
                    result.StatusCode = (int)response.StatusCode;
                    return result;
                }
                catch (System.Exception ex)
                {
                    // The inner catch logs only the message and returns null. The outer catch
                    // covers failures in client setup, header creation or Execute.
                    log.ErrorFormat("Failed retrieving teams with error: {0}", ex.Message);
                    return null;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}",
                                resourcePath,
                                response,
                                e);
                return null;
            }
        }

        /// <summary>
        /// GET /api/teams/{team-id}/users/{userId} event to check if a user is a team member
        /// </summary>
        /// <param name="teamId">user team Id</param>
        /// <param name="email">user email</param>
        /// <param name="userId">user external ID</param>
        /// <returns>is user in team instance</returns>
        public ResponseIsUserInTeam IsUserInTeam(string teamId, string email = null, string userId = null)
        {
            // Both ids are validated before any lookup or request, and the exceptions reach the
            // caller.
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateOptionalHex(userId, "userId", 24);

            // At least one of email or userId must be non-empty; either one alone is enough.
            if (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(userId))
            {
                throw new ArgumentNullException("email and userId cannot be null or empty at the same time.  One of them is required.");
            }

            // if email is provided the userId is requested to API
            if(!string.IsNullOrEmpty(email))
            {
                // Email takes precedence: a userId passed in is overwritten by the lookup, which
                // returns null when no matching user is found or when the lookup reports an error.
                userId = GetUserIdFromEmail(teamId, email);
            }

            // if user is not in Team there isn't userId, so I send a invalid one simulating a non existing userId
            if (string.IsNullOrWhiteSpace(userId))
            {
                userId = "999999999999999999999999";
            }

            // Using the placeholder id still sends the request, so a missing user comes back as
            // the server's reply and status code rather than as an exception.
            string resourcePath = string.Format(
                "/api/teams/{0}/users/{1}", teamId, userId);

            var httpMethod = Method.GET;

            IRestResponse response = null;

            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);
                var request = new RestRequest(
                    resourcePath,
                    httpMethod);
               
                var content = string.Empty;

                // teamId is passed to CreateHeaders here, unlike the download and team-listing
                // calls, which pass null.
                foreach (var keyValuePair in authenticationProvider.CreateHeaders(httpMethod.ToString(), teamId, "application/json", content.Length, null))
                {
                    client.AddDefaultHeader(keyValuePair.Key, keyValuePair.Value);
                }

                response = client.Execute(request);
                try
                {
                    // As in GetTeams, this only checks that the body is a JSON object; a failure
                    // goes to the inner catch.
                    JObject.Parse(response.Content);

                    ResponseIsUserInTeam result;
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Unauthorized: // 401
                            OnAuthenticationFailed(EventArgs.Empty);
                            result = JsonConvert.DeserializeObject<ResponseIsUserInTeam>(response.Content);
                            break;
                        case System.Net.HttpStatusCode.BadRequest: // 400
                        // 403 again falls through to the default branch and is logged as
                        // unexpected.
                        case System.Net.HttpStatusCode.NotFound: // 404
                            result = JsonConvert.DeserializeObject<ResponseIsUserInTeam>(response.Content);
                            break;
                        case System.Net.HttpStatusCode.OK: // 200
                            result = JsonConvert.DeserializeObject<ResponseIsUserInTeam>(response.Content);
                            break;
                        default:
                            log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}",
                            resourcePath, response.StatusCode);

                            result = JsonConvert.DeserializeObject<ResponseIsUserInTeam>(response.Content);
                            break;
                    }
                    result.StatusCode = (int)response.StatusCode;
                    return result;
                }
                catch (System.Exception ex)
                {
                    log.ErrorFormat("Failed retrieving team membership with error: {0}", ex.Message);
                    // The exception is rethrown, caught again by the outer catch, logged a second
                    // time and thrown once more. Callers therefore see exceptions, never null.
                    throw ex;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}",
                                resourcePath,
                                response,
                                e);
                throw e;
            }
        }

        /// <summary>
        /// Helper method which retrieves the first userId filtered by email
        /// </summary>
        /// <param name="teamId">team external ID</param>
        /// <param name="email">email to search for</param>
        /// <returns>the associated user ID</returns>
        public string GetUserIdFromEmail(string teamId, string email)
        {
            // A null, empty or whitespace email throws before any request; teamId is not checked
            // here.
            if(string.IsNullOrWhiteSpace(email))
            {
                throw new ArgumentNullException("email");
            }

            // A single GetTeamUsers call with the email as a filter and the fixed arguments 20 and
            // 1. Only the items it returns are searched below.
            ResponseGetUsers resGetUsers = GetTeamUsers(teamId, 20, 1, email);

            // An error from the listing is logged with its Message, or with Error when Message is
            // null, and is treated the same as "not found".
            if (resGetUsers.HasError)
            {
                log.ErrorFormat("Error while retrieving Team Users: {0}", resGetUsers.Message ?? resGetUsers.Error);
                return null;
            }

            if (resGetUsers.Items.Count == 0)
            {
                return null;
            }

            UserModel user = resGetUsers.Items.Find(x => !string.IsNullOrWhiteSpace(x.Email) && x.Email.Equals(email, StringComparison.InvariantCultureIgnoreCase));

            if (user == null)
            {
                return null;
            }

            // Returns that user's Id. Every miss returns null, which IsUserInTeam replaces with
            // its placeholder id.
            return user.Id;
        }

        /// <summary>
        /// GET /api/teams/{team-id}/binders event to retrieve binder Ids and friendly names
        /// </summary>
        /// <param name="teamId">team external ID</param>
        /// <returns>response get binders which includes array of object ContainerModel</returns>
        public ResponseGetBinders GetBinders(string teamId)
        {
            // Validation runs outside the try, so a bad teamId throws to the caller rather than
            // returning null.
            Validator.ValidateHex(teamId, "teamId", 24);

            string resourcePath = string.Format(
                "/api/teams/{0}/binders", teamId);

            var httpMethod = Method.GET;

            IRestResponse response = null;
            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);
                var request = new RestRequest(
                    resourcePath,
                    httpMethod);

                var content = "";
                
                // The team id is passed to CreateHeaders, and GET sends a body length of 0.
                foreach (var keyValuePair in authenticationProvider.CreateHeaders(httpMethod.ToString(), teamId, "application/json", content.Length, null))
                {
                    client.AddDefaultHeader(keyValuePair.Key, keyValuePair.Value);
                }

                response = client.Execute(request);
                try
                {
                    // Proves the body is a JSON object before the status is mapped; any failure
                    // goes to the inner catch below.
                    JObject.Parse(response.Content);

                    ResponseGetBinders result;
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Unauthorized: // 401
                            OnAuthenticationFailed(EventArgs.Empty);
                            result = JsonConvert.DeserializeObject<ResponseGetBinders>(response.Content);
                            break;
                        case System.Net.HttpStatusCode.BadRequest: // 400
                        // 403 is not listed, so it falls to the default branch.
                        case System.Net.HttpStatusCode.NotFound: // 404
                            result = JsonConvert.DeserializeObject<ResponseGetBinders>(response.Content);
                            break;
                        case System.Net.HttpStatusCode.OK: // 200
                            result = JsonConvert.DeserializeObject<ResponseGetBinders>(response.Content);
                            break;
                        default:
                            log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}",
                            resourcePath, response.StatusCode);

                            result = JsonConvert.DeserializeObject<ResponseGetBinders>(response.Content);
                            break;
                    }
                    result.StatusCode = (int)response.StatusCode;
                    return result;
                }
                catch (System.Exception ex)
                {
                    log.ErrorFormat("Failed retrieving teams with error: {0}", ex.Message);
                    // A JSON or deserialize failure returns null; DoesBinderExist reports it as
                    // an error.
                    return null;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}",
                                resourcePath,
                                response,
                                e);
                // Failures in setup, header creation or Execute also return null, so a null from
                // this method does not say which step failed.
                return null;
            }
        }

        /// <summary>
        /// GET /api/teams/{team-id}/binders event attributes to look for an existing binder by its name
        /// </summary>
        /// <param name="teamId">team external ID</param>
        /// <param name="binderName">binder friendly name</param>
        /// <returns>bool if binderName exists</returns>
        public ResponseDoesBinderExist DoesBinderExist(string teamId, string binderName)
        {
            // Both arguments are checked before the listing is requested; their exceptions reach
            // the caller.
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateNonNullString(binderName, "binderName", -1);

            // Starts with the defaults: Exists false and Binder null, which stay that way on the
            // error path.
            ResponseDoesBinderExist resDoesBinderExists = new ResponseDoesBinderExist();

            // This is a full binder listing for the team; the name match is done on the client
            // side. A listing that failed without a reply counts as an error.
            ResponseGetBinders resGetBinders = GetBinders(teamId) ?? new ResponseGetBinders { Error = "No valid response from the binders listing." };

            // If went wrong, populate responseDoesBinderExist and returns
            if (resGetBinders.HasError) 
            {
                // Error, StatusCode and Message are copied from the listing, so the caller sees
                // the listing's failure as its own.
                resDoesBinderExists.Error = resGetBinders.Error;
                resDoesBinderExists.StatusCode = resGetBinders.StatusCode;
                resDoesBinderExists.Message = resGetBinders.Message;
                return resDoesBinderExists;
            }
        
            // If success, checks if exists and populates resDoesBinderExists 
            ContainerModel binder = resGetBinders.Binders.FindLast(x => string.Equals(x.Name, binderName, System.StringComparison.InvariantCultureIgnoreCase));
            resDoesBinderExists.Binder = binder;
            // Exists is true exactly when a binder was found, and Binder holds that model.
            resDoesBinderExists.Exists = binder == null ? false : true;

            return resDoesBinderExists;
        }

        /// <summary>
        /// GET /api/teams/{team-id}/browse?objectId={binderId}&objectType=binder returns the items contained at binder level
        /// </summary>
        /// <param name="teamId">team external ID</param>
        /// <param name="binderId">binder ID to search for, this is a externalId obtained from GetBinders</param>
        /// <param name="includeDocs">bool include Documents attribute within response</param>
        /// <param name="includeDecorations">bool include Decorations attribute within response</param>
        /// <returns>response browse instance</returns>
        public ResponseBrowse BrowseBinder(string teamId, string binderId, bool includeDocs = false, bool includeDecorations = false)
        {
            // Passes ObjectTypeEnum.Binder, so Browse sends objectType=binder with the same
            // validation and failure behavior.
            return Browse(teamId, binderId, ObjectTypeEnum.Binder, includeDocs, includeDecorations);
        }

        /// <summary>
        /// GET /api/teams/{team-id}/browse?objectId={folderId}&objectType=folder returns the items contained at folder level
        /// </summary>
        /// <param name="teamId">team external ID</param>
        /// <param name="folderId">folder external ID</param>
        /// <param name="includeDocs">bool include Documents attribute within response</param>
        /// <param name="includeDecorations">bool include Decorations attribute within response</param>
        /// <returns>response browse instance</returns>
        public ResponseBrowse BrowseFolder(string teamId, string folderId, bool includeDocs = false, bool includeDecorations = false)
        {
            // Passes ObjectTypeEnum.Folder, so Browse sends objectType=folder; folderId must pass
            // the same hex check as a binder id.
            return Browse(teamId, folderId, ObjectTypeEnum.Folder, includeDocs, includeDecorations);
        }

        /// <summary>
        /// GET /api/teams/{team-id}/browse?objectId={objectId}&objectType=binder|folder returns the items contained in the given object
        /// </summary>
        /// <param name="teamId">team external ID</param>
        /// <param name="objectId">binder/folder external id</param>
        /// <param name="objectType">Binder, Folder</param>
        /// <param name="includeDocs">bool include Documents attribute within response</param>
        /// <param name="includeDecorations">bool include Decorations attribute within response</param>
        /// <returns>response browse instance</returns>
        public ResponseBrowse Browse(string teamId, string objectId, ObjectTypeEnum objectType, bool includeDocs = false, bool includeDecorations = false)
        {
            // Both ids are validated before the request, outside the try, so their exceptions
            // reach the caller.
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateHex(objectId, "objectId", 24);

            string resourcePath = string.Format(
                "/api/teams/{0}/browse", teamId);

            var httpMethod = Method.GET;

            IRestResponse response = null;
            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);

                // The query values are added as client default parameters rather than request
                // parameters. Because the client is new on each call, they apply only to this
                // request.
                client.AddDefaultParameter("objectId", objectId, ParameterType.QueryString);
                // The enum name is lowercased, for example Binder becomes "binder" and Folder
                // becomes "folder".
                client.AddDefaultParameter("objectType", objectType.ToString().ToLowerInvariant(), ParameterType.QueryString);
                // Booleans are sent as lowercase text, so true is sent as "true" and false as
                // "false".
                client.AddDefaultParameter("includeDocs", includeDocs.ToString().ToLowerInvariant(), ParameterType.QueryString);
                client.AddDefaultParameter("includeDecorations", includeDecorations.ToString().ToLowerInvariant(), ParameterType.QueryString);

                var request = new RestRequest(
                    resourcePath,
                    httpMethod);
                
                var content = "";

                // The team id is passed to CreateHeaders, while the browse target goes only in the
                // query string.
                foreach (var keyValuePair in authenticationProvider.CreateHeaders(httpMethod.ToString(), teamId, "application/json", content.Length, null))
                {
                    client.AddDefaultHeader(keyValuePair.Key, keyValuePair.Value);
                }

                response = client.Execute(request);
                try
                {
                    // Only a body that parses as a JSON object reaches the status mapping;
                    // anything else throws into the inner catch.
                    JObject.Parse(response.Content);

                    ResponseBrowse result;
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Unauthorized: // 401
                            OnAuthenticationFailed(EventArgs.Empty);
                            result = JsonConvert.DeserializeObject<ResponseBrowse>(response.Content);
                            break;
                        case System.Net.HttpStatusCode.BadRequest: // 400
                        // 403 is not listed, so it falls to the default branch, which logs it and
                        // still deserializes the body.
                        case System.Net.HttpStatusCode.NotFound: // 404
                            result = JsonConvert.DeserializeObject<ResponseBrowse>(response.Content);
                            break;
                        case System.Net.HttpStatusCode.OK: // 200
                            result = JsonConvert.DeserializeObject<ResponseBrowse>(response.Content);
                            break;
                        default:
                            log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}",
                            resourcePath, response.StatusCode);

                            result = JsonConvert.DeserializeObject<ResponseBrowse>(response.Content);
                            break;
                    }
                    result.StatusCode = (int)response.StatusCode;
                    return result;
                }
                catch (System.Exception ex)
                {
                    log.ErrorFormat("Failed retrieving teams with error: {0}", ex.Message);
                    // As in IsUserInTeam, the exception is rethrown and logged again by the outer
                    // catch, so Browse, BrowseBinder and BrowseFolder report failures as
                    // exceptions.
                    throw ex;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}",
                                resourcePath,
                                response,
                                e);
                // Unlike GetTeams and GetBinders, a failure here never becomes a null return.
                throw e;
            }
        }

        #endregion methods
    }
}
