/*
 * Calls middleware endpoints for study startup, role management and study document upload. Both
 * the server URL and the request headers come from the IAuthenticationProvider given at
 * construction. Each method builds a fresh RestClient on ServerUrl, copies the provider's headers
 * onto it as default headers and executes one request. It then requires the reply to parse as a
 * JSON object, deserializes it into the matching Middleware model and copies the HTTP status onto
 * it. Failures are logged by an inner and an outer catch and then rethrown; these methods do not
 * return null the way ApiClient's StudyStartup and RoleManagement do.
 */
using System;
using System.Web;
using System.Net;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Landevio.eBinder.Models;
using Landevio.eBinder.Utilities;
using System.IO;
using Landevio.eBinder.AuthenticationProvider;

namespace Landevio.eBinder.Clients
{
    public class MiddlewareApiClient
    {
        public MiddlewareApiClient(IAuthenticationProvider authenticationProvider)
        {
            // A null provider is rejected here, so the methods below can use ServerUrl and
            // CreateHeaders without checking.
            this.authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
        }

        public Models.Middleware.ResponseStudyStartup StudyStartup(string teamId, Object payload, string clientRequestId = null)
        {
            // teamId is checked before the try, and the path carries no team, so teamId is
            // otherwise only passed to CreateHeaders.
            Validator.ValidateHex(teamId, "teamId", 24);
            var resourcePath = $"/api/studystartup";
            Method method = Method.POST;
            string json = null;

            IRestResponse response = null;

            try
            {
                // ServerUrl is read on every call, so changing it on the provider redirects later
                // calls.
                RestClient client = new RestClient(authenticationProvider.ServerUrl);
                RestRequest request = new RestRequest(resourcePath, method);

                // The payload is serialized here only to measure its length; AddJsonBody below
                // adds the body separately. With AccessTokenAuthenticationProvider, a blank token
                // makes CreateHeaders throw InvalidOperationException, which the outer catch logs
                // and rethrows.
                json = JsonConvert.SerializeObject(payload);

                // Headers that can be hooked through the authentication provider
                foreach (var header in authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", json.Length, clientRequestId))
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                request.RequestFormat = DataFormat.Json; // Standard Request Format Type for all requests in this client
                request.AddJsonBody(payload);

                // Execute request
                response = client.Execute(request);

                try
                {
                    // Parse response to JObject, throws exception if not valid
                    JObject result = JObject.Parse(response.Content);

                    Models.Middleware.ResponseStudyStartup responseObject;
                    // All three branches deserialize into the same type; the status code only
                    // decides whether an unexpected-status error is logged first. For example, a
                    // 500 with a JSON-object body is logged, still deserialized, and returned with
                    // StatusCode 500.
                    switch ((int)response.StatusCode)
                    {
                        case (int)HttpStatusCode.Unauthorized:
                        case (int)HttpStatusCode.Forbidden:
                        case 422:
                            responseObject = JsonConvert.DeserializeObject<Models.Middleware.ResponseStudyStartup>(response.Content);
                            break;

                        case (int)HttpStatusCode.Created:
                        case (int)HttpStatusCode.OK:
                            responseObject = JsonConvert.DeserializeObject<Models.Middleware.ResponseStudyStartup>(response.Content);
                            break;

                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                            responseObject = JsonConvert.DeserializeObject<Models.Middleware.ResponseStudyStartup>(response.Content);
                            break;
                    }

                    // Assign code to object (Not all responses return status code)
                    responseObject.StatusCode = (int)response.StatusCode;
                    return responseObject;
                }
                catch (Exception e)
                {
                    // Parse and deserialize failures are logged here with only the message, then
                    // again with the full exception by the outer catch before reaching the caller.
                    log.ErrorFormat("Failed running study startup with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                // response stays null when the failure happens before Execute, for example a throw
                // from CreateHeaders.
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Follows the same flow as StudyStartup but sends PATCH to the role management path and
        /// reads the reply into ResponseRoleManagement.
        /// </summary>
        public Models.Middleware.ResponseRoleManagement RoleManagement(string teamId, Object payload, string clientRequestId)
        {
            Validator.ValidateHex(teamId, "teamId", 24);
            var resourcePath = $"/api/rolemanagement";
            Method method = Method.PATCH;
            string json = null;

            IRestResponse response = null;

            try
            {
                RestClient client = new RestClient(authenticationProvider.ServerUrl);
                RestRequest request = new RestRequest(resourcePath, method);

                // Headers that can be hooked through the authentication provider
                json = JsonConvert.SerializeObject(payload); // Used to calculate content length
                foreach (var header in authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", json.Length, clientRequestId))
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                request.RequestFormat = DataFormat.Json; // Standard Request Format Type for all requests in this client
                request.AddJsonBody(payload);

                // Execute request
                response = client.Execute(request);

                try
                {
                    // Parse response to JObject, throws exception if not valid
                    JObject result = JObject.Parse(response.Content);

                    Models.Middleware.ResponseRoleManagement responseObject;
                    // Status handling matches StudyStartup. 401, 403, 422, 200 and 201 pass
                    // without logging, any other code is logged, and every case is deserialized.
                    switch ((int)response.StatusCode)
                    {
                        case (int)HttpStatusCode.Unauthorized:
                        case (int)HttpStatusCode.Forbidden:
                        case 422:
                            responseObject = JsonConvert.DeserializeObject<Models.Middleware.ResponseRoleManagement>(response.Content);
                            break;

                        case (int)HttpStatusCode.Created:
                        case (int)HttpStatusCode.OK:
                            responseObject = JsonConvert.DeserializeObject<Models.Middleware.ResponseRoleManagement>(response.Content);
                            break;

                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                            responseObject = JsonConvert.DeserializeObject<Models.Middleware.ResponseRoleManagement>(response.Content);
                            break;
                    }

                    // Assign code to object (Not all responses return status code)
                    responseObject.StatusCode = (int)response.StatusCode;
                    return responseObject;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed running role management with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Uploads the buffer as the multipart part named file, with StudyId and Path as form
        /// fields. teamId is not validated and goes only to the header provider. No client request
        /// id is passed, so neither provider in this project adds that header.
        /// </summary>
        public Models.Middleware.ResponseStudyDocument StudyDocument(string teamId, string studyId, string fileName, string path, byte[] buffer)
        {
            var resourcePath = $"/api/studydocument";
            Method method = Method.POST;
            IRestResponse response = null;

            try
            {
                RestClient client = new RestClient(authenticationProvider.ServerUrl);

                // Forcing multipart keeps the file and the two form fields in one multipart body.
                RestRequest request = new RestRequest(resourcePath, method) { AlwaysMultipartFormData = true };

                request.AddFileBytes("file", buffer, fileName, "application/octet-stream");
                request.AddParameter("StudyId", studyId, ParameterType.GetOrPost);
                request.AddParameter("Path", path, ParameterType.GetOrPost);

                // Headers that can be hooked through the authentication provider
                var json = ""; // Used to calculate content length
                // The provider receives the multipart type with length 0; the transport adds the
                // boundary.
                foreach (var header in authenticationProvider.CreateHeaders(method.ToString(), teamId, "multipart/form-data", json.Length))
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                // Execute request
                response = client.Execute(request);

                try
                {
                    // Parse response to JObject, throws exception if not valid
                    JObject result = JObject.Parse(response.Content);

                    Models.Middleware.ResponseStudyDocument responseObject;
                    // This switch follows the same status rules as the other two methods: any code
                    // other than 401, 403, 422, 200 or 201 is logged, and the body is deserialized
                    // either way.
                    switch ((int)response.StatusCode)
                    {
                        case (int)HttpStatusCode.Unauthorized:
                        case (int)HttpStatusCode.Forbidden:
                        case 422:
                            responseObject = JsonConvert.DeserializeObject<Models.Middleware.ResponseStudyDocument>(response.Content);
                            break;

                        case (int)HttpStatusCode.Created:
                        case (int)HttpStatusCode.OK:
                            responseObject = JsonConvert.DeserializeObject<Models.Middleware.ResponseStudyDocument>(response.Content);
                            break;

                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                            responseObject = JsonConvert.DeserializeObject<Models.Middleware.ResponseStudyDocument>(response.Content);
                            break;
                    }

                    // Assign code to object (Not all responses return status code)
                    responseObject.StatusCode = (int)response.StatusCode;
                    return responseObject;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed running role management with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Assigned only by the constructor, which rejects null. It supplies ServerUrl and the
        /// headers for every call.
        /// </summary>
        private IAuthenticationProvider authenticationProvider;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
