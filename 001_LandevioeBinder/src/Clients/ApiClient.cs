/*
 * Wraps an HTTP API for templates and for an approve-or-reject action group, turning typed
 * arguments into REST requests and JSON replies into response objects. Every call follows the same
 * path: build a fresh RestClient on the provider's server URL, add parameters or a body, copy the
 * headers the authentication provider creates for that HTTP method, execute, reject a missing
 * status or blank body, then build the result by status code and stamp the numeric status on it.
 * The only shared state is the authentication provider set in the constructor, and a 401 from any
 * endpoint raises AuthenticationFailed before the body is parsed. Convenience overloads turn
 * simple arguments into tag and attribute lists and delegate to the general overloads.
 * GetTemplates and the action group call log and return null on failure, while the other calls log
 * and rethrow.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Models;
using Landevio.eBinder.Utilities;
using Newtonsoft.Json;
using RestSharp;
using JsonSerializer = Landevio.eBinder.RestSharp.Serializers.JsonSerializer;

namespace Landevio.eBinder.Clients
{
    public partial class ApiClient
    {
        /// <summary>
        /// Set once by the constructor and never reassigned in this code, so it is non-null for the
        /// object's life; it supplies the server URL and the per-request headers for every call,
        /// and its concrete type decides how IsAuthenticated and the user name properties behave.
        /// </summary>
        private IAuthenticationProvider authenticationProvider;

        /// <summary>
        /// Event fired when authentication fails.
        /// </summary>
        public event EventHandler AuthenticationFailed;

        /// <summary>
        /// Raise <see cref="AuthenticationFailed"/> event
        /// </summary>
        /// <param name="e"><see cref="EventArgs"/></param>
        void OnAuthenticationFailed(EventArgs e)
        {
            // Handlers receive null as the sender rather than this client, and the
            // null-conditional call skips raising when nobody has subscribed; it runs
            // synchronously, before the 401 body is deserialized.
            AuthenticationFailed?.Invoke(null, e);
        }

        /// <summary>
        /// Check if user is authenticated. For access token authentication a test call to the API is performed.
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                // Only the JWT provider's own flag is used in this branch; no request is made.
                if (this.authenticationProvider is JWTAuthenticationProvider)
                {
                    return authenticationProvider?.IsAuthenticated == true;
                }
                else if (this.authenticationProvider is AccessTokenAuthenticationProvider)
                {
                    // With an access-token provider, each read of this property makes a network
                    // request through GetCurrentUser, so reading it repeatedly repeats that call.
                    var response = GetCurrentUser();
                    return response.HasError == false && response.User != null;
                }

                // Any other provider type reports false, whether or not its requests would
                // succeed.
                return false;
            }
        }


        /// <summary>
        /// Get's first name of logged user. Throws exception if client is not authenticated with JWTAuthenticationProvider.
        /// </summary>
        public string UserFirstName
        {
            get
            {
                // The name comes from the JWT provider itself; with any other provider the getter
                // throws instead of returning null.
                if (this.authenticationProvider is JWTAuthenticationProvider)
                {
                    return authenticationProvider?.UserFirstName;
                }

                throw new InvalidOperationException("UserFirstName cannot be used with non JWTAuthenticationProvider.");
            }
        }


        /// <summary>
        /// Get's last name of logged user. Throws exception if client is not authenticated with JWTAuthenticationProvider.
        /// </summary>
        public string UserLastName
        {
            get
            {
                // Same rule as UserFirstName: only a JWT provider can answer, and every other
                // provider type leads to the exception below.
                if (this.authenticationProvider is JWTAuthenticationProvider)
                {
                    return authenticationProvider?.UserLastName;
                }

                throw new InvalidOperationException("UserLastName cannot be used with non JWTAuthenticationProvider.");
            }
        }


        /// <summary>
        /// Initialize Api Client. 
        /// </summary>
        /// <param name="authenticationProvider">Authentication provider used for the server url and request headers</param>
        public ApiClient(IAuthenticationProvider authenticationProvider)
        {
            // Rejecting null here is what lets every request method below dereference
            // authenticationProvider without further checks.
            if (authenticationProvider == null)
            {
                throw new ArgumentNullException("authenticationProvider");
            }

            this.authenticationProvider = authenticationProvider;
        }

        #region Template

        /// <summary>
        /// Returns a list of templates.
        /// </summary>
        /// <param name="facets">Facets and their values to be used on searching for the templates.</param>
        /// <returns><see cref="ResponseGetTemplates"/></returns>
        public ResponseGetTemplates GetTemplates(Dictionary<string, string> facets)
        {
            // Pairs are copied in the dictionary's enumeration order; keys are unique, so this
            // overload cannot send two values for the same facet, which the list overload allows.
            // A null dictionary throws at the foreach before any request is built.
            var facetList = new List<KeyValuePair<string, string>>();
            foreach (var (facet, value) in facets)
            {
                facetList.Add(new KeyValuePair<string, string>(facet, value));
            }

            // Result and failure behaviour are those of the list overload, including a null return
            // on error.
            return GetTemplates(facetList);
        }


        /// <summary>
        /// Returns a list of templates.
        /// </summary>
        /// <param name="facets">List of facets to be used on searching for the templates.</param>
        /// <returns><see cref="ResponseGetTemplates"/></returns>
        public ResponseGetTemplates GetTemplates(List<KeyValuePair<string, string>> facets)
        {
            var path = $"/api/templates";

            var method = Method.GET;
            // Declared outside the try so the catch block can include whatever response was
            // received in its log message; it stays null when the failure happens before Execute
            // returns.
            IRestResponse response = null;

            try
            {
                // A new client is built for each call, so the default headers added below apply to
                // this request only and never carry over to the next call.
                var client = new RestClient(authenticationProvider.ServerUrl);


                var request = new RestRequest($"{path}", method);
                foreach (var (k, v) in facets)
                {
                    // Pairs with a null, empty or whitespace key or value are dropped silently.
                    // Each kept pair adds a facet and a value query parameter in that order, so
                    // they alternate; for example [(study, A1), (type, ""), (form, SF)] yields
                    // facet=study&value=A1&facet=form&value=SF.
                    if (!string.IsNullOrWhiteSpace(k) && !string.IsNullOrWhiteSpace(v))
                    {
                        request.AddQueryParameter("facet", k);
                        request.AddQueryParameter("value", v);
                    }
                }

                // Headers are created fresh for each call from the HTTP method name alone, with no
                // content type or length.
                foreach (var (k, v) in authenticationProvider.CreateHeaders(method.ToString()))
                {
                    client.AddDefaultHeader(k, v);
                }

                // HTTP error codes come back in the response rather than as exceptions; the checks
                // below sort them out.
                response = client.Execute(request);


                // A status of 0 means no HTTP response was received, for example when the host
                // cannot be reached; the exception is caught below, so this overload ends by
                // returning null.
                if (response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        path);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                // Any status with a blank body, including 200, is treated the same as no response,
                // because every branch below needs JSON content to deserialize.
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        path, (int) response.StatusCode);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResponseGetTemplates getSearchDocumentResult;
                // Every branch deserializes the body into the same type; the cases differ only in
                // side effects, with 401 raising AuthenticationFailed first and unlisted codes
                // logged as errors. Callers must read StatusCode to tell a result list from an
                // error body.
                switch ((int) response.StatusCode)
                {
                    case 401:
                        OnAuthenticationFailed(EventArgs.Empty);
                        getSearchDocumentResult =
                            JsonConvert.DeserializeObject<ResponseGetTemplates>(response.Content);
                        break;
                    case 400:
                    case 404:
                        getSearchDocumentResult =
                            JsonConvert.DeserializeObject<ResponseGetTemplates>(response.Content);
                        break;
                    case 200:
                        getSearchDocumentResult =
                            JsonConvert.DeserializeObject<ResponseGetTemplates>(response.Content);
                        break;
                    default:
                        log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}", path, response.StatusCode);
                        getSearchDocumentResult =
                            JsonConvert.DeserializeObject<ResponseGetTemplates>(response.Content);
                        break;
                }

                // If the body deserializes to null, as the JSON text null does, this line throws
                // and the failure is handled by the catch like any other error.
                getSearchDocumentResult.StatusCode = (int) response.StatusCode;

                return getSearchDocumentResult;
            }
            catch (Exception e)
            {
                // Transport failures, blank bodies, parse errors and header creation errors all
                // end here; response is logged as received, or as null if Execute was never
                // reached, and the caller gets null rather than an exception.
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", path, response, e);

                return null;
            }
        }


        /// <summary>
        /// Returns the template by template id. 
        /// </summary>
        /// <param name="templateId"></param>
        /// <returns><see cref="ResponseGetTemplate"/></returns>
        public ResponseGetTemplate GetTemplate(string templateId)
        {
            // Called outside the try with 24 as the length, so whatever it throws reaches the
            // caller without the log entry the catch would write.
            Validator.ValidateHex(templateId, nameof(templateId), 24);

            var path = $"/api/templates/{templateId}";

            var method = Method.GET;
            IRestResponse response = null;

            try
            {
                // Same pattern as GetTemplates: fresh client, provider headers for GET, then the
                // 0-status and blank-body checks.
                var client = new RestClient(authenticationProvider.ServerUrl);

                
                var request = new RestRequest($"{path}", method);

                foreach (var (k, v) in authenticationProvider.CreateHeaders(method.ToString()))
                {
                    client.AddDefaultHeader(k, v);
                }

                response = client.Execute(request);


                if (response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        path);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        path, (int) response.StatusCode);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResponseGetTemplate getTemplateResponse;
                // Unlike GetTemplates, an unexpected status code is not returned to the caller:
                // the body is deserialized, the code logged, and an exception thrown.
                switch ((int) response.StatusCode)
                {
                    case 401:

                        OnAuthenticationFailed(EventArgs.Empty);
                        getTemplateResponse =
                            JsonConvert.DeserializeObject<ResponseGetTemplate>(response.Content);
                        break;
                    case 400:
                    case 404:
                        getTemplateResponse =
                            JsonConvert.DeserializeObject<ResponseGetTemplate>(response.Content);
                        break;
                    case 200:
                        getTemplateResponse =
                            JsonConvert.DeserializeObject<ResponseGetTemplate>(response.Content);

                        break;
                    default:
                        // The deserialized value is discarded by the throw below; a body that is
                        // not valid JSON makes deserialization throw first, so the status log line
                        // is skipped in that case.
                        getTemplateResponse =
                            JsonConvert.DeserializeObject<ResponseGetTemplate>(response.Content);
                        log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}", path, response.StatusCode);
                        throw new InvalidOperationException("Method returned unexpected status code.");
                }

                // StatusCode is written on the deserialized object, so a 404 body comes back as a
                // ResponseGetTemplate whose StatusCode is 404.
                getTemplateResponse.StatusCode = (int) response.StatusCode;

                return getTemplateResponse;
            }
            catch (Exception e)
            {
                // The exception is logged with the path and response and then thrown again, so
                // callers of GetTemplate must handle exceptions rather than a null result.
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", path, response, e);

                throw e;
            }
        }

        /// <summary>
        /// Downloads a template by provided template id
        /// </summary>
        /// <param name="templateId"></param>
        /// <returns><see cref="ResponseDownloadFile"/></returns>
        public ResponseDownloadFile DownloadTemplate(string templateId)
        {
            // Same 24-length check as GetTemplate, done before the try and so not logged on
            // failure.
            Validator.ValidateHex(templateId, nameof(templateId), 24);

            var path = $"/api/templates/{templateId}/file";

            var method = Method.GET;
            IRestResponse response = null;

            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);

                
                var request = new RestRequest($"{path}", method);

                foreach (var (k, v) in authenticationProvider.CreateHeaders(method.ToString()))
                {
                    client.AddDefaultHeader(k, v);
                }

                response = client.Execute(request);


                if (response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        path);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                // The blank-content check also applies to the file bytes: a 200 reply with an
                // empty file is reported as no response and ends in an exception.
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        path, (int) response.StatusCode);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResponseDownloadFile getTemplateResponse;
                // Error statuses carry JSON and are deserialized; only 200 carries the file, whose
                // bytes are taken raw and never parsed.
                switch ((int) response.StatusCode)
                {
                    case 401:

                        OnAuthenticationFailed(EventArgs.Empty);
                        getTemplateResponse =
                            JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                    case 400:
                    case 404:

                        getTemplateResponse =
                            JsonConvert.DeserializeObject<ResponseDownloadFile>(response.Content);
                        break;
                    case 200:
                        // The header name is matched without regard to case.
                        Parameter parameter = response.Headers.ToList()
                            .Find(x => string.Equals(x.Name, "content-disposition", StringComparison.OrdinalIgnoreCase));
// Check if header was provided and carried right data.
                        string fileName = null;
                        // Without the header the result still has the bytes but a null FileName.
                        if (parameter != null)
                        {
                            // ContentDisposition throws a FormatException on a malformed header
                            // value, which the catch logs and rethrows.
                            ContentDisposition cd =
                                new ContentDisposition(parameter.Value.ToString());

                            // The file name is URL-decoded, so a header filename of
                            // report%20v2.pdf becomes report v2.pdf.
                            fileName = global::RestSharp.Extensions.MonoHttp.HttpUtility.UrlDecode(cd.FileName);
                        }

                        // Buffer holds the body exactly as received, with no decoding.
                        getTemplateResponse = new ResponseDownloadFile()
                        {
                            Buffer = response.RawBytes,
                            FileName = fileName
                        };
                        break;
                    default:
                        log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}", path,
                            response.StatusCode);

                        // Unlike the error cases, an unexpected status produces no result object;
                        // the exception goes to the catch and is rethrown.
                        throw new InvalidOperationException("Method returned unexpected status code.");
                }

                // For 200 this is the object built above with the raw bytes; for 400, 401 and 404
                // it is the parsed error body.
                getTemplateResponse.StatusCode = (int) response.StatusCode;

                return getTemplateResponse;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", path, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Create new template.
        /// </summary>
        /// <param name="templateName">Template name</param>
        /// <param name="fileName">Template file name</param>
        /// <param name="buffer">Template file content</param>
        /// <param name="studyNumbers">Study numbers</param>
        /// <param name="description">Template description</param>
        /// <param name="templateCreatedBy">Template creator</param>
        /// <param name="formType">SF, EF, LAAR</param>
        /// <param name="investigatorType">IN, SP</param>
        /// <param name="multipleSignatures">Multiple signatures allowed.</param>
        /// <returns><see cref="ResponseCreateTemplate"/></returns>
        public ResponseCreateTemplate CreateTemplate(byte[] buffer, string fileName, string templateName,
            string description,
            string templateCreatedBy,
            List<string> studyNumbers,
            // Attributes
            bool multipleSignatures,
            // Tags
            string formType = null,
            string investigatorType = null)
        {
            // A tag is added only when its value has non-whitespace text, so an empty or blank
            // formType or investigatorType is left out of the request entirely.
            List<SimpleKeyValue> tags = new List<SimpleKeyValue>();
            if (!string.IsNullOrWhiteSpace(formType))
            {
                tags.Add(new SimpleKeyValue()
                {
                    Key = "formType",
                    Value = formType
                });
            }

            if (!string.IsNullOrWhiteSpace(investigatorType))
            {
                tags.Add(new SimpleKeyValue()
                {
                    Key = "investigatorType",
                    Value = investigatorType
                });
            }

            var attributes = new List<SimpleKeyValue>();
            // This attribute is always sent, written with bool.ToString, so true becomes True and
            // false becomes False.
            attributes.Add(
                new SimpleKeyValue()
                {
                    Key = "multipleSignatures",
                    Value = multipleSignatures.ToString(),
                });

            // Tags may be an empty list here; the general overload then omits the tags field.
            return CreateTemplate(buffer, fileName, templateName, description, templateCreatedBy, studyNumbers, tags,
                attributes);
        }

        /// <summary>
        /// Create new template.
        /// </summary>
        /// <param name="templateName">Template name</param>
        /// <param name="fileName">Template file name</param>
        /// <param name="buffer">Template file content</param>
        /// <param name="studyNumbers">Study numbers</param>
        /// <param name="description">Template description</param>
        /// <param name="templateCreatedBy">Template creator</param>
        /// <param name="tags">List of Tags</param>
        /// <param name="attributes">List of Attributes</param>
        /// <returns><see cref="ResponseCreateTemplate"/></returns>
        public ResponseCreateTemplate CreateTemplate(byte[] buffer, string fileName, string templateName,
            string description,
            string templateCreatedBy,
            List<string> studyNumbers,
            List<SimpleKeyValue> tags = null,
            List<SimpleKeyValue> attributes = null)
        {
            var path = $"/api/templates";

            var method = Method.POST;
            IRestResponse response = null;

            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);


                // Multipart form data sends every parameter as its own form part alongside the
                // file.
                var request = new RestRequest($"{path}", method)
                {
                    AlwaysMultipartFormData = true
                };
                request.AddParameter("name", templateName,
                    ParameterType.GetOrPost);

                // A null list is replaced by an empty one, so studyNumbers is always sent as JSON
                // array text, [] at minimum; a list of S1 and S2 is sent as ["S1","S2"].
                studyNumbers = studyNumbers ?? new List<string>();
                var serializedStudyNumbers = JsonConvert.SerializeObject(studyNumbers);
                request.AddParameter("studyNumbers", serializedStudyNumbers,
                    ParameterType.GetOrPost);

                // description and templateCreatedBy are added unconditionally, whatever their
                // value.
                request.AddParameter("description", description,
                    ParameterType.GetOrPost);

                request.AddParameter("templateCreatedBy", templateCreatedBy,
                    ParameterType.GetOrPost);

                
               

                // Tags and attributes are serialized to JSON text and each sent as a single form
                // field; a null or empty list omits the field.
                if (tags != null && tags.Count > 0)
                {
                    var serializedTags = JsonConvert.SerializeObject(tags);
                    request.AddParameter("tags", serializedTags,
                        ParameterType.GetOrPost);
                }

                if (attributes != null && attributes.Count > 0)
                {
                    var serializedAtributes = JsonConvert.SerializeObject(attributes);
                    request.AddParameter("attributes", serializedAtributes,
                        ParameterType.GetOrPost);
                }

                // set it last because  of `AddFileBytes` weird implementation that has to set `request.AlwaysMultipartFormData` to true
                request.AddFileBytes("file", buffer, fileName, "application/pdf");

                // The provider receives only the method name here; no content type or length is
                // passed for the multipart body.
                foreach (var (k, v) in authenticationProvider.CreateHeaders(method.ToString()))
                {
                    client.AddDefaultHeader(k, v);
                }

                response = client.Execute(request);


                if (response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        path);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        path, (int) response.StatusCode);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResponseCreateTemplate response_;
                // Success is 201 here, and 409 joins the expected error codes; every branch still
                // deserializes the body into ResponseCreateTemplate.
                switch ((int) response.StatusCode)
                {
                    case 401:
                        OnAuthenticationFailed(EventArgs.Empty);
                        response_ = JsonConvert.DeserializeObject<ResponseCreateTemplate>(response.Content);
                        break;
                    case 400:
                    case 404:
                    case 409:
                        response_ = JsonConvert.DeserializeObject<ResponseCreateTemplate>(response.Content);
                        break;
                    case 201:
                        response_ = JsonConvert.DeserializeObject<ResponseCreateTemplate>(response.Content);
                        break;
                    default:
                        log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}", path, response.StatusCode);
                        response_ = JsonConvert.DeserializeObject<ResponseCreateTemplate>(response.Content);
                        break;
                }

                // If the body was the JSON text null, this throws and ends in the catch.
                response_.StatusCode = (int) response.StatusCode;

                return response_;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", path, response, e);
                // Errors are rethrown after logging, unlike GetTemplates, which returns null.
                throw e;
            }
        }

        /// <summary>
        /// Update specific template by providing at least on property.
        /// </summary>
        /// <param name="templateId"></param>
        /// <param name="newTemplateName"></param>
        /// <param name="newBuffer"></param>
        /// <param name="fileName"></param>
        /// <param name="newStudyNumbers"></param>
        /// <param name="newDescription"></param>
        /// <param name="templateUpdatedBy"></param>
        /// <param name="tagFormType"></param>
        /// <param name="tagInvestigatorType"></param>
        /// <param name="attributeMultipleSignatures"></param>
        /// <returns><see cref="ResponseUpdateTemplate"/></returns>
        public ResponseUpdateTemplate UpdateTemplate(string templateId, string templateUpdatedBy,
            string fileName = null, byte[] newBuffer = null,
            string newTemplateName = null,
            string newDescription = null,
            List<string> newStudyNumbers = null,
            string tagFormType = null,
            string tagInvestigatorType = null,
            bool? attributeMultipleSignatures = null)
        {
            // Both lists start empty; if no tag or attribute argument is given they stay empty and
            // the general overload sends neither field.
            var newTags = new List<SimpleKeyValue>();
            var newAttributes = new List<SimpleKeyValue>();

            // Only null means leave unchanged: unlike CreateTemplate, an empty or blank string is
            // still sent as a tag value.
            if (tagFormType != null)
            {
                newTags.Add(new SimpleKeyValue()
                {
                    Key = "formType",
                    Value = tagFormType
                });
            }

            if (tagInvestigatorType != null)
            {
                newTags.Add(new SimpleKeyValue()
                {
                    Key = "investigatorType",
                    Value = tagInvestigatorType
                });
            }

            // A null flag leaves the attribute out; a value is sent as True or False.
            if (attributeMultipleSignatures != null)
            {
                newAttributes.Add(
                    new SimpleKeyValue()
                    {
                        Key = "multipleSignatures",
                        Value = attributeMultipleSignatures.Value.ToString(),
                    });
            }


            return UpdateTemplate(templateId, templateUpdatedBy, fileName, newBuffer,
                newTemplateName, newDescription, newStudyNumbers, newTags, newAttributes);
        }

        /// <summary>
        /// Update specific template by providing at least on property.
        /// </summary>
        /// <param name="templateId">Template id</param>
        /// <param name="newTemplateName">New template name</param>
        /// <param name="fileName">New filename</param>
        /// <param name="newBuffer">New file content</param>
        /// <param name="newStudyNumbers">New studynumbers</param>
        /// <param name="newDescription">New template description</param>
        /// <param name="templateUpdatedBy">Template updater</param>
        /// <param name="newTags">List of tags</param>
        /// <param name="newAttributes">List of attributes</param>
        /// <returns><see cref="ResponseUpdateTemplate"/></returns>
        public ResponseUpdateTemplate UpdateTemplate(string templateId, string templateUpdatedBy,
            string fileName = null, byte[] newBuffer = null,
            string newTemplateName = null,
            string newDescription = null,
            List<string> newStudyNumbers = null,
            List<SimpleKeyValue> newTags = null,
            List<SimpleKeyValue> newAttributes = null)
        {
            // Validation happens before the try, so a bad id is not logged by the catch.
            Validator.ValidateHex(templateId, nameof(templateId), 24);
            var path = $"/api/templates/{templateId}";

            var method = Method.PATCH;
            IRestResponse response = null;

            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);


                // PATCH carries only the fields given below, sent as multipart form parts.
                var request = new RestRequest($"{path}", method)
                {
                    AlwaysMultipartFormData = true
                };

                // Each field is sent only when its argument is non-null, so null means leave
                // unchanged while an empty string is sent as a value.
                if (newTemplateName != null)
                {
                    request.AddParameter("name", newTemplateName,
                        ParameterType.GetOrPost);
                }

                if (newDescription != null)
                {
                    request.AddParameter("description", newDescription,
                        ParameterType.GetOrPost);
                }

                // An empty list is not null, so it is sent as the JSON text [], unlike tags and
                // attributes below, which are dropped when empty.
                if (newStudyNumbers != null)
                {
                    var newSerializedStudyNumbers =
                        JsonConvert.SerializeObject(newStudyNumbers);
                    request.AddParameter("studyNumbers", newSerializedStudyNumbers,
                        ParameterType.GetOrPost);
                }

                // templateUpdatedBy is also skipped when null, even though it is a required
                // parameter of the method.
                if (templateUpdatedBy != null)
                {
                    request.AddParameter("templateUpdatedBy", templateUpdatedBy,
                        ParameterType.GetOrPost);
                }

                // Because empty lists are skipped, this method never sends an empty tags or
                // attributes field.
                if (newTags != null && newTags.Count > 0)
                {
                    request.AddParameter("tags", JsonConvert.SerializeObject(newTags),
                        ParameterType.GetOrPost);
                }

                if (newAttributes != null && newAttributes.Count > 0)
                {
                    request.AddParameter("attributes",
                        JsonConvert.SerializeObject(newAttributes),
                        ParameterType.GetOrPost);
                }


// set it last because  of `AddFileBytes` weird implementation that has to set `request.AlwaysMultipartFormData` to true
                if (!string.IsNullOrEmpty(fileName) && newBuffer != null)
                {
                    // The file part is added only when both a non-empty fileName and a non-null
                    // buffer are given; either one alone is ignored and noted in the debug log
                    // below.
                    request.AddFileBytes("file", newBuffer, fileName, "application/pdf");
                }
                else
                {
                    log.DebugFormat($"Ignoring template file because `newBuffer` or `fileName` attributes were not provided.");
                }

                foreach (var (k, v) in authenticationProvider.CreateHeaders(method.ToString()))
                {
                    client.AddDefaultHeader(k, v);
                }

                response = client.Execute(request);


                if (response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        path);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        path, (int) response.StatusCode);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResponseUpdateTemplate response_;
                // Success is 200 for an update; 409 is accepted as an expected error, as in
                // CreateTemplate.
                switch ((int) response.StatusCode)
                {
                    case 401:

                        OnAuthenticationFailed(EventArgs.Empty);

                        response_ = JsonConvert.DeserializeObject<ResponseUpdateTemplate>(response.Content);
                        break;
                    case 400:
                    case 404:
                    case 409:

                        response_ = JsonConvert.DeserializeObject<ResponseUpdateTemplate>(response.Content);
                        break;
                    case 200:

                        response_ = JsonConvert.DeserializeObject<ResponseUpdateTemplate>(response.Content);
                        break;
                    default:

                        log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}", path, response.StatusCode);
                        response_ = JsonConvert.DeserializeObject<ResponseUpdateTemplate>(response.Content);
                        break;
                }

                response_.StatusCode = (int) response.StatusCode;

                return response_;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", path, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Delete provided template by id.
        /// </summary>
        /// <param name="templateId">Template id</param>
        /// <returns><see cref="ResponseDeleteTemplate"/></returns>
        public ResponseDeleteTemplate DeleteTemplate(string templateId)
        {
            // Same 24-length id check as the other template calls, outside the try.
            Validator.ValidateHex(templateId, nameof(templateId), 24);
            var path = $"/api/templates/{templateId}";

            var method = Method.DELETE;
            IRestResponse response = null;

            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);

                
                var request = new RestRequest($"{path}", method);
                // The JSON format and serializer are set, but no body is added to the request.
                request.RequestFormat = DataFormat.Json;
                request.JsonSerializer = new JsonSerializer(new Newtonsoft.Json.JsonSerializer());
                var body = ""; // no need for a body.
                // The provider is given the JSON content type and a content length of 0 taken from
                // the empty body, unlike the GET calls, which pass only the method name.
                foreach (var (k, v) in authenticationProvider.CreateHeaders(method.ToString(),contentType:"application/json",contentLength:body.Length))
                {
                    client.AddDefaultHeader(k, v);
                }

                response = client.Execute(request);


                if (response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        path);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        path, (int) response.StatusCode);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResponseDeleteTemplate response_;
                // Success is 200; as with the other template calls, error bodies come back with
                // their StatusCode set.
                switch ((int) response.StatusCode)
                {
                    case 401:

                        OnAuthenticationFailed(EventArgs.Empty);

                        response_ = JsonConvert.DeserializeObject<ResponseDeleteTemplate>(response.Content);
                        break;
                    case 400:
                    case 404:

                        response_ = JsonConvert.DeserializeObject<ResponseDeleteTemplate>(response.Content);
                        break;
                    case 200:

                        response_ = JsonConvert.DeserializeObject<ResponseDeleteTemplate>(response.Content);
                        break;
                    default:
                        log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}", path, response.StatusCode);
                        response_ = JsonConvert.DeserializeObject<ResponseDeleteTemplate>(response.Content);
                        break;
                }

                response_.StatusCode = (int) response.StatusCode;

                return response_;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", path, response, e);
                throw e;
            }
        }

        #endregion Template


        #region eSignActionGroup

        /// <summary>
        /// Execute approve or reject documents  
        /// </summary>
        /// <param name="documents">List of documents <see cref="ApproveRejectDocumentAttributes"/></param>
        /// <param name="externalCreatorEmail">Set if your authentication provider is SelfSignedJWT</param>
        /// <returns><see cref="ResponseExecuteWorkflow"/></returns>
        public ResponseExecuteWorkflow
            ExecuteActionGroupApproveReject(List<ApproveRejectDocumentAttributes> documents, string externalCreatorEmail)
        {
            // The action group id is fixed, so this method always posts to the ApproveReject
            // group.
            var actionGroupId = "ApproveReject";
            var path = $"/api/action-groups/{actionGroupId}";

            var method = Method.POST;
            IRestResponse response = null;

            try
            {
                var client = new RestClient(authenticationProvider.ServerUrl);
                var request = new RestRequest($"{path}", method);

                // externalCreatorEmail goes into the body as given; null is not rejected here.
                var actionGroupApproveReject = new RequestExecuteActionGroupApproveReject()
                {
                    Documents = documents,
                    ExternalCreatorEmail = externalCreatorEmail
                };
                request.RequestFormat = DataFormat.Json;

                request.JsonSerializer = new JsonSerializer(new Newtonsoft.Json.JsonSerializer());
                // AddBody serializes the request object with the JSON serializer set above and
                // sends it as the body.
                request.AddBody(actionGroupApproveReject);
                // The same object is serialized a second time with JsonConvert only to measure the
                // length handed to the provider; this text itself is not sent.
                string body =JsonConvert.SerializeObject(actionGroupApproveReject);

                // The length is the count of UTF-8 bytes that are sent, so a name with "é" counts
                // two.
                foreach (var (k, v) in authenticationProvider.CreateHeaders(method.ToString(),contentType:"application/json",contentLength:System.Text.Encoding.UTF8.GetByteCount(body)))
                {
                    client.AddDefaultHeader(k, v);
                }

                response = client.Execute(request);


                if (response.StatusCode == 0)
                {
                    log.ErrorFormat(
                        "There was no response from the `{0}` endpoint. Check you are connecting to the right URL.",
                        path);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat(
                        "A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.",
                        path, (int) response.StatusCode);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResponseExecuteWorkflow response_;
                // 202 is the success code here; every branch deserializes into
                // ResponseExecuteWorkflow.
                switch ((int) response.StatusCode)
                {
                    case 401:
                        OnAuthenticationFailed(EventArgs.Empty);
                        response_ = JsonConvert.DeserializeObject<ResponseExecuteWorkflow>(response.Content);
                        break;
                    case 400:
                    case 404:
                        response_ = JsonConvert.DeserializeObject<ResponseExecuteWorkflow>(response.Content);
                        break;
                    case 202:
                        response_ = JsonConvert.DeserializeObject<ResponseExecuteWorkflow>(response.Content);
                        break;
                    default:
                        log.ErrorFormat(
                            "A call to `{0}` returned unexpected status code. {1}", path, response.StatusCode);
                        response_ = JsonConvert.DeserializeObject<ResponseExecuteWorkflow>(response.Content);
                        break;
                }

                response_.StatusCode = (int) response.StatusCode;

                return response_;
            }
            catch (Exception e)
            {
                // Like GetTemplates, this call swallows the exception after logging and returns
                // null, so callers must check for null as well as StatusCode.
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", path, response, e);
                return null;
            }
        }
        
        #endregion
    }
}
