/*
 * Sends study startup, signature request, role management and document upload calls to the eBinder
 * endpoint and turns the JSON replies into response models. The request methods share one path.
 * Each checks teamId with Validator.ValidateHex (StudyDocument skips this), builds a fresh
 * RestClient, copies the headers from CreateHeaders onto it as default headers, executes, then
 * reads the body before deserializing. Nested try blocks log a failure at both levels.
 * SignatureRequests, CancelSignatureRequests, UpdateSignatureRequests, StudyStartupV2 and
 * StudyDocument then rethrow, while StudyStartup and RoleManagement return null instead.
 * StudyDocument uses ValidateJsonResponse to check a reply against its status code before the
 * model is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Landevio.eBinder.Models;
using Landevio.eBinder.Utilities;
using ResponseStudyDocument = Landevio.eBinder.Models.Middleware.ResponseStudyDocument;

namespace Landevio.eBinder.Clients
{
    public partial class ApiClient
    {
        /// <summary>
        /// Checks only that the body can be read and discards the result. For 422, 401 and 403 the
        /// body must deserialize as ResponseBase.JsonErrorProperty; for any other status it must
        /// parse as a JSON object, so an array or malformed text makes JObject.Parse throw. Nothing
        /// is returned; a thrown exception is the only failure signal.
        /// </summary>
        public void ValidateJsonResponse(String Json, ResponseBase Base)
        {
            switch (Base.StatusCode)
            {
                case 422:
                case 401:
                case 403:
                    JsonConvert.DeserializeObject<ResponseBase.JsonErrorProperty>(Json);
                    break;
                default:
                    JObject result = JObject.Parse(Json);
                    break;
            }
        }


        public ResponseBase StudyStartupV2(string teamId, Object payload)
        {
            // This runs before the try blocks, so anything it throws reaches the caller without
            // being logged by this method.
            Validator.ValidateHex(teamId, "teamId", 24);
            var resourcePath = string.Format("/api/{0}/studystartup", teamId);
            Method method = Method.POST;
            String url = BaseUrl + resourcePath;
            String Json = String.Empty;

            try
            {
                // A new client is made on every call, so the default headers added below apply to
                // this one request only.
                RestClient client = new RestClient(EbinderEndpoint);
               
                // Json is still empty at this point, so the content length handed to CreateHeaders
                // is 0 whatever the payload size.
                var headers = this.CreateHeaders(method.ToString(), teamId, "application/json", Json.Length);

                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

      
                RestRequest request = new RestRequest(resourcePath, method);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(payload);
                IRestResponse response = client.Execute(request);
                Json = response.Content;
                try
                {
                    // Parsing first sends a body that is not a JSON object (an array, plain text,
                    // an empty string) to the inner catch before the wrapping below.
                    JObject result = JObject.Parse(response.Content);
                    log.ErrorFormat("Failed running study startup with response. {0}, {1}", response, Json);
                    // The raw body becomes the value of a studystartup key before it is read into
                    // ResponseBase. For example, a body {"id":"a1"} is deserialized from
                    // {"studystartup":{"id":"a1"}}.
                    Json = "{" + '"' + "studystartup" + '"' + ":" + Json + "}";
                    ResponseBase StudystartupResponseBase = JsonConvert.DeserializeObject<ResponseBase>(Json);
                    return StudystartupResponseBase;
                }
                catch (Exception e)
                {
                    // The failure is logged here and again by the outer catch, which also
                    // rethrows, so the caller receives the exception.
                    log.ErrorFormat("Failed running study startup with response. {0}, {1}", response, Json);
                    throw e;
                }               
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. Request payload is was. {2}. \n Error: {3}", resourcePath, Json, payload, e);
                throw e;
            }
            }

        public ResponseBase StudyStartup(string teamId, Object payload, string clientRequestId = null)
        {
            Validator.ValidateHex(teamId, "teamId", 24);
            // The format string has no placeholder, so the path is the same for every team. teamId
            // is used only for the hex check and the headers.
            var resourcePath = string.Format("/api/v3/studystartup", teamId);
            Method method = Method.POST;
            String url = BaseUrl + resourcePath;
            String Json = String.Empty;

            try
            {
                RestClient client = new RestClient(EbinderEndpoint);
              
                // The payload is serialized and read back so it can be handled as a JObject. A
                // payload that serializes to an array or a primitive makes this cast throw, and
                // the outer catch turns that into a null result.
                var jsonObject = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(payload));
                // This receives the same JObject instance that is attached as the request body
                // below.
                CheckJsonObectAndArrayProperties(jsonObject);
                var headers = this.CreateHeaders(method.ToString(), teamId, "application/json", Json.Length, clientRequestId);

                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                RestRequest request = new RestRequest(resourcePath, method);
                request.RequestFormat = DataFormat.Json;
                // The body is written by the project's own serializer wrapping a default
                // Newtonsoft JsonSerializer, not by RestSharp's built-in one.
                request.JsonSerializer = new Landevio.eBinder.RestSharp.Serializers.JsonSerializer(new JsonSerializer());
                request.AddJsonBody(jsonObject);
                IRestResponse response = client.Execute(request);
                Json = response.Content;
                try
                {
                    JObject result = JObject.Parse(response.Content);
                    log.ErrorFormat("Failed running study startup with response. {0}, {1}", response, Json);
                    Json = "{" + '"' + "studystartup" + '"' + ":" + Json + "}";
                    ResponseBase StudystartupResponseBase = JsonConvert.DeserializeObject<ResponseBase>(Json);
                    return StudystartupResponseBase;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed running study startup with error {0}. Response {1}, {2}", e, response, Json);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with Request payload. {1}. \n Error: {2}", resourcePath, payload, e);
                // Unlike StudyStartupV2, every failure ends here with a logged error and a null
                // result, including exceptions rethrown by the inner catch, so callers must check
                // for null.
                return null;
            }
        }

        /// <summary>
        /// Posts one JSON object holding caseId and the signature list. The serialized string
        /// supplies the content length and is read back into a JObject that becomes the body.
        /// </summary>
        public ResponseSignatureRequests SignatureRequests(string teamId, string caseId, List<SignatureRequestModel> signatures, string clientRequestId = null)
        {
            Validator.ValidateHex(teamId, "teamId", 24);
            var resourcePath = string.Format("/api/{0}/signatureRequests", teamId);
            Method method = Method.POST;
            String url = BaseUrl + resourcePath;

            var loopObject = new
            {
                caseId = caseId,
                signatures = signatures
            };

            String payload = JsonConvert.SerializeObject(loopObject);

            try
            {
                RestClient client = new RestClient(EbinderEndpoint);
                
                var jsonObject = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(payload);
           
                // Here the content length is the length of the serialized payload string, unlike
                // the study startup calls, which pass 0.
                var headers = this.CreateHeaders(method.ToString(), teamId, "application/json", payload.Length, clientRequestId);

                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }
                RestRequest request = new RestRequest(resourcePath, method);
                request.RequestFormat = DataFormat.Json;
                request.JsonSerializer = new Landevio.eBinder.RestSharp.Serializers.JsonSerializer(new JsonSerializer());
                request.AddJsonBody(jsonObject);
                IRestResponse response = client.Execute(request);

                try
                {
                    JObject result2 = JObject.Parse(response.Content);
                    ResponseSignatureRequests responseSignatureRequests = JsonConvert.DeserializeObject<ResponseSignatureRequests>(response.Content);
                    // The HTTP status is copied onto the model after deserializing, so callers get
                    // it whatever the body contains.
                    responseSignatureRequests.StatusCode = (int)response.StatusCode;
                    return responseSignatureRequests;
                }
                catch (Exception e)
                {
                    // Only the exception message is logged here. The outer catch logs the full
                    // exception again with the signature count and rethrows.
                    log.ErrorFormat("Failed running signature request with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. Request payload is was. {2}. \n Error: {3}", resourcePath, payload, signatures.Count, e);
                throw e;
            }
        }

        /// <summary>
        /// Follows the same flow as SignatureRequests, posting caseId and signatureIds to
        /// cancelSignatureRequests and stamping the HTTP status on the result.
        /// </summary>
        public ResponseCancelSignatureRequests CancelSignatureRequests(string teamId, string caseId, List<string> signatureIds, string clientRequestId = null)
        {
            Validator.ValidateHex(teamId, "teamId", 24);
            var resourcePath = string.Format("/api/{0}/cancelSignatureRequests", teamId);
            Method method = Method.POST;
            String url = BaseUrl + resourcePath;

            var loopObject = new
            {
                caseId = caseId,
                signatureIds = signatureIds
            };

            String payload = JsonConvert.SerializeObject(loopObject);

            try
            {
                RestClient client = new RestClient(EbinderEndpoint);

                var jsonObject = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(payload);

                var headers = this.CreateHeaders(method.ToString(), teamId, "application/json", payload.Length, clientRequestId);

                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }
                RestRequest request = new RestRequest(resourcePath, method);
                request.RequestFormat = DataFormat.Json;
                request.JsonSerializer = new Landevio.eBinder.RestSharp.Serializers.JsonSerializer(new JsonSerializer());
                request.AddJsonBody(jsonObject);
                IRestResponse response = client.Execute(request);

                try
                {
                    JObject result2 = JObject.Parse(response.Content);
                    ResponseCancelSignatureRequests responseCancelSignatureRequests = JsonConvert.DeserializeObject<ResponseCancelSignatureRequests>(response.Content);
                    responseCancelSignatureRequests.StatusCode = (int)response.StatusCode;
                    return responseCancelSignatureRequests;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed running cancel signature requests with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. Request payload is was. {2}. \n Error: {3}", resourcePath, payload, signatureIds.Count, e);
                throw e;
            }

        }

        /// <summary>
        /// Follows the same flow as SignatureRequests but uses PUT, with the
        /// UpdateSignatureRequestModel items under signatures.
        /// </summary>
        public ResponseUpdateSignatureRequests UpdateSignatureRequests(string teamId, string caseId, List<UpdateSignatureRequestModel> signatures, string clientRequestId = null)
        {
            Validator.ValidateHex(teamId, "teamId", 24);
            var resourcePath = string.Format("/api/{0}/updateSignatureRequests", teamId);
            Method method = Method.PUT;
            String url = BaseUrl + resourcePath;

            var loopObject = new
            {
                caseId = caseId,
                signatures = signatures
            };

            String payload = JsonConvert.SerializeObject(loopObject);

            try
            {
                RestClient client = new RestClient(EbinderEndpoint);

                var jsonObject = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(payload);

                var headers = this.CreateHeaders(method.ToString(), teamId, "application/json", payload.Length, clientRequestId);

                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }
                RestRequest request = new RestRequest(resourcePath, method);
                request.RequestFormat = DataFormat.Json;
                request.JsonSerializer = new Landevio.eBinder.RestSharp.Serializers.JsonSerializer(new JsonSerializer());
                request.AddJsonBody(jsonObject);
                IRestResponse response = client.Execute(request);

                try
                {
                    JObject result2 = JObject.Parse(response.Content);
                    ResponseUpdateSignatureRequests responseUpdateSignatureRequests = JsonConvert.DeserializeObject<ResponseUpdateSignatureRequests>(response.Content);
                    responseUpdateSignatureRequests.StatusCode = (int)response.StatusCode;
                    return responseUpdateSignatureRequests;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed running update signature requests with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. Request payload is was. {2}. \n Error: {3}", resourcePath, payload, signatures.Count, e);
                throw e;
            }
        }


/// <summary>
/// Sends the payload with PUT to the v2 role management path for the team. The reply is wrapped
/// under a rolemanagement key before deserializing, so a body {"added":2} is read from
/// {"rolemanagement":{"added":2}}.
/// </summary>
public ResponseRoleManagement RoleManagement(string teamId, Object payload, string clientRequestId)
{
    Validator.ValidateHex(teamId, "teamId", 24);
    var resourcePath = string.Format("/api/v2/{0}/rolemanagement", teamId);
    Method method = Method.PUT;
    String url = BaseUrl + resourcePath;
    String Json = String.Empty;

    try
    {
        RestClient client = new RestClient(EbinderEndpoint);
  
        // As in StudyStartupV2, Json is empty here, so the content length passed is 0.
        var headers = this.CreateHeaders(method.ToString(), teamId, "application/json", Json.Length, clientRequestId);

        foreach (var header in headers)
        {
            client.AddDefaultHeader(header.Key, header.Value);
        }

        RestRequest request = new RestRequest(resourcePath, method);
        request.RequestFormat = DataFormat.Json;
        request.AddJsonBody(payload);
        IRestResponse response = client.Execute(request);
        Json = response.Content;
        try
        {
            JObject result = JObject.Parse(Json);
            Console.WriteLine("Sending payload. {0}", Json);
            Json = "{" + '"' + "rolemanagement" + '"' + ":" + Json + "}";
            ResponseRoleManagement roleManagementResponseBase = JsonConvert.DeserializeObject<ResponseRoleManagement>(Json);
            return roleManagementResponseBase;
        }
        catch (Exception e)
        {
            // A body that is not a JSON object lands here. The exception is not rethrown, so
            // execution falls through to the null return below.
            log.ErrorFormat("All recipient's were not added to the ractions group, because they have already belong to the action group");
        }
    }
    catch (Exception e)
    {
        // Failures before parsing, including any from CreateHeaders or Execute, are logged here
        // and also end in the null return.
        log.ErrorFormat("Error while running `{0}` with response. {1}. Request payload is was. {2}. \n Error: {3}", resourcePath, Json, payload, e);
            }

            // This is reached only after one of the catch blocks ran, so null means either the
            // request or the reading of its reply failed.
            return null;
        }

        /// <summary>
        /// Uploads the buffer as a multipart part named document under fileName. teamId is passed
        /// only to CreateHeaders and is not checked with ValidateHex.
        /// </summary>
        public ResponseStudyDocument StudyDocument(string teamId, string studyId, string fileName, string path, byte[] buffer)
        {
            var resourcePath = string.Format("/apiv2/documents");
            Method method = Method.POST;
            String url = BaseUrl + resourcePath;
            String Json = String.Empty;
            IRestResponse response = null;

            try
            {
                RestClient client = new RestClient(EbinderEndpoint);

                // AlwaysMultipartFormData forces a multipart body even though the file is the only
                // content added.
                RestRequest request = new RestRequest(resourcePath, method) { AlwaysMultipartFormData = true };

                request.AddFileBytes("document", buffer, fileName, "application/octet-stream");

                // The length passed is the sum of the character lengths of each request
                // parameter's value converted to a string; null values count as 0.
                var headers = this.CreateHeaders(method.ToString(), teamId, "multipart/form-data", request.Parameters.Sum(x => x.Value != null ? x.Value.ToString().Count() : 0) );

                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }


                response = client.Execute(request);
                // This temporary ResponseBase only carries the status code into
                // ValidateJsonResponse. The returned ResponseStudyDocument does not receive a
                // StatusCode from it.
                var StudyDocumentResponseBase = new ResponseBase { StatusCode = (int)response.StatusCode };

                try
                {
                    this.ValidateJsonResponse(response.Content, StudyDocumentResponseBase);
                    // Reads the body into the middleware ResponseStudyDocument type through the
                    // alias declared at the top of the file.
                    return JsonConvert.DeserializeObject<ResponseStudyDocument>(response.Content);
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed running role management with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                // response is still null if the failure happened before Execute, so the log then
                // shows an empty response.
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

    }
}
