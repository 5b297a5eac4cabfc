using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RestSharp;
using log4net;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Landevio.eBinder.Models;
using Newtonsoft.Json.Linq;
using Landevio.eBinder.Utilities;
using Landevio.eBinder.AuthenticationProvider;


namespace Landevio.eBinder.Clients
{
    public partial class ApiClient
    {
        #region Document Service

        /// <summary>  
        /// Wrapper method for calling the API for uploading a file to the document store 
        /// </summary>
        /// <remarks> This method calls the API endpoint POST /api/documents</remarks> 
        /// <param name="teamId">TeamID</param>
        /// <param name="binderId">BinderID</param>
        /// <param name="folderId">FolderID</param>
        /// <param name="documentId">DocumentID in case of updating a document or null in case of uploading a new document</param>
        /// <param name="fileName">File name for the document to upload</param>
        /// <param name="documentTitle">Document title in edmDesk</param>        
        /// <param name="buffer">Content of the file</param>
        /// <returns>        
        /// A wrapper around the response received from the API.
        /// </returns>
        public ResponseUploadDocument UploadDocument(string teamId, string binderId, string folderId, string documentId, string fileName,
        string documentTitle, byte[] buffer)
        {
            // Uploads made through this overload are always reported as imported via "api".
            string importedVia = "api";
            return UploadDocument(teamId, binderId, folderId, documentId, fileName, documentTitle, buffer, importedVia);
        }

