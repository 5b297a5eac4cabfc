/*
 * Wraps binder, folder and signature endpoints of the server as blocking methods on the partial
 * ApiClient, each returning a typed response object rather than throwing for HTTP error codes.
 * Every method except DoesFolderExist follows the same path: check its arguments, build a resource
 * path, make a new RestClient on authenticationProvider.ServerUrl, add the provider's headers as
 * client defaults, run the request, then map the status code onto a deserialized response with the
 * HTTP status stamped on it. An unauthorized status also raises OnAuthenticationFailed. Exceptions
 * are logged and rethrown. DoesFolderExist makes no request of its own; it reuses Browse and
 * searches the returned children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Landevio.eBinder.Models;
using Landevio.eBinder.Utilities;
using Landevio.eBinder.AuthenticationProvider;
using log4net;

namespace Landevio.eBinder.Clients
{
    public partial class ApiClient
    {
        /// <summary>
        /// Answers by listing the parent's children through Browse and matching names locally, so
        /// it costs one browse request and sees only the direct children of the chosen parent, not
        /// deeper descendants.
        /// </summary>
        public ResponseDoesFolderExist DoesFolderExist (string teamId, string binderId, string parentFolderId, string folderName)
        {
            // The checks run before any request is built. teamId and binderId are each passed a
            // length of 24, and parentFolderId goes through the optional variant because null is
            // how callers ask about the binder root.
            Validator.ValidateHex (teamId, "teamId", 24);
            Validator.ValidateHex (binderId, "binderId", 24);
            Validator.ValidateOptionalHex (parentFolderId, "parentFolderId", 24);
            Validator.ValidateNonNullString (folderName, "folderName", -1);

            // Picks what to browse. A null parentFolderId browses the binder itself as a Binder.
            // Any non-null value that passed validation browses that folder as a Folder.
            String bindOrFolderId;
            ObjectTypeEnum parentType = ObjectTypeEnum.Binder;
            if (parentFolderId != null) {
                bindOrFolderId = parentFolderId;
                parentType = ObjectTypeEnum.Folder;
            } else {
                bindOrFolderId = binderId;
                parentType = ObjectTypeEnum.Binder;
            }

            ResponseDoesFolderExist resp = new ResponseDoesFolderExist ();

            // The two false flags go to Browse unchanged. Whatever Browse returns decides the rest
            // of this method.
            ResponseBrowse browseResponse = Browse (teamId, bindOrFolderId, parentType, false, false);
            // On a browse error the error, message and status are copied across and the method
            // returns before any search. Folder and Exists keep whatever the new
            // ResponseDoesFolderExist starts with.
            if (browseResponse.HasError) {
                resp.Error = browseResponse.Error;
                resp.Message = browseResponse.Message;
                resp.StatusCode = browseResponse.StatusCode;
                return resp;
            }

            ContainerModel folder;
            // With no Root there is nothing to search, so the result counts as not found rather
            // than as an error.
            if (browseResponse.Root != null) {
                // Matching ignores case under the invariant culture, and FindLast keeps the last
                // hit. For example, children "Reports" and "REPORTS" searched with "reports" yield
                // the second one.
                folder = browseResponse.Root.Items.FindLast ((ContainerModel x) => {
                    return String.Equals(x.Name, folderName, System.StringComparison.InvariantCultureIgnoreCase);
                });
            } else {
                folder = null;
            }
            resp.Folder = folder;
            // Exists is derived only from whether a folder was found. On this success path
            // StatusCode is not set from the browse response.
            resp.Exists = folder != null;

            return resp;
        }

        /// <summary>
        /// Create the binder for the given team
        /// </summary>
        /// <returns>The binder.</returns>
        /// <param name="teamId">Team id of the team that the binder will be associated with</param>
        /// <param name="binderName">Name of the binder. Must be unique.</param>

        public ResponseCreateBinder CreateBinder(String teamId, String binderName)
        {
            // Creates a binder by posting its name to the team's binders collection. The shape of
            // the returned object, including error details, comes entirely from the server body.
            Validator.ValidateHex (teamId, "teamId", 24);
            Validator.ValidateNonNullString (binderName, "binderName", -1);

            // For team id T this gives "/api/teams/T/binders".
            string resourcePath = string.Format ("/api/teams/{0}/binders", teamId);
            Method method = Method.POST;
            // response stays null until Execute returns, so if building the request throws, the
            // outer catch logs a null response.
            IRestResponse response = null;
            try 
            {
                IRestRequest request;
                // A fresh client per call holds this request's default headers, so headers
                // computed for one body and verb never reach another request.
                RestClient client = new RestClient (authenticationProvider.ServerUrl);
                request = new RestRequest (resourcePath, method);

                //{ "name":"[Desired binder name]" }
                var nameValue = new { name = binderName };
                // The serialized text is used only to give CreateHeaders a length. For binderName
                // "Q1" the text is {"name":"Q1"}, 13 characters.
                string strNameValue = JsonConvert.SerializeObject (nameValue);

                //headers from the authentication providers
                foreach( var kv in authenticationProvider.CreateHeaders (method.ToString (), teamId, "application/json", strNameValue.Length)) {
                    client.AddDefaultHeader (kv.Key, kv.Value);
                }
                request.RequestFormat = DataFormat.Json;
                // The body is added from the same anonymous object whose serialized length was
                // reported to the headers.
                request.AddJsonBody (nameValue);

                response = client.Execute (request);
                try
                {
                    // The parse result is discarded. It serves as a gate: a body that is not a
                    // JSON object, such as an empty or HTML body, throws here, skips the switch
                    // and ends in the inner catch.
                    JObject.Parse(response.Content);
                    ResponseCreateBinder createBinderResp;
                    // Every branch deserializes the same body into the same type. The branches
                    // differ only in raising the authentication event and in logging unexpected
                    // codes.
                    switch ((int)response.StatusCode) {
                    // The event is raised before deserialization, so listeners are told of the
                    // failed authentication even if the body then fails to deserialize.
                    case (int)Configuration.CODE_UNAUTHORIZED:
                        OnAuthenticationFailed (EventArgs.Empty);
                        createBinderResp = JsonConvert.DeserializeObject<ResponseCreateBinder> (response.Content);
                        break;
                    case (int)Configuration.CODE_BAD_REQUEST:
                    case (int)Configuration.CODE_FORBIDDEN:
                    case (int)Configuration.CODE_NOT_FOUND:
                        createBinderResp = JsonConvert.DeserializeObject<ResponseCreateBinder> (response.Content);
                        break;
                    case (int)Configuration.CODE_OK:
                        createBinderResp = JsonConvert.DeserializeObject<ResponseCreateBinder> (response.Content);
                        break;
                    // Any status outside the listed ones is logged with the path, yet is still
                    // deserialized and returned like the handled codes.
                    default:
                        log.ErrorFormat ("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                        createBinderResp = JsonConvert.DeserializeObject<ResponseCreateBinder> (response.Content);
                        break;
                    }

                    // The HTTP status overwrites any StatusCode value the body may have carried,
                    // so callers can trust it to match the transport result.
                    createBinderResp.StatusCode = (int)response.StatusCode;
                    return createBinderResp;
                }
                catch(Exception ex)
                {
                    // This inner catch logs only the message and rethrows, and the outer catch
                    // then logs the same failure again with the path, the response and the full
                    // exception.
                    log.ErrorFormat ("Failed retrieving teams with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception e)
            {
                // Reached for failures while building or executing the request and for anything
                // rethrown from the inner block.
                log.ErrorFormat ("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Deletes the binder for the given team
        /// </summary>
        /// <returns>The deleted binder.</returns>
        /// <param name="teamId">Team id of the team that the binder is associated with</param>
        /// <param name="binderId">Id of the binder to delete</param>
        public ResponseDeleteBinder DeleteBinder(String teamId, String binderId, String reason)
        {
            // Deletes a binder. reason is required and travels in the query string because the
            // request has no body.
            Validator.ValidateHex (teamId, "teamId", 24);
            Validator.ValidateHex (binderId, "binderId", 24);
            Validator.ValidateNonNullString (reason, "reason", -1);

            // For team T and binder B this gives "/api/teams/T/binders/B".
            string resourcePath = string.Format ("/api/teams/{0}/binders/{1}", teamId, binderId);
            Method method = Method.DELETE;
            IRestResponse response = null;
            try
            {
                IRestRequest request;
                RestClient client = new RestClient (authenticationProvider.ServerUrl);
                request = new RestRequest (resourcePath, method);
                // Adds reason as a query parameter, so reason "duplicate" produces
                // "...?reason=duplicate" after URL encoding.
                request.AddParameter ("reason", reason, ParameterType.QueryString);

                // With an empty body the length passed for header creation is 0. The team id is
                // passed as null here, unlike the create calls.
                string content = string.Empty;
                foreach (var kv in authenticationProvider.CreateHeaders (method.ToString (), null, "application/json", content.Length)) {
                    client.AddDefaultHeader (kv.Key, kv.Value);
                }

                response = client.Execute (request);
                // There is no JObject.Parse gate in this method, so an empty success body reaches
                // the switch instead of throwing.
                try
                {
                    ResponseDeleteBinder deleteBinderResp;

                    switch ((int)response.StatusCode) {
                    case (int)Configuration.CODE_UNAUTHORIZED:
                        OnAuthenticationFailed (EventArgs.Empty);
                        deleteBinderResp = JsonConvert.DeserializeObject<ResponseDeleteBinder> (response.Content);
                        break;
                    case (int)Configuration.CODE_BAD_REQUEST:
                    // The forbidden code is not listed here, so it falls to the default branch and
                    // is logged as unexpected before being deserialized.
                    case (int)Configuration.CODE_NOT_FOUND:
                        deleteBinderResp = JsonConvert.DeserializeObject<ResponseDeleteBinder> (response.Content);
                        break;
                    case (int)Configuration.CODE_OK:
                        //Needs to be blank object since the response message from the api is an empty string
                        //which would otherwise be interpreted as an error due the HasError checking.
                        deleteBinderResp = new ResponseDeleteBinder();
                        break;
                    default:
                        log.ErrorFormat ("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                        deleteBinderResp = JsonConvert.DeserializeObject<ResponseDeleteBinder> (response.Content);
                        break;
                    }

                    // The blank object built for the success case gets its status here too.
                    // Because of that, callers can still tell success apart by StatusCode.
                    deleteBinderResp.StatusCode = (int)response.StatusCode;
                    return deleteBinderResp;
                }
                catch(Exception ex)
                {
                    log.ErrorFormat ("Failed deleting the folder with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat ("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Create the folder for the given team, binder and parentfolder
        /// </summary>
        /// <returns>The folder.</returns>
        /// <param name="teamId">Team id of the team that the folder will be associated with</param>
        /// <param name="binderId">Binder's id that the folder will be associated to</param>
        /// <param name="parentFolderId">Parent folder id</param>
        /// <param name="folderName">Name of the new folder</param>

        public ResponseCreateFolder CreateFolder(String teamId, String binderId, String parentFolderId, String folderName)
        {
            // Only teamId, binderId and folderName are checked. parentFolderId is not validated
            // and only chooses the route, with a blank value meaning the binder root.
            Validator.ValidateHex (teamId, "teamId", 24);
            Validator.ValidateHex (binderId, "binderId", 24);

            Validator.ValidateNonNullString (folderName, "folderName", -1);

            string resourcePath;
            // For a null, empty or whitespace-only parentFolderId the path is
            // "/api/teams/T/binders/B/folders". For parent P it becomes
            // "/api/teams/T/binders/B/folders/P".
            if (string.IsNullOrWhiteSpace(parentFolderId))
                resourcePath = string.Format("/api/teams/{0}/binders/{1}/folders", teamId, binderId);
            else
                resourcePath = string.Format("/api/teams/{0}/binders/{1}/folders/{2}", teamId, binderId, parentFolderId);
            Method method = Method.POST;
            IRestResponse response = null;
            try 
            {
                IRestRequest request;
                RestClient client = new RestClient (authenticationProvider.ServerUrl);
                request = new RestRequest (resourcePath, method);

                //{ "name":"[Desired folder name]" }
                var nameValue = new { name = folderName };
                // As in CreateBinder, this string exists only for its length. Folder name "Lab"
                // gives {"name":"Lab"}, 14 characters.
                string strNameValue = JsonConvert.SerializeObject (nameValue);

                //headers from the authentication providers
                foreach( var kv in authenticationProvider.CreateHeaders (method.ToString (), teamId, "application/json", strNameValue.Length)) {
                    client.AddDefaultHeader (kv.Key, kv.Value);
                }
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(nameValue);

                response = client.Execute (request);
                try
                {
                    // This gate is the same as in CreateBinder: a body that is not a JSON object
                    // throws into the inner catch and is rethrown.
                    JObject.Parse(response.Content);

                    ResponseCreateFolder createFolderResp;
                    switch ((int)response.StatusCode) {
                    case (int)Configuration.CODE_UNAUTHORIZED:
                        OnAuthenticationFailed (EventArgs.Empty);
                        createFolderResp = JsonConvert.DeserializeObject<ResponseCreateFolder> (response.Content);
                        break;
                    // Bad request, forbidden and not found are all deserialized so that the
                    // server's error details reach the caller.
                    case (int)Configuration.CODE_BAD_REQUEST:
                    case (int)Configuration.CODE_FORBIDDEN:
                    case (int)Configuration.CODE_NOT_FOUND:
                        createFolderResp = JsonConvert.DeserializeObject<ResponseCreateFolder> (response.Content);
                        break;
                    case (int)Configuration.CODE_OK:
                        createFolderResp = JsonConvert.DeserializeObject<ResponseCreateFolder> (response.Content);
                        break;
                    default:
                        log.ErrorFormat ("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                        createFolderResp = JsonConvert.DeserializeObject<ResponseCreateFolder> (response.Content);
                        break;
                    }

                    // The HTTP status is stamped on whichever object the switch produced before it
                    // is returned.
                    createFolderResp.StatusCode = (int)response.StatusCode;
                    return createFolderResp;
                }
                catch(Exception ex)
                {
                    // After logging the message it rethrows, and the outer catch logs the failure
                    // a second time.
                    log.ErrorFormat ("Failed with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat ("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Deletes the folder for the given team and binder
        /// </summary>
        /// <returns>The deleted folder.</returns>
        /// <param name="teamId">Team id of the team that the folder is associated with</param>
        /// <param name="binderId">Binder's id that the folder will be deleted from</param>
        /// <param name="folderId">Id of the folder to delete</param>
        public ResponseDeleteFolder DeleteFolder(String teamId, String binderId, String folderId, String reason)
        {
            // All three ids are checked with length 24 and reason must be non-null. The folder is
            // addressed by its full team, binder and folder path.
            Validator.ValidateHex (teamId, "teamId", 24);
            Validator.ValidateHex (binderId, "binderId", 24);
            Validator.ValidateHex (folderId, "folderId", 24);
            Validator.ValidateNonNullString (reason, "reason", -1);

            // For team T, binder B and folder F this gives "/api/teams/T/binders/B/folders/F".
            string resourcePath = string.Format("/api/teams/{0}/binders/{1}/folders/{2}", teamId, binderId, folderId);
            Method method = Method.DELETE;
            IRestResponse response = null;
            try 
            {
                IRestRequest request;
                RestClient client = new RestClient (authenticationProvider.ServerUrl);
                request = new RestRequest (resourcePath, method);
                // The reason goes in the query string exactly as in DeleteBinder, since a DELETE
                // here carries no body.
                request.AddParameter ("reason", reason, ParameterType.QueryString);

                string content = string.Empty;
                // Zero body length and a null team id are passed, matching DeleteBinder's header
                // call.
                foreach( var kv in authenticationProvider.CreateHeaders (method.ToString (), null, "application/json", content.Length)) {
                    client.AddDefaultHeader (kv.Key, kv.Value);
                }

                response = client.Execute (request);
                try
                {
                    // Unlike DeleteBinder, this parses the body before the switch. A success
                    // response whose content is not a JSON object therefore throws and is rethrown
                    // rather than returned.
                    JObject jResponse = JObject.Parse(response.Content);
                    ResponseDeleteFolder deleteFolderResp;

                    switch ((int)response.StatusCode) {
                    case (int)Configuration.CODE_UNAUTHORIZED:
                        OnAuthenticationFailed (EventArgs.Empty);
                        deleteFolderResp = JsonConvert.DeserializeObject<ResponseDeleteFolder> (response.Content);
                        break;
                    case (int)Configuration.CODE_BAD_REQUEST:
                    // Forbidden is absent from this list as well, so it is logged by the default
                    // branch.
                    case (int)Configuration.CODE_NOT_FOUND:
                        deleteFolderResp = JsonConvert.DeserializeObject<ResponseDeleteFolder> (response.Content);
                        break;
                    case (int)Configuration.CODE_OK:
                        deleteFolderResp = JsonConvert.DeserializeObject<ResponseDeleteFolder> (response.Content);
                        break;
                    default:
                        log.ErrorFormat ("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                        deleteFolderResp = JsonConvert.DeserializeObject<ResponseDeleteFolder> (response.Content);
                        break;
                    }

                    // The returned object's status always matches the HTTP response, whatever the
                    // body held.
                    deleteFolderResp.StatusCode = (int)response.StatusCode;
                    return deleteFolderResp;
                }
                catch(Exception ex)
                {
                    log.ErrorFormat ("Failed deleting the folder with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat ("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Creates a new folder structure for the given binder/folder
        /// </summary>
        /// <returns>The folder structure.</returns>
        /// <param name="teamId">Team id of the team that the binder is associated with</param>
        /// <param name="binderId">Binder's id that folder structure will be associated to</param>
        /// <param name="folderId">Parent folder id that the folder structure will be associated to</param>
        /// <param name="folderizerTemplate">Folderizer template structure in string format</param>
        public ResponseUploadFolderStructure UploadFolderStructure(String teamId, String binderId, String folderId, String folderizerTemplate)
        {
            // Applies a folder template to a binder, either at its root or under a given folder.
            // The folder is named only inside the request body.
            Validator.ValidateHex (teamId, "teamId", 24);
            Validator.ValidateHex (binderId, "binderId", 24);
            Validator.ValidateOptionalHex (folderId, "folderId", 24);
            Validator.ValidateNonNullString (folderizerTemplate, "folderizerTemplate", -1);

            // The path never includes folderId. For team T and binder B it is always
            // "/api/teams/T/binders/B/template".
            string resourcePath = string.Format("/api/teams/{0}/binders/{1}/template", teamId, binderId);
            Method method = Method.POST;
            IRestResponse response = null;
            try 
            {
                IRestRequest request;
                RestClient client = new RestClient (authenticationProvider.ServerUrl);
                request = new RestRequest (resourcePath, method);

                string nameValue = null;
                // A non-blank folderId adds a folderId property. For example, template X and
                // folder F serialize to {"template":"X","failuresOnly":false,"folderId":"F"},
                // while a blank id drops that property.
                if (!string.IsNullOrWhiteSpace (folderId))
                {
                    nameValue = JsonConvert.SerializeObject (new { template = folderizerTemplate,
                        failuresOnly = false,
                        folderId = folderId
                    });
                } 
                else
                {
                    nameValue = JsonConvert.SerializeObject (new { template = folderizerTemplate,
                        failuresOnly = false
                    });
                }

                //headers from the authentication providers
                foreach( var kv in authenticationProvider.CreateHeaders (method.ToString (), teamId, "application/json", nameValue.Length)) {
                    client.AddDefaultHeader (kv.Key, kv.Value);
                }
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody (nameValue);

                response = client.Execute (request);
                try
                {
                    // A body that JObject.Parse cannot read as a JSON object raises
                    // JsonReaderException. The dedicated catch below handles that case instead of
                    // the general one.
                    JObject.Parse(response.Content);

                    ResponseUploadFolderStructure uploadFolderStructureResp;

                    switch ((int)response.StatusCode) {
                    case (int)Configuration.CODE_UNAUTHORIZED:
                        OnAuthenticationFailed (EventArgs.Empty);
                        uploadFolderStructureResp = JsonConvert.DeserializeObject<ResponseUploadFolderStructure> (response.Content);
                        break;
                    case (int)Configuration.CODE_BAD_REQUEST:
                    case (int)Configuration.CODE_FORBIDDEN:
                    case (int)Configuration.CODE_NOT_FOUND:
                        uploadFolderStructureResp = JsonConvert.DeserializeObject<ResponseUploadFolderStructure> (response.Content);
                        break;
                    // A success body that does parse is deserialized like the other codes,
                    // carrying whatever result details the server sent.
                    case (int)Configuration.CODE_OK:
                        uploadFolderStructureResp = JsonConvert.DeserializeObject<ResponseUploadFolderStructure> (response.Content);
                        break;
                    default:
                        log.ErrorFormat ("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                        uploadFolderStructureResp = JsonConvert.DeserializeObject<ResponseUploadFolderStructure> (response.Content);
                        break;
                    }

                    // The status is stamped after the switch, as in the other calls.
                    uploadFolderStructureResp.StatusCode = (int)response.StatusCode;
                    return uploadFolderStructureResp;
                }
                catch (JsonReaderException)
                {
                    log.ErrorFormat("Folderizer executed correctly but SDK failed to parse result due to lack of support of placeholders in response handling.  Must fix in SDK for next version.");
                    return new ResponseUploadFolderStructure()
                    {
                        StatusCode = (int)response.StatusCode
                    };
                }
                catch(Exception ex)
                {
                    // Any other exception is logged and rethrown, and the outer catch adds the
                    // path and response to the log.
                    log.ErrorFormat ("Failed with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat ("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Renames the binder for the given team and binder
        /// </summary>
        /// <returns>The binder.</returns>
        /// <param name="teamId">Team id of the team that the binder is associated with</param>
        /// <param name="binderId">Id of the binder to rename</param>
        /// <param name="newName">New name of the binder</param>
        public ResponseRenameBinder RenameBinder(String teamId, String binderId, String newName)
        {
            // Renames a binder with a PATCH to the binder's own path. The body carries only the
            // new name.
            Validator.ValidateHex (teamId, "teamId", 24);
            Validator.ValidateHex (binderId, "binderId", 24);
            Validator.ValidateNonNullString (newName, "newName", -1);

            string resourcePath = string.Format("/api/teams/{0}/binders/{1}", teamId, binderId);
            Method method = Method.PATCH;
            IRestResponse response = null;
            try 
            {
                IRestRequest request;
                RestClient client = new RestClient (authenticationProvider.ServerUrl);
                // Formatting with "{0}" returns resourcePath unchanged. The request targets
                // "/api/teams/T/binders/B".
                request = new RestRequest (string.Format("{0}", resourcePath), method);

                var nameValue = new { name = newName };

                // As in the create calls, the serialized text only supplies the length for the
                // headers. Name "Q2" gives 13 characters.
                string strNameValue = JsonConvert.SerializeObject (nameValue);

                //headers from the authentication providers
                foreach( var kv in authenticationProvider.CreateHeaders (method.ToString (), teamId, "application/json", strNameValue.Length)) {
                    client.AddDefaultHeader (kv.Key, kv.Value);
                }

                request.AddJsonBody (nameValue);

                // There is no parse gate and no inner try here. A body that cannot be deserialized
                // goes straight to the outer catch, which logs it once and rethrows.
                response = client.Execute (request);

                ResponseRenameBinder renameBinderResp;

                switch ((int)response.StatusCode) {
                case (int)Configuration.CODE_UNAUTHORIZED:
                    OnAuthenticationFailed (EventArgs.Empty);
                    renameBinderResp = JsonConvert.DeserializeObject<ResponseRenameBinder> (response.Content);
                    break;
                case (int)Configuration.CODE_BAD_REQUEST:
                case (int)Configuration.CODE_NOT_FOUND:
                // Conflict is treated like the other client errors: its body is deserialized and
                // returned with the status rather than thrown.
                case (int)Configuration.CODE_CONFLICT:
                    renameBinderResp = JsonConvert.DeserializeObject<ResponseRenameBinder> (response.Content);
                    break;
                case (int)Configuration.CODE_OK:
                    renameBinderResp = JsonConvert.DeserializeObject<ResponseRenameBinder> (response.Content);
                    break;
                default:
                    log.ErrorFormat ("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                    renameBinderResp = JsonConvert.DeserializeObject<ResponseRenameBinder> (response.Content);
                    break;
                }

                // Whatever the branch, the returned StatusCode mirrors the HTTP response.
                renameBinderResp.StatusCode = (int)response.StatusCode;
                return renameBinderResp;
            }
            catch (Exception e)
            {
                log.ErrorFormat ("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Renames the folder for the given team and binder
        /// </summary>
        /// <returns>The folder.</returns>
        /// <param name="teamId">Team id of the team that the binder is associated with</param>
        /// <param name="binderId">Binder's id that the folder is associated to</param>
        /// <param name="folderId">Id of the folder to rename</param>
        /// <param name="newName">New name of the folder</param>
        public ResponseRenameFolder RenameFolder(String teamId, String binderId, String folderId, String newName)
        {
            // Renames one folder. The PATCH goes to the binder's folders collection, and the
            // folder is identified inside the body, not the path.
            Validator.ValidateHex (teamId, "teamId", 24);
            Validator.ValidateHex (binderId, "binderId", 24);
            Validator.ValidateHex (folderId, "folderId", 24);
            Validator.ValidateNonNullString (newName, "newName", -1);

            // For team T and binder B the path is "/api/teams/T/binders/B/folders" with no folder
            // id.
            string resourcePath = string.Format("/api/teams/{0}/binders/{1}/folders", teamId, binderId);
            Method method = Method.PATCH;
            IRestResponse response = null;
            try 
            {
                IRestRequest request;
                RestClient client = new RestClient (authenticationProvider.ServerUrl);
                request = new RestRequest (string.Format("{0}", resourcePath), method);

                // The body pairs the new name with an array holding the single folder id. Name
                // "Lab" and folder F serialize to {"name":"Lab","folderIds":["F"]}.
                var nameValue = new { 
                    name = newName ,
                    folderIds = (new List<string>() { folderId }).ToArray()
                };

                // The length of this serialized text, array included, is what the headers are
                // computed from.
                string strNameValue = JsonConvert.SerializeObject (nameValue);

                //headers from the authentication providers
                foreach( var kv in authenticationProvider.CreateHeaders (method.ToString (), teamId, "application/json", strNameValue.Length)) {
                    client.AddDefaultHeader (kv.Key, kv.Value);
                }

                request.AddJsonBody (nameValue);

                // Like RenameBinder, the response goes straight to the switch without a parse
                // gate.
                response = client.Execute (request);

                ResponseRenameFolder renameFolderResp;

                switch ((int)response.StatusCode) {
                case (int)Configuration.CODE_UNAUTHORIZED:
                    OnAuthenticationFailed (EventArgs.Empty);
                    renameFolderResp = JsonConvert.DeserializeObject<ResponseRenameFolder> (response.Content);
                    break;
                case (int)Configuration.CODE_BAD_REQUEST:
                case (int)Configuration.CODE_NOT_FOUND:
                // A conflict response is returned to the caller as a deserialized object with its
                // status.
                case (int)Configuration.CODE_CONFLICT:
                    renameFolderResp = JsonConvert.DeserializeObject<ResponseRenameFolder> (response.Content);
                    break;
                case (int)Configuration.CODE_OK:
                    renameFolderResp = JsonConvert.DeserializeObject<ResponseRenameFolder> (response.Content);
                    break;
                default:
                    log.ErrorFormat ("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                    renameFolderResp = JsonConvert.DeserializeObject<ResponseRenameFolder> (response.Content);
                    break;
                }

                // The status is copied last so the caller sees the HTTP code beside the body
                // fields.
                renameFolderResp.StatusCode = (int)response.StatusCode;
                return renameFolderResp;
            }
            catch (Exception e)
            {
                log.ErrorFormat ("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Retrieves potential signers for a document
        /// </summary>
        /// <returns>The potential document signers.</returns>
        /// <param name="teamId">Team id of the team that the binder is associated with</param>
        /// <param name="documentId">Id of the document</param>
        /// <param name="version">Document version</param>
        public ResponseGetPotentialSigners GetPotentialDocumentSigners(string teamId, string documentId, int version)
        {
            // Only documentId is checked. teamId goes to header creation without any check, and
            // version is not range-checked before it enters the path.
            Validator.ValidateHex (documentId, "documentId", 24);

            // For document D and version 3 this gives "/api/documents/D/versions/3/signatures",
            // the same endpoint GetDocumentSignatures uses.
            string resourcePath = string.Format("/api/documents/{0}/versions/{1}/signatures", documentId, version);
            Method method = Method.GET;
            IRestResponse response = null;
            try 
            {
                IRestRequest request;
                RestClient client = new RestClient (authenticationProvider.ServerUrl);
                request = new RestRequest (resourcePath, method);

                // These two flags make this call return potential signers instead of earlier
                // signatures. GetDocumentSignatures sets them the other way round.
                request.AddParameter ("includePotentialSigners", true, ParameterType.QueryString);
                request.AddParameter ("includePreviousSignatures", false, ParameterType.QueryString);
                
                // A GET has no body, so header creation gets length 0 along with the team id.
                string content = "";
                foreach( var kv in authenticationProvider.CreateHeaders (method.ToString (), teamId, "application/json", content.Length)) {
                    client.AddDefaultHeader (kv.Key, kv.Value);
                }

                response = client.Execute (request);
                try
                {
                    // The JSON-object gate applies here too, so a non-object body throws before
                    // any status handling.
                    JObject.Parse(response.Content);

                    ResponseGetPotentialSigners potentialSignerResp;

                    switch ((int)response.StatusCode) {
                    case (int)Configuration.CODE_UNAUTHORIZED:
                        OnAuthenticationFailed (EventArgs.Empty);
                        potentialSignerResp = JsonConvert.DeserializeObject<ResponseGetPotentialSigners> (response.Content);
                        break;
                    case (int)Configuration.CODE_BAD_REQUEST:
                    // Bad request and not found are deserialized and returned. Forbidden falls to
                    // the default branch.
                    case (int)Configuration.CODE_NOT_FOUND:
                        potentialSignerResp = JsonConvert.DeserializeObject<ResponseGetPotentialSigners> (response.Content);
                        break;
                    case (int)Configuration.CODE_OK:
                        potentialSignerResp = JsonConvert.DeserializeObject<ResponseGetPotentialSigners> (response.Content);
                        break;
                    default:
                        log.ErrorFormat ("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                        potentialSignerResp = JsonConvert.DeserializeObject<ResponseGetPotentialSigners> (response.Content);
                        break;
                    }

                    // The status from the HTTP response is stamped onto the deserialized result
                    // before returning.
                    potentialSignerResp.StatusCode = (int)response.StatusCode;
                    return potentialSignerResp;
                }
                catch(Exception ex)
                {
                    log.ErrorFormat ("Failed retrieving teams with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat ("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }

        /// <summary>
        /// Retrieves the document signatures
        /// </summary>
        /// <returns>The document signatures.</returns>
        /// <param name="teamId">Team id of the team that the binder is associated with</param>
        /// <param name="documentId">Id of the document</param>
        /// <param name="version">Document version</param>
        public ResponseGetDocumentSignatures GetDocumentSignatures(String teamId, String documentId, int version)
        {
            // As with potential signers, only documentId is checked, and teamId is used solely for
            // the headers.
            Validator.ValidateHex (documentId, "documentId", 24);

            // The path is identical to GetPotentialDocumentSigners. For document D and version 2
            // it is "/api/documents/D/versions/2/signatures".
            string resourcePath = string.Format ("/api/documents/{0}/versions/{1}/signatures", documentId, version);
            Method method = Method.GET;
            IRestResponse response = null;
            try 
            {
                IRestRequest request;
                RestClient client = new RestClient (authenticationProvider.ServerUrl);
                request = new RestRequest (resourcePath, method);

                // These flags are the reverse of the potential-signer call: they ask for previous
                // signatures and exclude potential signers.
                request.AddParameter ("includePotentialSigners", false, ParameterType.QueryString);
                request.AddParameter ("includePreviousSignatures", true, ParameterType.QueryString);

                // The empty content string makes the reported body length 0 for this GET.
                string content = "";
                foreach( var kv in authenticationProvider.CreateHeaders (method.ToString (), teamId, "application/json", content.Length)) {
                    client.AddDefaultHeader (kv.Key, kv.Value);
                }

                response = client.Execute (request);
                try
                {
                    // A body that is not a JSON object throws here and ends in the inner catch,
                    // which logs and rethrows.
                    JObject.Parse(response.Content);

                    ResponseGetDocumentSignatures getDocumentSignaturesResp;

                    switch ((int)response.StatusCode) {
                    case (int)Configuration.CODE_UNAUTHORIZED:
                        OnAuthenticationFailed (EventArgs.Empty);
                        getDocumentSignaturesResp = JsonConvert.DeserializeObject<ResponseGetDocumentSignatures> (response.Content);
                        break;
                    case (int)Configuration.CODE_BAD_REQUEST:
                    // Bad request and not found both deserialize the error body, while an unlisted
                    // status reaches the default branch.
                    case (int)Configuration.CODE_NOT_FOUND:
                        getDocumentSignaturesResp = JsonConvert.DeserializeObject<ResponseGetDocumentSignatures> (response.Content);
                        break;
                    case (int)Configuration.CODE_OK:
                        getDocumentSignaturesResp = JsonConvert.DeserializeObject<ResponseGetDocumentSignatures> (response.Content);
                        break;
                    default:
                        log.ErrorFormat ("A call to `{0}` returned unexpected status code. {1}", resourcePath, response.StatusCode);
                        getDocumentSignaturesResp = JsonConvert.DeserializeObject<ResponseGetDocumentSignatures> (response.Content);
                        break;
                    }

                    // The status is set from the HTTP response so callers can tell errors apart
                    // even when the body lacks one.
                    getDocumentSignaturesResp.StatusCode = (int)response.StatusCode;
                    return getDocumentSignaturesResp;
                }
                catch(Exception ex)
                {
                    log.ErrorFormat ("Failed retrieving teams with error: {0}", ex.Message);
                    throw ex;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat ("Error while running `{0}` with response. {1}. \n Error: {2}", resourcePath, response, e);
                throw e;
            }
        }
    }
}
