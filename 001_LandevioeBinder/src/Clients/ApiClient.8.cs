/*
 * Sends authenticated REST calls to the eBinder API that read a role's users, the current user,
 * permissions and tags, and that change permissions, team membership and tags. Each call returns a
 * typed response object and copies the HTTP status onto it. A request method first checks its ids
 * with Validator, then builds a new RestClient on authenticationProvider.ServerUrl. It gets
 * headers from CreateHeaders, which needs the final body length, so any body is serialized first.
 * It then executes synchronously and switches on the status, calling OnAuthenticationFailed on
 * 401. The role-permission methods only pass fixed object types into two generic permission
 * methods. Failures are logged through the shared static log and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Landevio.eBinder.AuthenticationProvider;
using Landevio.eBinder.Models;
using Landevio.eBinder.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using log4net;

namespace Landevio.eBinder.Clients
{
    /// <summary>
    /// Client object that allows you to consume Landevio API
    /// </summary>
    public partial class ApiClient
    {
        /*
         * Get users for role.
         */
        public ResponseGetUsersForRole GetUsersForRole(string teamId, string roleId)
        {
            // Both ids are checked with a length argument of 24 before any network work. These
            // calls sit outside the try, so a rejected id throws straight to the caller without
            // the error logging below.
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateHex(roleId, "roleId", 24);

            var methodUri = string.Format("/api/teams/{0}/roles/{1}/users", teamId, roleId);
            var method = Method.GET;
            // The response starts as null so that the outer catch can still log it when the
            // failure comes before Execute returns, for example while headers are created.
            IRestResponse response = null;
            try
            {
                // Create a client connection.
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(methodUri, method);

                // Set the request headers.
                var contentJson = string.Empty;
                // CreateHeaders gets the method name, the team id, the content type and the body
                // length. A GET with no body passes 0 here, taken from the empty contentJson.
                var headers = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", contentJson.Length, null);
                foreach (var header in headers)
                {
                    // Headers are added as client defaults. A new RestClient is built on every
                    // call, so they reach only this one request and never leak into another call.
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                // Execute.
                response = client.Execute(request);

                // RestSharp's Execute does not throw on a transport failure; it returns a response
                // with empty content. That empty content makes JObject.Parse throw. The inner
                // catch logs the message and rethrows, and the outer catch logs it again with the
                // URI, so one failure gives two log entries.
                try
                {
                    // The parsed object is used only as a gate. The body must be a single JSON
                    // object, so an empty body, plain text or a JSON array throws here before
                    // deserialization.
                    var obj = JObject.Parse(response.Content);
                    ResponseGetUsersForRole users;
                    // Every listed status and the default deserialize the same body into the same
                    // type. The branches differ only in the 401 callback and the default-case log,
                    // so error replies come back as objects, not exceptions.
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            // The callback runs before the body is read, so it fires on a 401 even
                            // when deserialization then fails.
                            OnAuthenticationFailed(EventArgs.Empty);
                            users = JsonConvert.DeserializeObject<ResponseGetUsersForRole>(response.Content);
                            break;
                        case 400:
                        case 403:
                        case 404:
                            users = JsonConvert.DeserializeObject<ResponseGetUsersForRole>(response.Content);
                            break;
                        case 200:
                            users = JsonConvert.DeserializeObject<ResponseGetUsersForRole>(response.Content);
                            break;
                        default:
                            // An unlisted status such as 500 is logged but still deserialized, and
                            // it is returned with StatusCode 500.
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", methodUri, response.StatusCode);
                            users = JsonConvert.DeserializeObject<ResponseGetUsersForRole>(response.Content);
                            break;
                    }
                    // The result carries the HTTP status so that callers can tell a 200 payload
                    // from an error payload of the same type.
                    users.StatusCode = (int)response.StatusCode;
                    return users;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed retrieving users for role with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", methodUri, response, e);
                throw e;
            }
        }

        /*
         * Get current user.
         */
        public ResponseGetCurrentUser GetCurrentUser()
        {
            // No id is taken here, so nothing is validated, and CreateHeaders gets null as the
            // team id.
            var methodUri = "/api/users/me";
            var method = Method.GET;
            IRestResponse response = null;
            try
            {
                // Create a client connection.
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(methodUri, method);

                // Set the request headers.
                var contentJson = string.Empty;
                var headers = authenticationProvider.CreateHeaders(method.ToString(), null, "application/json", contentJson.Length, null);
                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                // Execute.
                response = client.Execute(request);

                // A transport failure such as a timeout or a refused connection is caught here
                // from ResponseStatus. It is thrown outside the inner try, so only the outer catch
                // logs it, once, before rethrowing.
                if (response.ResponseStatus != ResponseStatus.Completed) throw new InvalidOperationException("The request could not be completed. " + response.ResponseStatus);

                try
                {
                    var obj = JObject.Parse(response.Content);
                    ResponseGetCurrentUser users;
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            users = JsonConvert.DeserializeObject<ResponseGetCurrentUser>(response.Content);
                            break;
                        case 400:
                        case 403:
                        case 404:
                            users = JsonConvert.DeserializeObject<ResponseGetCurrentUser>(response.Content);
                            break;
                        case 200:
                            users = JsonConvert.DeserializeObject<ResponseGetCurrentUser>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", methodUri, response.StatusCode);
                            users = JsonConvert.DeserializeObject<ResponseGetCurrentUser>(response.Content);
                            break;
                    }
                    users.StatusCode = (int)response.StatusCode;
                    return users;
                }
                catch (Exception e)
                {
                    // This catch sees only parse and deserialization failures, because the
                    // transport check above throws before the inner try.
                    log.ErrorFormat("Failed retrieving the current user with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", methodUri, response, e);
                throw e;
            }
        }

        /*
         * Get the permissions for the role on a team
         */
        public ResponseGetPermissions GetRolePermissionsForTeam(string teamId, string roleId)
        {
            // The team is both the scope and the object being asked about, so teamId is passed
            // twice, with the object type "team" and the subject type "role".
            return GetSubjectPermissionsForObject(teamId, roleId, "role", teamId, "team");
        }

        /*
         * Get the permissions for the role on a binder
         */
        public ResponseGetPermissions GetRolePermissionsForBinder(string teamId, string binderId, string roleId)
        {
            // The team stays the scope and binderId becomes the object, with the object type
            // "binder".
            return GetSubjectPermissionsForObject(teamId, roleId, "role", binderId, "binder");
        }

        /*
        * Get the permissions for the role on a folder
        */
        public ResponseGetPermissions GetRolePermissionsForFolder(string teamId, string folderId, string roleId)
        {
            // The team stays the scope and folderId becomes the object, with the object type
            // "folder".
            return GetSubjectPermissionsForObject(teamId, roleId, "role", folderId, "folder");
        }

        /*
        * Get the permissions for the role on a document
        */
        public ResponseGetPermissions GetRolePermissionsForDocument(string teamId, string documentId, string roleId)
        {
            // The team stays the scope and documentId becomes the object, with the object type
            // "document".
            return GetSubjectPermissionsForObject(teamId, roleId, "role", documentId, "document");
        }

        /*
         * Get the permissions explicitly granted to a subject on a given object in a team
         */
        public ResponseGetPermissions GetSubjectPermissionsForObject(string teamId, string subjectId, string subjectType, string objectId, string objectType)
        {
            // The three ids go through the hex check with a length argument of 24. The two type
            // strings only go through ValidateNonNullString, so no list of allowed types is
            // checked here; the wrappers above pass "role", "team", "binder", "folder" or
            // "document".
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateHex(subjectId, "subjectId", 24);
            Validator.ValidateNonNullString(subjectType, "subjectType", -1);
            Validator.ValidateHex(objectId, "objectId", 24);
            Validator.ValidateNonNullString(objectType, "objectType", -1);

            // The path names only the team. The subject and object that narrow the result travel
            // as query-string values added below.
            var methodUri = string.Format("api/teams/{0}/permissions", teamId);
            var method = Method.GET;
            IRestResponse response = null;
            try
            {
                // Create a client connection.
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(methodUri, method);

                // Set the request headers.

                var contentJson = string.Empty;
                var headers = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", contentJson.Length, null);
                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                // Get all permissions
                client.AddDefaultParameter("isMultiBinder", false, ParameterType.QueryString);
                // These default parameters go on the new client, so they become the query string
                // of this one request: isMultiBinder set to false, plus the object id and type and
                // the subject id and type.
                client.AddDefaultParameter("objectId", objectId, ParameterType.QueryString);
                client.AddDefaultParameter("objectType", objectType, ParameterType.QueryString);
                client.AddDefaultParameter("subjectId", subjectId, ParameterType.QueryString);
                client.AddDefaultParameter("subjectType", subjectType, ParameterType.QueryString);

                // Execute.
                response = client.Execute(request);

                try
                {
                    var obj = JObject.Parse(response.Content);
                    ResponseGetPermissions permissions;
                    // 403 is not listed here. A 403 reaches the default branch, is logged as
                    // unexpected, and is still deserialized and returned with StatusCode 403.
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            permissions = JsonConvert.DeserializeObject<ResponseGetPermissions>(response.Content);
                            break;
                        case 400:
                        case 404:
                            permissions = JsonConvert.DeserializeObject<ResponseGetPermissions>(response.Content);
                            break;
                        case 200:
                            permissions = JsonConvert.DeserializeObject<ResponseGetPermissions>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", methodUri, response.StatusCode);
                            permissions = JsonConvert.DeserializeObject<ResponseGetPermissions>(response.Content);
                            break;
                    }
                    permissions.StatusCode = (int)response.StatusCode;
                    return permissions;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed retrieving permissions with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", methodUri, response, e);
                throw e;
            }
        }

        /*
         * Assign permissions to a role on a team
         */
        public ResponseAssignPermissions AssignRolePermissionsToTeam(string teamId, ObjectPermission newTeamPermissions)
        {
            // Subject id and type are read from newTeamPermissions in this line. A null argument
            // or a null Subject therefore throws NullReferenceException here, before the null
            // checks in AssignSubjectPermissionsToObject run. The subject type is whatever
            // Subject.Type holds; it is not fixed to "role".
            return AssignSubjectPermissionsToObject(teamId, newTeamPermissions.Subject.Id, newTeamPermissions.Subject.Type, teamId, "team", newTeamPermissions);
        }

        /*
         * Assign permissions to a role on a binder
         */
        public ResponseAssignPermissions AssignRolePermissionsToBinder(string teamId, string binderId, ObjectPermission newTeamPermissions)
        {
            // The binder is the object and the team stays the scope. The subject comes from
            // newTeamPermissions, as in the team variant.
            return AssignSubjectPermissionsToObject(teamId, newTeamPermissions.Subject.Id, newTeamPermissions.Subject.Type, binderId, "binder", newTeamPermissions);
        }

        /*
         * Assign permissions to a role on a folder
         */
        public ResponseAssignPermissions AssignRolePermissionsToFolder(string teamId, string folderId, ObjectPermission newTeamPermissions)
        {
            // The folder is the object and the team stays the scope. The subject comes from
            // newTeamPermissions.
            return AssignSubjectPermissionsToObject(teamId, newTeamPermissions.Subject.Id, newTeamPermissions.Subject.Type, folderId, "folder", newTeamPermissions);
        }

        /*
         * Assign permissions to a role on a document
         */
        public ResponseAssignPermissions AssignRolePermissionsToDocument(string teamId, string documentId, ObjectPermission newTeamPermissions)
        {
            // The document is the object and the team stays the scope. The subject comes from
            // newTeamPermissions.
            return AssignSubjectPermissionsToObject(teamId, newTeamPermissions.Subject.Id, newTeamPermissions.Subject.Type, documentId, "document", newTeamPermissions);
        }

        /*
         * Assign permissions to a subject on a given object in a team
         */
        public ResponseAssignPermissions AssignSubjectPermissionsToObject(string teamId, string subjectId, string subjectType, string objectId, string objectType, ObjectPermission newTeamPermissions)
        {
            // All checks run before the try, so a rejected argument throws to the caller without
            // being logged here.
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateHex(subjectId, "subjectId", 24);
            Validator.ValidateNonNullString(subjectType, "subjectType", -1);
            Validator.ValidateHex(objectId, "objectId", 24);
            Validator.ValidateNonNullString(objectType, "objectType", -1);
            Validator.ValidateNonNull(newTeamPermissions, "newTeamPermissions");
            Validator.ValidateNonNull(newTeamPermissions.Subject, "newTeamPermissions.Subject");
            // Subject.Id is checked again directly. Only this value, not the subjectId parameter,
            // is written into the body below, so both must pass.
            Validator.ValidateHex(newTeamPermissions.Subject.Id, "newTeamPermissions.Subject.Id", 24);

            // This is the same path that GetSubjectPermissionsForObject reads, but sent as PATCH,
            // with the subject and tree in a body instead of query values.
            var methodUri = string.Format("/api/teams/{0}/permissions", teamId);
            var method = Method.PATCH;
            IRestResponse response = null;
            try
            {
                // Create a client connection.
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(string.Format("{0}", methodUri), method);

                // The body sends the subject twice, as a nested object and as flat subjectId and
                // subjectType fields taken from Subject. The subjectId, subjectType, objectId and
                // objectType parameters are only validated and never written into the body.
                var newRecord = new
                {
                    subject = newTeamPermissions.Subject,
                    tree = newTeamPermissions.Tree,
                    subjectId = newTeamPermissions.Subject.Id,
                    subjectType = newTeamPermissions.Subject.Type
                };
                // The two converters are given to the serializer so that values of the types they
                // handle inside Subject and Tree are written by them. Formatting.Indented adds
                // line breaks and spaces, and these count toward the length passed to
                // CreateHeaders.
                var converters = new JsonConverter[] { new PrivilegeConverter(), new PrivilegeListConverter() };
                string bodyAsJson = JsonConvert.SerializeObject(newRecord, Formatting.Indented, converters);

                // Set the request headers.
                var headers = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", bodyAsJson.Length, null);
                // CreateHeaders needed the final body length, so serialization has to come before
                // it. Changing bodyAsJson after that point would leave the headers built from a
                // stale length.
                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                // Put the body into the message.
                request.AddJsonBody(bodyAsJson);

                // Execute.
                response = client.Execute(request);

                // RestSharp reports StatusCode 0 when no HTTP reply arrived, as with an
                // unreachable host or a timeout. This check plays the role of the ResponseStatus
                // test in GetCurrentUser, and the outer catch logs the thrown exception once more.
                if (response.StatusCode == 0)
                {
                    log.ErrorFormat("There was no response from the `{0}` endpoint. Check you are connecting to the right URL.", methodUri);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                // A reply with no body or only whitespace is rejected before the switch. The
                // status is logged as a warning and then an exception is thrown.
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat("A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.", methodUri, ((int)response.StatusCode));
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResponseAssignPermissions result;
                // 409 is accepted alongside 400 and 404. There is no JObject.Parse gate here, so a
                // non-JSON body fails inside DeserializeObject and is logged once, by the outer
                // catch.
                switch ((int)response.StatusCode)
                {
                    case 401:
                        OnAuthenticationFailed(EventArgs.Empty);
                        result = JsonConvert.DeserializeObject<ResponseAssignPermissions>(response.Content);
                        break;
                    case 400:
                    case 404:
                    case 409:
                        result = JsonConvert.DeserializeObject<ResponseAssignPermissions>(response.Content);
                        break;
                    case 200:
                        result = JsonConvert.DeserializeObject<ResponseAssignPermissions>(response.Content);
                        break;
                    default:
                        log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", methodUri, response.StatusCode);
                        result = JsonConvert.DeserializeObject<ResponseAssignPermissions>(response.Content);
                        break;
                }
                // Every branch that reaches this line reports the raw HTTP status on the returned
                // object.
                result.StatusCode = (int)response.StatusCode;
                return result;

            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", methodUri, response, e);
                throw e;
            }
        }

        /*
         * Revoke all permissions for a user.
         */
        public ResposeRevokeAllPermissionsAndRoles RevokeAllPermissionsAndRoles(string teamId, string userId)
        {
            // Only the team and the user ids are taken. The user is named in the body, not in the
            // path.
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateHex(userId, "userId", 24);

            var methodUri = string.Format("/api/teams/{0}/permissions", teamId);
            var method = Method.DELETE;
            IRestResponse response = null;
            try
            {
                // Create a client connection.
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(string.Format("{0}", methodUri), method);

                // The body added further down is serialized through this JsonSerializer wrapper.
                // bodyAsJson, from JsonConvert, is used only for the length handed to
                // CreateHeaders.
                request.RequestFormat = DataFormat.Json;
                request.JsonSerializer = new Landevio.eBinder.RestSharp.Serializers.JsonSerializer(new JsonSerializer());

                // For example, a 24-character userId gives {"subjectId":"<24
                // chars>","subjectType":"user"}, so bodyAsJson is 61 characters long, the length
                // passed to CreateHeaders. subjectType is always "user" here.
                var body = new
                {
                    subjectId = userId,
                    subjectType = "user"
                };
                string bodyAsJson = JsonConvert.SerializeObject(body);

                // Set the request headers.
                var headers = authenticationProvider.CreateHeaders(method.ToString(), null, "application/json", bodyAsJson.Length, null);
                // CreateHeaders got null as the team id here, as in GetCurrentUser, although the
                // path carries teamId.
                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                request.AddJsonBody(body);

                // Execute.
                response = client.Execute(request);

                // StatusCode 0 means no HTTP reply arrived, as in
                // AssignSubjectPermissionsToObject.
                if (response.StatusCode == 0)
                {
                    log.ErrorFormat("There was no response from the `{0}` endpoint. Check you are connecting to the right URL.", methodUri);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                // An empty body is rejected for every status, including 200, because each branch
                // below deserializes the content.
                if (string.IsNullOrWhiteSpace(response.Content))
                {
                    log.WarnFormat("A response from `{0}` returned status code {1} with an empty content. Check you are connecting to the right URL.", methodUri, ((int)response.StatusCode));
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResposeRevokeAllPermissionsAndRoles result;
                // 403 is not listed, so it is logged as unexpected but still deserialized and
                // returned.
                switch ((int)response.StatusCode)
                {
                    case 401:
                        OnAuthenticationFailed(EventArgs.Empty);
                        result = JsonConvert.DeserializeObject<ResposeRevokeAllPermissionsAndRoles>(response.Content);
                        break;
                    case 400:
                    case 404:
                        result = JsonConvert.DeserializeObject<ResposeRevokeAllPermissionsAndRoles>(response.Content);
                        break;
                    case 200:
                        result = JsonConvert.DeserializeObject<ResposeRevokeAllPermissionsAndRoles>(response.Content);
                        break;
                    default:
                        log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", methodUri, response.StatusCode);
                        result = JsonConvert.DeserializeObject<ResposeRevokeAllPermissionsAndRoles>(response.Content);
                        break;
                }
                result.StatusCode = (int)response.StatusCode;
                return result;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", methodUri, response, e);
                throw e;
            }
        }

        /*
         * Remove the user from a team.
         */
        public ResponseRemoveUserFromTeam RemoveUserFromTeam(string teamId, string userId)
        {
            // Both ids go into the path, and no body is sent, so CreateHeaders gets length 0 and a
            // null team id.
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateHex(userId, "userId", 24);

            var methodUri = string.Format("/api/teams/{0}/users/{1}", teamId, userId);
            var method = Method.DELETE;
            IRestResponse response = null;
            try
            {
                // Create a client connection.
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(string.Format("{0}", methodUri), method);

                request.RequestFormat = DataFormat.Json;
                request.JsonSerializer = new Landevio.eBinder.RestSharp.Serializers.JsonSerializer(new JsonSerializer());

                // Set the request headers.
                var contentJson = string.Empty;
                var headers = authenticationProvider.CreateHeaders(method.ToString(), null, "application/json", contentJson.Length, null);
                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                // Execute.
                response = client.Execute(request);

                // There is no empty-content check after this one. A 200 never reads the body, and
                // error bodies that turn out null are replaced further down.
                if (response.StatusCode == 0)
                {
                    log.ErrorFormat("There was no response from the `{0}` endpoint. Check you are connecting to the right URL.", methodUri);
                    throw new InvalidOperationException("There was no response from the endpoint");
                }

                ResponseRemoveUserFromTeam responseObject;
                switch ((int)response.StatusCode)
                {
                    // On 200 the body is ignored. The returned object is a fresh instance whose
                    // only set value is StatusCode 200.
                    case 200:
                        responseObject = new ResponseRemoveUserFromTeam();
                        break;
                    case 401:
                        OnAuthenticationFailed(EventArgs.Empty);
                        // A 401 still calls the callback before deserializing, so the event fires
                        // even when the body is empty.
                        responseObject = JsonConvert.DeserializeObject<ResponseRemoveUserFromTeam>(response.Content);
                        break;
                    case 400:
                    case 404:
                        responseObject = JsonConvert.DeserializeObject<ResponseRemoveUserFromTeam>(response.Content);
                        break;
                    default:
                        log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", methodUri, response.StatusCode);
                        responseObject = JsonConvert.DeserializeObject<ResponseRemoveUserFromTeam>(response.Content);
                        break;
                }
                // An error reply with an empty body deserializes to null; its status is still
                // returned.
                responseObject = responseObject ?? new ResponseRemoveUserFromTeam();
                responseObject.StatusCode = (int)response.StatusCode;
                return responseObject;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", methodUri, response, e);
                throw e;
            }
        }

        /*
         * Get tags from the team.
         */
        public ResponseGetTags GetTags(string teamId)
        {
            // Only the team id is taken. Tags are read for the whole team, with no filter.
            Validator.ValidateHex(teamId, "teamId", 24);

            string methodUri = string.Format("/api/teams/{0}/tags", teamId);
            Method method = Method.GET;
            IRestResponse response = null;
            try
            {
                // Create a client connection.
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(methodUri, method);

                // Set the request headers.
                var contentJson = string.Empty;
                var headers = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", contentJson.Length, null);
                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                // Execute.
                response = client.Execute(request);

                try
                {
                    // As in the other read methods, the body must parse as a JSON object or the
                    // call fails here.
                    var obj = JObject.Parse(response.Content);
                    ResponseGetTags users;
                    // 403 is not listed, so a 403 goes to the default branch and throws instead of
                    // returning.
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            users = JsonConvert.DeserializeObject<ResponseGetTags>(response.Content);
                            break;
                        case 400:
                        case 404:
                            users = JsonConvert.DeserializeObject<ResponseGetTags>(response.Content);
                            break;
                        case 200:
                            users = JsonConvert.DeserializeObject<ResponseGetTags>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", methodUri, response.StatusCode);
                            // Unlike the other methods, any status other than 200, 400, 401 or 404
                            // throws. A 500, for example, is logged here, again by the inner catch
                            // and again by the outer catch, and reaches the caller as
                            // InvalidOperationException.
                            throw new InvalidOperationException("Method returned unexpected status code.");
                    }
                    users.StatusCode = (int)response.StatusCode;
                    return users;
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Failed retrieving users with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", methodUri, response, e);
                throw e;
            }
        }

        /*
         * Create a new tag.
         */
        public ResponseCreateTag CreateTag(string teamId, string tagName, string tagDescription)
        {
            // tagName must be non-null. tagDescription is not validated and may be null, in which
            // case it is sent as a JSON null.
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateNonNullString(tagName, "tagName", -1);

            var methodUri = string.Format("/api/teams/{0}/tags", teamId);
            var method = Method.POST;
            IRestResponse response = null;
            try
            {
                // Create a client connection.
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(methodUri, method);

                // visibility is always sent as true. For example, tagName "Urgent" with a null
                // description gives {"visibility":true,"name":"Urgent","description":null}, 54
                // characters, which is the length passed to CreateHeaders.
                var newRecord = new
                {
                    visibility = true,
                    name = tagName,
                    description = tagDescription
                };
                string bodyAsJson = JsonConvert.SerializeObject(newRecord);

                // Set the request headers.
                var headers = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", bodyAsJson.Length, null);
                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                // Put the body into the message.
                request.RequestFormat = DataFormat.Json;
                // The anonymous object itself is added as the body and serialized by RestSharp.
                // The length given to CreateHeaders came from JsonConvert's string at the earlier
                // step.
                request.AddJsonBody(newRecord);

                // Execute.
                response = client.Execute(request);

                try
                {
                    var obj = JObject.Parse(response.Content);
                    ResponseCreateTag result;
                    // Unlike the other methods, 403 and 406 are listed, so both are deserialized
                    // and returned without the unexpected-status log.
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            result = JsonConvert.DeserializeObject<ResponseCreateTag>(response.Content);
                            break;
                        case 400:
                        case 403:
                        case 404:
                        case 406:
                            result = JsonConvert.DeserializeObject<ResponseCreateTag>(response.Content);
                            break;
                        case 200:
                            result = JsonConvert.DeserializeObject<ResponseCreateTag>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", methodUri, response.StatusCode);
                            result = JsonConvert.DeserializeObject<ResponseCreateTag>(response.Content);
                            break;
                    }
                    result.StatusCode = (int)response.StatusCode;
                    return result;
                }
                catch (Exception e)
                {
                    // This catch logs only the exception message. The outer catch then logs the
                    // URI, the response and the full exception.
                    log.ErrorFormat("Failed retrieving teams with error: {0}", e.Message);
                    throw e;
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", methodUri, response, e);
                throw e;
            }
        }

        /*
         * Batch create/destroy associations between tags and a document.
         */
        public ResponseAssignTagsToDocument AssignTagsToDocument(string teamId, string documentId, List<string> tagIds)
        {
            // documentId goes into the path. The tag ids travel in the body.
            Validator.ValidateHex(teamId, "teamId", 24);
            Validator.ValidateHex(documentId, "documentId", 24);
            Validator.ValidateNonNull(tagIds, "tagIds");
            // Each tag id is checked in list order, and the first rejected one stops the call
            // before any request. An empty list passes and sends assign as an empty array.
            tagIds.ForEach(tagId =>
            {
                Validator.ValidateHex(tagId, "tagId", 24);
            });

            // The path names both the team and the document. The body adds the type "document" and
            // the list of tag ids.
            var methodUri = string.Format("/api/teams/{0}/tags/assign/{1}", teamId, documentId);
            var method = Method.PATCH;
            IRestResponse response = null;
            try
            {
                // Create a client connection.
                var client = new RestClient(authenticationProvider.ServerUrl);

                var request = new RestRequest(methodUri, method);

                // For example, two tag ids give {"type":"document","assign":["<id1>","<id2>"]}.
                // Every id in tagIds is sent in the assign array.
                var newRecord = new
                {
                    type = "document",
                    assign = tagIds.ToArray()
                };
                string bodyAsJson = JsonConvert.SerializeObject(newRecord);

                // Set the request headers.
                var headers = authenticationProvider.CreateHeaders(method.ToString(), teamId, "application/json", bodyAsJson.Length, null);
                foreach (var header in headers)
                {
                    client.AddDefaultHeader(header.Key, header.Value);
                }

                // Put the body into the message.
                request.RequestFormat = DataFormat.Json;
                // The anonymous object is serialized by RestSharp for the body, while its
                // JsonConvert string at the previous step supplied only the length.
                request.AddJsonBody(newRecord);

                // Execute.
                response = client.Execute(request);

                try
                {
                    var obj = JObject.Parse(response.Content);
                    ResponseAssignTagsToDocument result;
                    // 401, 400, 403, 404, 200 and any other status all return the deserialized
                    // body. Only the 401 callback and the default-case log set them apart.
                    switch ((int)response.StatusCode)
                    {
                        case 401:
                            OnAuthenticationFailed(EventArgs.Empty);
                            result = JsonConvert.DeserializeObject<ResponseAssignTagsToDocument>(response.Content);
                            break;
                        case 400:
                        case 403:
                        case 404:
                            result = JsonConvert.DeserializeObject<ResponseAssignTagsToDocument>(response.Content);
                            break;
                        case 200:
                            result = JsonConvert.DeserializeObject<ResponseAssignTagsToDocument>(response.Content);
                            break;
                        default:
                            log.ErrorFormat("A call to `{0}` returned unexpected status code. {1}", methodUri, response.StatusCode);
                            result = JsonConvert.DeserializeObject<ResponseAssignTagsToDocument>(response.Content);
                            break;
                    }
                    result.StatusCode = (int)response.StatusCode;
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
                log.ErrorFormat("Error while running `{0}` with response. {1}. \n Error: {2}", methodUri, response, e);
                throw e;
            }
        }

        /// <summary>
        /// A single static logger, named after the declaring type, is shared by every call in this
        /// class and by other threads using it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