        /// <summary>  
        /// Wrapper method for calling the API for uploading a file to the document store 
        /// </summary>
        /// <remarks> This method calls the API endpoint POST /api/documents</remarks> 
        /// <param name="teamId">TeamID</param>
        /// <param name="binderId">BinderID</param>
        /// <param name="folderId">FolderID</param>
        /// <param name="documentId">DocumentID in case of updating a document or null in case of uploading a new document</param>
        /// <param name="fileName">File name for the document to upload</param>
        /// <param name="documentTitle">Document title in edmDesk</param>        
        /// <param name="buffer">Content of the file</param>
        /// <param name="importedVia">Reason document is being uploaded, used for reporting</param> 
        /// <returns>        
        /// A wrapper around the response received from the API.
        /// </returns>
        public ResponseUploadDocument UploadDocument(string teamId, string binderId, string folderId, string documentId, string fileName,
        string documentTitle, byte[] buffer, String importedVia = "api")
        {

            //Validate the parameters
            Validator.ValidateHex(teamId, "teamId");
            Validator.ValidateHex(binderId, "binderId");
            Validator.ValidateOptionalHex(folderId, "folderId");
            Validator.ValidateOptionalHex(documentId, "documentId");
            Validator.ValidateNonNullString(fileName, "fileName");
            Validator.ValidateNonNullString(documentTitle, "documentTitle");
            Validator.ValidateNonNullString(importedVia, "importedVia");
            // Only "api" or "printer" are accepted, in any letter case, and the value is stored
            // lowercased. For example "PRINTER" is sent as "printer". Any other value throws
            // before a request is built.
            if (importedVia.Equals("api", StringComparison.InvariantCultureIgnoreCase)
                || importedVia.Equals("printer", StringComparison.InvariantCultureIgnoreCase))
            {
                importedVia = importedVia.Trim().ToLowerInvariant();
            }
            else
            {
                throw new System.ArgumentException("importedVia is not a valid value.  Expected 'api'.");
            }

            String _url = "/api/documents";
            // With a documentId the upload goes to the per-document URL. Without one it goes to
            // the collection URL.
            if (!string.IsNullOrWhiteSpace(documentId))
            {
                _url = String.Format("/api/documents/{0}", documentId);
            }
            var method = Method.POST;

            IRestResponse response = null;
            try
            {
                //Create client and request
                RestClient _client = new RestClient(authenticationProvider.ServerUrl);

                //Build request & add headers for request
                var request = new RestRequest(_url, method) { AlwaysMultipartFormData = true };
                request.AddParameter("teamId", teamId);
                request.AddParameter("binderId", binderId);
                if (!string.IsNullOrWhiteSpace(folderId))
                {
                    request.AddParameter("folderId", folderId);
                }

                // The id is sent both in the URL and as a form field.
                if (!string.IsNullOrWhiteSpace(documentId))
                {
                    request.AddParameter("documentId", documentId);
                }
                request.AddParameter("importedVia", importedVia);
                request.AddParameter("title", documentTitle);
                // The part is always labelled as a Word OpenXML document, whatever extension
                // fileName has.
                request.AddFileBytes("file", buffer, fileName, "application/vnd.openxmlformats-officedocument.wordprocessingml.document");


                //Create Headers for request                
                var authHeaders = authenticationProvider.CreateHeaders(method.ToString(), teamId, null, buffer.Length);

                foreach (KeyValuePair<string, string> kvp in authHeaders)
                {
                    _client.AddDefaultHeader(kvp.Key, kvp.Value);
                }

                //Get returned document details and output them
                response = _client.Execute(request);



                try
                {
                    //Test for valid JSON
                    JObject.Parse(response.Content);


                    ResponseUploadDocument uploadResponse;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            // A 401 raises the event but is not thrown. The caller still gets the
                            // deserialized body with StatusCode set to 401.
                            OnAuthenticationFailed(EventArgs.Empty);
                            uploadResponse = JsonConvert.DeserializeObject<ResponseUploadDocument>(response.Content);
                            break;
                        case 400:
                        case 403:
                        case 404:

                            uploadResponse = JsonConvert.DeserializeObject<ResponseUploadDocument>(response.Content);
                            break;
                        case 200:
                            uploadResponse = JsonConvert.DeserializeObject<ResponseUploadDocument>(response.Content);
                            break;
                        // An unexpected status is logged, but the body is still returned to the
                        // caller like any other status.
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", _url, (int)response.StatusCode);
                            uploadResponse = JsonConvert.DeserializeObject<ResponseUploadDocument>(response.Content);
                            break;
                    }
                    // StatusCode always comes from the HTTP response, overriding any status field
                    // in the body.
                    uploadResponse.StatusCode = (int)response.StatusCode;
                    return uploadResponse;
                }
                catch (Exception ex)
                {
                    // Failures here are logged, then rethrown to the outer catch, which logs them
                    // again. One failure therefore produces two log entries.
                    log.ErrorFormat("Failed uploading the document with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // The response is still null if the failure happened before Execute returned.
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", _url, response, ex);
                throw ex;
            }

        }

        /// <summary>  
        /// Wrapper method for calling the API for deleing a file from the document store 
        /// </summary>
        /// <remarks> This method calls the API endpoint DELETE /api/documents</remarks> 
        /// <param name="documentId">DocumentId for the document to be deleted</param>
        /// <param name="reason">The reason the document is being deleted</param>
        /// <returns>        
        /// List of deleted documents</returns>
        public ResponseDocumentsDeleted DeleteDocument(string documentId, string reason)
        {
            // A single id is wrapped in a list so that one code path handles both single and bulk
            // deletes.
            List<string> documentIds = new List<string> { documentId };

            return this.DeleteDocuments(documentIds, reason);
        }

        /// <summary>  
        /// Wrapper method for calling the API for deleing a file from the document store 
        /// </summary>
        /// <remarks> This method calls the API endpoint DELETE /api/documents</remarks> 
        /// <param name="documentIds">One or more DocumentIds for documents to be deleted</param>
        /// <param name="reason">The reason the document is being deleted</param>
        /// <returns>        
        /// List of deleted documents</returns>
        public ResponseDocumentsDeleted DeleteDocuments(List<string> documentIds, string reason)
        {
            // A null list and an empty list both throw ArgumentNullException, named "documentId".
            if (documentIds == null || documentIds.Count == 0)
            {
                throw new ArgumentNullException("documentId");
            }

            foreach (string documentId in documentIds)
            {
                // Every id must pass the hex check. The first bad id throws before any request is
                // sent.
                Validator.ValidateHex(documentId, "documentIds");
            }
            Validator.ValidateNonNullString(reason, "reason");

            String _url = "/api/documents";

            var method = Method.DELETE;

            IRestResponse response = null;
            try
            {
                //Create client and request
                RestClient _client = new RestClient(authenticationProvider.ServerUrl);

                //Build request & add headers for request
                var request = new RestRequest(_url, method);
                // The ids go in the query string, joined by commas. For example ["a1","b2"]
                // becomes ids=a1,b2. The reason also goes in the query, so a DELETE carries no
                // body.
                request.AddParameter("ids", string.Join(",", documentIds.ToArray()), ParameterType.QueryString);
                request.AddParameter("reason", reason, ParameterType.QueryString);

                // There is no body, so the header builder is given a length of 0.
                string dataString = String.Empty;

                //Create Headers for request                
                var authHeaders = authenticationProvider.CreateHeaders(method.ToString(), null, "application/json", dataString.Length);

                foreach (KeyValuePair<string, string> kvp in authHeaders)
                {
                    _client.AddDefaultHeader(kvp.Key, kvp.Value);
                }

                //Get returned document details and output them
                response = _client.Execute(request);



                try
                {
                    //Test for valid JSON
                    JObject.Parse(response.Content);


                    ResponseDocumentsDeleted deleteDocumentResponse;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            deleteDocumentResponse = JsonConvert.DeserializeObject<ResponseDocumentsDeleted>(response.Content);
                            break;
                        case 400:
                        case 404:

                            deleteDocumentResponse = JsonConvert.DeserializeObject<ResponseDocumentsDeleted>(response.Content);
                            break;
                        case 200:
                            deleteDocumentResponse = JsonConvert.DeserializeObject<ResponseDocumentsDeleted>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", _url, response.StatusCode);
                            deleteDocumentResponse = JsonConvert.DeserializeObject<ResponseDocumentsDeleted>(response.Content);
                            break;
                    }
                    deleteDocumentResponse.StatusCode = (int)response.StatusCode;
                    return deleteDocumentResponse;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed deleting the document with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", _url, response, ex);
                throw ex;
            }

        }

        /// <summary>  
        /// Wrapper method for calling the API for updating a document in the document store 
        /// </summary>
        /// <remarks> This method calls the API endpoint PATCH /api/documents</remarks> 
        /// <param name="documentId">Document ID</param>
        /// <param name="expirationDate">New expiration date</param>
        /// <returns>        
        /// List of updated documents
        /// </returns>
        public ResponseUpdateDocuments UpdateExpirationDate(string documentId, DateTime? expirationDate)
        {
            Validator.ValidateHex(documentId, "documentId");


            List<string> documentIds = new List<string> { documentId };

            String _url = "/api/documents";

            var method = Method.PATCH;

            IRestResponse response = null;
            try
            {
                //Create client and request
                RestClient _client = new RestClient(authenticationProvider.ServerUrl);

                //Build request & add headers for request
                var request = new RestRequest(_url, method);
                // The id is wrapped in an array because the collection PATCH endpoint takes a list
                // of ids.
                var data = new
                {
                    ids = documentIds.ToArray(),
                    expiration = expirationDate == null ? null : ((DateTime)expirationDate).ToUniversalTime().ToString("r")
                };

                // This string is only used for its length in the headers. The body itself is
                // serialized again by AddJsonBody, so the header length assumes both serializers
                // give the same text.
                string dataString = JsonConvert.SerializeObject(data);

                //Create Headers for request                
                var authHeaders = authenticationProvider.CreateHeaders(method.ToString(), null, "application/json", dataString.Length);

                request.AddJsonBody(data);
                foreach (KeyValuePair<string, string> kvp in authHeaders)
                {
                    _client.AddDefaultHeader(kvp.Key, kvp.Value);
                }

                //Get returned document details and output them
                response = _client.Execute(request);



                try
                {
                    //Test for valid JSON
                    JObject.Parse(response.Content);


                    ResponseUpdateDocuments updateDocumentResponse;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                        case 400:
                        case 403:
                        case 404:

                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                        case 200:
                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", _url, (int)response.StatusCode);
                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                    }
                    updateDocumentResponse.StatusCode = (int)response.StatusCode;
                    return updateDocumentResponse;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed updating the document with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", _url, response, ex);
                throw ex;
            }
        }

        /// <summary>  
        /// Wrapper method for calling the API for updating a document in the document store 
        /// </summary>
        /// <remarks> This method calls the API endpoint PATCH /api/documents</remarks> 
        /// <param name="documentId">Document Id</param>
        /// <param name="newName">New document name</param>
        /// <returns>        
        /// List of changed documents.
        /// </returns>
        public ResponseUpdateDocuments RenameDocument(string documentId, string newName)
        {
            Validator.ValidateHex(documentId, "documentId");

            var documentsId = new List<string>();
            documentsId.Add(documentId);

            // Renaming targets the per-document URL, and the body carries only the new name.
            String _url = String.Format("/api/documents/{0}", documentId);

            var method = Method.PATCH;

            IRestResponse response = null;
            try
            {
                //Create client and request
                RestClient _client = new RestClient(authenticationProvider.ServerUrl);

                //Build request & add headers for request
                var request = new RestRequest(_url, method);
                // newName is not validated here, so a null name is serialized as JSON null.
                var data = new
                {
                    name = newName
                };

                string dataString = JsonConvert.SerializeObject(data);

                //Create Headers for request                
                var authHeaders = authenticationProvider.CreateHeaders(method.ToString(), null, "application/json", dataString.Length);

                request.AddJsonBody(data);
                foreach (KeyValuePair<string, string> kvp in authHeaders)
                {
                    _client.AddDefaultHeader(kvp.Key, kvp.Value);
                }

                //Get returned document details and output them
                response = _client.Execute(request);



                try
                {
                    //Test for valid JSON
                    JObject.Parse(response.Content);


                    ResponseUpdateDocuments updateDocumentResponse;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                        case 400:
                        case 403:
                        case 404:

                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                        case 200:
                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", _url, (int)response.StatusCode);
                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                    }
                    updateDocumentResponse.StatusCode = (int)response.StatusCode;
                    return updateDocumentResponse;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed updating the document with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", _url, response, ex);
                throw ex;
            }
        }


        /// <summary>  
        /// Wrapper method for calling the API for updating a document in the document store 
        /// </summary>
        /// <remarks> This method calls the API endpoint PATCH /api/documents</remarks> 
        /// <param name="documentId">Document ID</param>
        /// <param name="hasPII">New PII setting</param>
        /// <returns>        
        /// List of changed documents
        /// </returns>
        public ResponseUpdateDocuments UpdateDocumentPIIFlag(string documentId, bool hasPII)
        {
            // No check is done here. The list overload validates the id.
            List<string> documentIds = new List<string> { documentId };

            return this.UpdateDocumentsPIIFlag(documentIds, hasPII);
        }

        /// <summary>  
        /// Wrapper method for calling the API for updating documents in the document store 
        /// </summary>
        /// <remarks> This method calls the API endpoint PATCH /api/documents</remarks> 
        /// <param name="documentIds">One or more Document IDs</param>
        /// <param name="hasPII">New PII setting</param>
        /// <returns>        
        /// List of changed documents
        /// </returns>
        public ResponseUpdateDocuments UpdateDocumentsPIIFlag(List<string> documentIds, bool hasPII)
        {
            // A null or empty list throws before any request, just as in DeleteDocuments.
            if (documentIds == null || documentIds.Count == 0)
            {
                throw new ArgumentNullException("documentId");
            }

            foreach (string documentId in documentIds)
            {
                Validator.ValidateHex(documentId, "documentIds");
            }

            String _url = "/api/documents";

            var method = Method.PATCH;

            IRestResponse response = null;
            try
            {
                //Create client and request
                RestClient _client = new RestClient(authenticationProvider.ServerUrl);

                //Build request & add headers for request
                var request = new RestRequest(_url, method);
                // The one hasPII value is applied to every id in the list.
                var data = new
                {
                    ids = documentIds.ToArray(),
                    hasPII = hasPII
                };
                string dataString = JsonConvert.SerializeObject(data);

                //Create Headers for request                
                var authHeaders = authenticationProvider.CreateHeaders(method.ToString(), null, "application/json", dataString.Length);

                foreach (KeyValuePair<string, string> kvp in authHeaders)
                {
                    _client.AddDefaultHeader(kvp.Key, kvp.Value);
                }
                request.AddJsonBody(data);

                //Get returned document details and output them
                response = _client.Execute(request);



                try
                {
                    //Test for valid JSON
                    JObject.Parse(response.Content);


                    ResponseUpdateDocuments updateDocumentResponse;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                        case 400:
                        case 403:
                        case 404:

                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                        case 200:
                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", _url, (int)response.StatusCode);
                            updateDocumentResponse = JsonConvert.DeserializeObject<ResponseUpdateDocuments>(response.Content);
                            break;
                    }
                    updateDocumentResponse.StatusCode = (int)response.StatusCode;
                    return updateDocumentResponse;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed updating the document with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", _url, response, ex);
                throw ex;
            }
        }

        #endregion

        #region Role Service

        /// <summary>  
        /// Wrapper method for checking whether a user is assigned a specified role 
        /// </summary>
        /// <remarks> This method calls the API endpoint GET /api/teams/{teamId}/users/{userId}/roles/{roleId}</remarks> 
        /// <param name="teamId">Valid TeamId obtained from Team Management Service </param>
        /// <param name="roleId">Valid roleId</param>
        /// <param name="userId">Valid userId obtained from Team Management Service </param>
        /// <returns>
        /// A wrapper around the response received from the API.
        /// </returns>
        public ResponseIsUserInRole IsUserInRole(string teamId, string roleId, string userId)
        {
            //Validate core attributes
            Validator.ValidateHex(teamId, "teamId");
            Validator.ValidateHex(roleId, "roleId");
            Validator.ValidateHex(userId, "userId");

            // In the path the user segment comes before the role segment, which is the reverse of
            // the parameter order.
            var _url = String.Format("/api/teams/{0}/users/{1}/roles/{2}", teamId, userId, roleId);
            var method = Method.GET;

            IRestResponse response = null;
            try
            {
                //Create client and request
                RestClient _client = new RestClient(authenticationProvider.ServerUrl);

                //Build request & add headers for request
                var request = new RestRequest(_url, method);

                string dataString = String.Empty;

                //Create Headers for request                
                var authHeaders = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", dataString.Length);

                foreach (KeyValuePair<string, string> kvp in authHeaders)
                {
                    _client.AddDefaultHeader(kvp.Key, kvp.Value);
                }

                //Get returned document details and output them
                response = _client.Execute(request);



                try
                {
                    //Test for valid JSON
                    JObject.Parse(response.Content);


                    ResponseIsUserInRole isUserInRoleResponse;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            isUserInRoleResponse = JsonConvert.DeserializeObject<ResponseIsUserInRole>(response.Content);
                            break;
                        case 400:
                        case 404:

                            isUserInRoleResponse = JsonConvert.DeserializeObject<ResponseIsUserInRole>(response.Content);
                            break;
                        case 200:
                            isUserInRoleResponse = JsonConvert.DeserializeObject<ResponseIsUserInRole>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", _url, response.StatusCode);
                            isUserInRoleResponse = JsonConvert.DeserializeObject<ResponseIsUserInRole>(response.Content);
                            break;
                    }
                    isUserInRoleResponse.StatusCode = (int)response.StatusCode;
                    return isUserInRoleResponse;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed retrieving role membership with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", _url, response, ex);
                throw ex;
            }
        }


        /// <summary>  
        /// Wrapper method for getting the details about roles for a team 
        /// </summary>
        /// <remarks> This method calls the API endpoint GET /api/teams/{teamId}/roles</remarks> 
        /// <param name="teamId">Valid TeamId obtained from Team Management Service </param>
        /// <param name="pageSize">Number of records per page</param>
        /// <param name="pageNumber">Page number</param>
        /// <param name="searchTerm">Search term</param>
        /// <returns>
        /// A wrapper around the response received from the API where matching roles.
        /// </returns>
        public ResponseGetRoles GetRoles(string teamId, int pageSize = 20, int pageNumber = 1, string searchTerm = null)
        {
            //Validate core attributes
            Validator.ValidateHex(teamId, "teamId");

            var _url = String.Format("/api/teams/{0}/roles", teamId);
            var method = Method.GET;

            IRestResponse response = null;
            try
            {
                //Create client and request
                RestClient _client = new RestClient(authenticationProvider.ServerUrl);

                //Build request & add headers for request
                var request = new RestRequest(_url, method);

                string dataString = String.Empty;

                //Create Headers for request                
                var authHeaders = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", dataString.Length);

                foreach (KeyValuePair<string, string> kvp in authHeaders)
                {
                    _client.AddDefaultHeader(kvp.Key, kvp.Value);
                }

                //Create search term object
                var searchTermObject = new
                {
                    name = searchTerm,
                    field = "name"
                };

                dataString = JsonConvert.SerializeObject(searchTermObject);
                // These are added as client defaults. Because the client lives for this call only,
                // they affect just this request.
                _client.AddDefaultParameter("filter", dataString, ParameterType.QueryString);
                _client.AddDefaultParameter("pageSize", pageSize, ParameterType.QueryString);
                _client.AddDefaultParameter("pageNum", pageNumber, ParameterType.QueryString);
                // Results are always sorted by name, in descending order.
                _client.AddDefaultParameter("sortBy", "name", ParameterType.QueryString);
                _client.AddDefaultParameter("sortDir", "DESC", ParameterType.QueryString);
                //Get returned document details and output them
                response = _client.Execute(request);



                try
                {
                    //Test for valid JSON
                    JObject.Parse(response.Content);


                    ResponseGetRoles getRolesResponse;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            getRolesResponse = JsonConvert.DeserializeObject<ResponseGetRoles>(response.Content);
                            break;
                        case 400:
                        case 404:

                            getRolesResponse = JsonConvert.DeserializeObject<ResponseGetRoles>(response.Content);
                            break;
                        case 200:
                            getRolesResponse = JsonConvert.DeserializeObject<ResponseGetRoles>(response.Content);
                            // Paging fields are filled in only on a 200. On other statuses they
                            // keep whatever the body deserialized to.
                            getRolesResponse.PageNumber = pageNumber;
                            getRolesResponse.PageSize = pageSize;
                            // PageCount rounds up. For example RecordCount 45 with pageSize 20
                            // gives ceil(2.25) = 3 pages, and RecordCount 0 gives 0.
                            getRolesResponse.PageCount = (int)Math.Ceiling((double)getRolesResponse.RecordCount / pageSize);

                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", _url, response.StatusCode);
                            getRolesResponse = JsonConvert.DeserializeObject<ResponseGetRoles>(response.Content);
                            break;
                    }
                    getRolesResponse.StatusCode = (int)response.StatusCode;
                    return getRolesResponse;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed retrieving teams with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", _url, response, ex);
                throw ex;
            }
        }

        /// <summary>  
        /// Wrapper method for creating a role on a team 
        /// </summary>
        /// <remarks> This method calls the API endpoint POST /api/teams/{teamId}/roles</remarks> 
        /// <param name="teamId">Valid TeamId obtained from Team Management Service </param>
        /// <param name="roleName">Name of new role to create</param>
        /// <returns>
        /// A wrapper around the response received from the API.
        /// </returns>
        public ResponseCreateRole CreateRole(string teamId, string roleName)
        {
            //Validate core attributes
            Validator.ValidateHex(teamId, "teamId");
            Validator.ValidateNonNullString(roleName, "roleName");

            var _url = String.Format("/api/teams/{0}/roles", teamId);
            var method = Method.POST;

            IRestResponse response = null;
            try
            {
                //Create client and request
                RestClient _client = new RestClient(authenticationProvider.ServerUrl);

                //Build request & add headers for request
                var request = new RestRequest(_url, method);
                var data = new
                {
                    name = roleName
                };
                string dataString = JsonConvert.SerializeObject(data);

                //Create Headers for request                
                var authHeaders = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", dataString.Length);

                foreach (KeyValuePair<string, string> kvp in authHeaders)
                {
                    _client.AddDefaultHeader(kvp.Key, kvp.Value);
                }
                // The JSON format is set before the body is added, so the body is written as JSON.
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(data);

                //Get returned document details and output them
                response = _client.Execute(request);



                try
                {
                    //Test for valid JSON
                    JObject.Parse(response.Content);


                    ResponseCreateRole createRoleResponse;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            createRoleResponse = JsonConvert.DeserializeObject<ResponseCreateRole>(response.Content);
                            break;
                        case 400:
                        case 404:

                            createRoleResponse = JsonConvert.DeserializeObject<ResponseCreateRole>(response.Content);
                            break;
                        case 200:
                            createRoleResponse = JsonConvert.DeserializeObject<ResponseCreateRole>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", _url, response.StatusCode);
                            createRoleResponse = JsonConvert.DeserializeObject<ResponseCreateRole>(response.Content);
                            break;
                    }
                    createRoleResponse.StatusCode = (int)response.StatusCode;
                    return createRoleResponse;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed retrieving teams with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", _url, response, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kept only for existing callers. It assigns and removes users in one PATCH.
        /// </summary>
        [Obsolete("This method will be replaced by the AssignUsersToRole and RemoveUsersFromRole methods")]
        public ResponseUserToRoleAssignment AssignRemoveUserToFromRoles(string teamId, string roleId, List<string> usersToAssign, List<string> usersToRemove)
        {
            //Validate core attributes
            Validator.ValidateHex(teamId, "teamId");
            Validator.ValidateHex(roleId, "roleId");
            // Either list may be null. A null list is skipped during validation and sent as an
            // empty array.
            if (usersToAssign != null)
            {
                usersToAssign.ForEach(u => Validator.ValidateHex(u, "userToAssign"));
            }

            if (usersToRemove != null)
            {
                usersToRemove.ForEach(u => Validator.ValidateHex(u, "usersToRemove"));
            }

            var _url = String.Format("/api/teams/{0}/roles/{1}/users", teamId, roleId);

            var method = Method.PATCH;

            IRestResponse response = null;
            try
            {
                //Create client and request
                RestClient _client = new RestClient(authenticationProvider.ServerUrl);

                //Build request & add headers for request
                var request = new RestRequest(_url, method);
                // The caller's lists are copied, so the arrays sent do not change if the caller
                // changes its lists later.
                var assignUsers = new List<string>();
                if (usersToAssign != null)
                {
                    assignUsers.AddRange(usersToAssign);
                }

                var removeUsers = new List<string>();
                if (usersToRemove != null)
                {
                    removeUsers.AddRange(usersToRemove);
                }

                var data = new
                {
                    toAdd = assignUsers.ToArray(),
                    toRemove = removeUsers.ToArray(),
                };


                string dataString = JsonConvert.SerializeObject(data);

                //Create Headers for request                
                var authHeaders = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", dataString.Length);

                foreach (KeyValuePair<string, string> kvp in authHeaders)
                {
                    _client.AddDefaultHeader(kvp.Key, kvp.Value);
                }
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(data);

                //Get returned document details and output them
                response = _client.Execute(request);



                // Unlike the other calls, there is no JSON object check here, because a 200 body
                // is never parsed.
                try
                {
                    ResponseUserToRoleAssignment userToRoleAssignmentResponse;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            userToRoleAssignmentResponse = JsonConvert.DeserializeObject<ResponseUserToRoleAssignment>(response.Content);
                            break;
                        case 400:
                        case 404:
                        // 424 is treated like the other known error statuses, and its body is
                        // deserialized.
                        case 424:

                            userToRoleAssignmentResponse = JsonConvert.DeserializeObject<ResponseUserToRoleAssignment>(response.Content);
                            break;
                        case 200:
                            // On a 200 the result is built locally from the request lists, not
                            // from the response body.
                            userToRoleAssignmentResponse = new ResponseUserToRoleAssignment();
                            userToRoleAssignmentResponse.StatusCode = (int)response.StatusCode;
                            userToRoleAssignmentResponse.Added.AddRange(assignUsers);
                            userToRoleAssignmentResponse.Removed.AddRange(removeUsers);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", _url, response.StatusCode);
                            userToRoleAssignmentResponse = JsonConvert.DeserializeObject<ResponseUserToRoleAssignment>(response.Content);
                            break;
                    }
                    // StatusCode is set again for every branch, including the 200 branch, which
                    // already set it.
                    userToRoleAssignmentResponse.StatusCode = (int)response.StatusCode;
                    return userToRoleAssignmentResponse;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Failed retrieving teams with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", _url, response, ex);
                throw ex;
            }
        }

        #endregion
    }
}
