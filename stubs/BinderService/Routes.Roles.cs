// Part of the binder web service stand-in: the routes of library jobs L10 and L11 (team roles,
// users in roles, permissions of a role or user on a team, binder, folder or document).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BinderService
{
    public partial class BinderServer
    {
        #region Shared by the routes of L9 to L14

        /// <summary>The team, when the signed-in user is a member: 400 bad id, 404 unknown, 403 not a member.</summary>
        private JObject TeamOfMember(Request req, string teamId)
        {
            if (!Store.IsId(teamId)) throw new HttpError(400, "`teamId` is not a valid id.");
            var team = Data.Get("teams", teamId);
            if (!IsTeamMember(team, (string)req.User["id"])) throw new HttpError(403, "You are not a member of this team.");
            return team;
        }

        private static bool IsTeamMember(JObject team, string userId)
        {
            return (team["userIds"] as JArray ?? new JArray()).Any(u => string.Equals((string)u, userId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>An id from the path; 400 when it is not a 24-character hex id.</summary>
        private static string IdParam(Request req, string name)
        {
            var id = req.Param(name);
            if (!Store.IsId(id)) throw new HttpError(400, "`" + name + "` is not a valid id.");
            return id;
        }

        /// <summary>id, email and name of a user (UserSummaryModel, UserModelSimple).</summary>
        private static JObject UserSummaryOf(JObject user)
        {
            return new JObject { ["id"] = user["id"], ["email"] = user["email"], ["name"] = user["name"] };
        }

        private static bool SameId(JToken a, string b)
        {
            return string.Equals((string)a, b, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Roles (L10)

        private JObject RoleOfTeam(JObject team, string roleId, int statusWhenMissing = 404)
        {
            var role = Data.Find("roles", roleId);
            if (role == null || !SameId(role["teamId"], (string)team["id"])) throw new HttpError(statusWhenMissing, "No role with id " + roleId + " in this team.");
            return role;
        }

        /// <summary>True while the assignment is active and now lies between its start and end.</summary>
        private static bool IsCurrent(JObject assignment)
        {
            var now = DateTime.UtcNow;
            var start = (DateTime?)assignment["start"];
            var end = (DateTime?)assignment["end"];
            return (bool?)assignment["isActive"] != false
                   && (start == null || start.Value.ToUniversalTime() <= now)
                   && (end == null || end.Value.ToUniversalTime() > now);
        }

        private IEnumerable<JObject> RoleAssignments(string roleId)
        {
            return Data["userRoles"].Where(a => SameId(a["roleId"], roleId));
        }

        [Route("GET", "api/teams/{teamId}/roles")]
        private Reply GetRoles(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            int pageSize = int.TryParse(req.Query["pageSize"], out var s) && s > 0 ? s : 20;
            int pageNum = int.TryParse(req.Query["pageNum"], out var n) && n > 0 ? n : 1;
            string term = null, field = "name";
            if (!string.IsNullOrEmpty(req.Query["filter"]))
            {
                JObject filter;
                try { filter = JObject.Parse(req.Query["filter"]); }
                catch (Newtonsoft.Json.JsonException) { throw new HttpError(400, "`filter` is not a JSON object."); }
                term = (string)filter["name"];
                field = (string)filter["field"] ?? "name";
            }
            var roles = Data["roles"].Where(r => SameId(r["teamId"], (string)team["id"]))
                .Where(r => string.IsNullOrEmpty(term) || ((string)r[field] ?? "").IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
            var sortBy = req.Query["sortBy"] ?? "name";
            roles = string.Equals(req.Query["sortDir"], "DESC", StringComparison.OrdinalIgnoreCase)
                ? roles.OrderByDescending(r => (string)r[sortBy], StringComparer.OrdinalIgnoreCase)
                : roles.OrderBy(r => (string)r[sortBy], StringComparer.OrdinalIgnoreCase);
            var all = roles.ToList();
            var page = all.Skip((pageNum - 1) * pageSize).Take(pageSize);
            return Reply.Json(new JObject
            {
                ["roles"] = new JObject { ["items"] = new JArray(page) },
                ["recordCount"] = all.Count
            });
        }

        [Route("POST", "api/teams/{teamId}/roles")]
        private Reply CreateRole(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var name = req.Required("name").Trim();
            if (Data["roles"].Any(r => SameId(r["teamId"], (string)team["id"]) && string.Equals((string)r["name"], name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new HttpError(400, "A role named `" + name + "` already exists.");
            }
            var now = DateTime.UtcNow;
            var role = Data.Add("roles", new JObject
            {
                ["name"] = name, ["teamId"] = team["id"], ["type"] = "role",
                ["createdAt"] = now, ["updatedAt"] = now, ["isAdminRole"] = false, ["isHiddenRole"] = false
            });
            return Reply.Json(new JObject { ["role"] = role });
        }

        [Route("PATCH", "api/teams/{teamId}/roles/{roleId}")]
        private Reply RenameRole(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var role = RoleOfTeam(team, IdParam(req, "roleId"));
            var name = req.Required("name").Trim();
            if (Data["roles"].Any(r => r != role && SameId(r["teamId"], (string)team["id"]) && string.Equals((string)r["name"], name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new HttpError(400, "A role named `" + name + "` already exists.");
            }
            role["name"] = name;
            role["updatedAt"] = DateTime.UtcNow;
            return Reply.Json(new JObject { ["role"] = role });
        }

        [Route("DELETE", "api/teams/{teamId}/roles/{roleId}")]
        private Reply DeleteRole(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var role = RoleOfTeam(team, IdParam(req, "roleId"));
            req.Required("reason");
            Data["userRoles"].RemoveAll(a => SameId(a["roleId"], (string)role["id"]));
            Data["permissions"].RemoveAll(p => (string)p["subjectType"] == "role" && SameId(p["subjectId"], (string)role["id"]));
            Data.Remove("roles", (string)role["id"]);
            return Reply.Json(new JObject { ["id"] = role["id"] });
        }

        /// <summary>The user when the role is currently theirs, else {"user": null}.</summary>
        [Route("GET", "api/teams/{teamId}/users/{userId}/roles/{roleId}")]
        private Reply IsUserInRole(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var role = RoleOfTeam(team, IdParam(req, "roleId"));
            var userId = IdParam(req, "userId");
            var user = Data.Find("users", userId);
            if (user == null || !IsTeamMember(team, userId)) throw new HttpError(404, "No user with id " + userId + " in this team.");
            var holds = RoleAssignments((string)role["id"]).Any(a => SameId(a["userId"], userId) && IsCurrent(a));
            JToken body = JValue.CreateNull();
            if (holds)
            {
                var copy = (JObject)user.DeepClone();
                copy.Remove("password");
                copy.Remove("hmacKey");
                body = copy;
            }
            return Reply.Json(new JObject { ["user"] = body });
        }

        [Route("GET", "api/teams/{teamId}/roles/{roleId}/users")]
        private Reply GetUsersForRole(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var role = RoleOfTeam(team, IdParam(req, "roleId"));
            var holders = new HashSet<string>(RoleAssignments((string)role["id"]).Where(IsCurrent).Select(a => ((string)a["userId"]).ToLowerInvariant()));
            var members = ((JArray)team["userIds"] ?? new JArray()).Select(u => Data.Find("users", (string)u)).Where(u => u != null).ToList();
            return Reply.Json(new JObject
            {
                ["users"] = new JObject
                {
                    ["current"] = new JArray(members.Where(u => holders.Contains(((string)u["id"]).ToLowerInvariant())).Select(UserSummaryOf)),
                    ["potential"] = new JArray(members.Where(u => !holders.Contains(((string)u["id"]).ToLowerInvariant())).Select(UserSummaryOf))
                },
                ["role"] = role
            });
        }

        /// <summary>Checks every user id of a role change: 400 when malformed or unknown, 424 when not in the team.</summary>
        private void CheckRoleUsers(JObject team, IEnumerable<string> userIds)
        {
            foreach (var userId in userIds)
            {
                if (!Store.IsId(userId) || Data.Find("users", userId) == null) throw new HttpError(400, "No user with id " + userId + ".");
                if (!IsTeamMember(team, userId)) throw new HttpError(424, "The user " + userId + " is not invited to the team.");
            }
        }

        /// <summary>Gives the role to the user, or renews the user's assignment of it.</summary>
        private JObject AssignRole(JObject team, JObject role, string userId, DateTime? start, DateTime? end, string by)
        {
            var now = DateTime.UtcNow;
            var assignment = RoleAssignments((string)role["id"]).FirstOrDefault(a => SameId(a["userId"], userId));
            if (assignment == null)
            {
                assignment = Data.Add("userRoles", new JObject
                {
                    ["roleId"] = role["id"], ["userId"] = userId, ["teamId"] = team["id"], ["type"] = "userRole",
                    ["createdAt"] = now, ["createdBy"] = by
                });
            }
            assignment["isActive"] = true;
            assignment["updatedAt"] = now;
            assignment["updatedBy"] = by;
            assignment.Remove("start");
            assignment.Remove("end");
            if (start != null) assignment["start"] = start.Value.ToUniversalTime();
            if (end != null) assignment["end"] = end.Value.ToUniversalTime();
            return assignment;
        }

        [Route("POST", "api/teams/{teamId}/user-roles")]
        private Reply AssignUsersToRole(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var items = (req.Json as JArray ?? throw new HttpError(400, "The request body must be a JSON array.")).OfType<JObject>().ToList();
            var roles = items.Select(i => RoleOfTeam(team, (string)i["roleId"], 400)).ToList();
            CheckRoleUsers(team, items.Select(i => (string)i["userId"]));
            var created = new JArray();
            for (int i = 0; i < items.Count; i++)
            {
                var assignment = AssignRole(team, roles[i], (string)items[i]["userId"], (DateTime?)items[i]["start"], (DateTime?)items[i]["end"], (string)req.User["id"]);
                if ((bool?)items[i]["isActive"] == false) assignment["isActive"] = false;
                var copy = (JObject)assignment.DeepClone();
                copy["role"] = roles[i];
                created.Add(copy);
            }
            return Reply.Json(new JObject { ["created"] = created });
        }

        [Route("DELETE", "api/teams/{teamId}/user-roles")]
        private Reply RemoveUsersFromRole(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var items = (req.Json as JArray ?? throw new HttpError(400, "The request body must be a JSON array.")).OfType<JObject>().ToList();
            var roles = items.Select(i => RoleOfTeam(team, (string)i["roleId"], 400)).ToList();
            CheckRoleUsers(team, items.Select(i => (string)i["userId"]));
            int removed = 0;
            for (int i = 0; i < items.Count; i++)
            {
                removed += Data["userRoles"].RemoveAll(a => SameId(a["roleId"], (string)roles[i]["id"]) && SameId(a["userId"], (string)items[i]["userId"]));
            }
            return Reply.Json(new JObject { ["removedCount"] = removed });
        }

        [Route("PATCH", "api/teams/{teamId}/roles/{roleId}/users")]
        private Reply AssignRemoveUsersOfRole(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var role = RoleOfTeam(team, IdParam(req, "roleId"));
            var body = req.JsonObject();
            var toAdd = (body["toAdd"] as JArray ?? new JArray()).Select(u => (string)u).ToList();
            var toRemove = (body["toRemove"] as JArray ?? new JArray()).Select(u => (string)u).ToList();
            CheckRoleUsers(team, toAdd.Concat(toRemove));
            foreach (var userId in toAdd) AssignRole(team, role, userId, null, null, (string)req.User["id"]);
            foreach (var userId in toRemove) Data["userRoles"].RemoveAll(a => SameId(a["roleId"], (string)role["id"]) && SameId(a["userId"], userId));
            return Reply.Json(new JObject { ["added"] = new JArray(toAdd), ["removed"] = new JArray(toRemove) });
        }

        #endregion

        #region Permissions (L11)

        /// <summary>
        /// The privileges an object type offers: client id, display name, children. A granted
        /// privilege is stored by client id; the tree is rebuilt from this list on every read.
        /// </summary>
        private class Privilege
        {
            public string ClientId, Name;
            public Privilege[] Children = new Privilege[0];
            public Privilege(string clientId, string name, params Privilege[] children) { ClientId = clientId; Name = name; Children = children; }
        }

        private static readonly Dictionary<string, Privilege[]> PrivilegesByObjectType = new Dictionary<string, Privilege[]>
        {
            ["team"] = new[]
            {
                new Privilege("manageTeam", "Manage Team",
                    new Privilege("manageRoles", "Manage Roles"),
                    new Privilege("manageTags", "Manage Tags"),
                    new Privilege("manageTemplates", "Manage Templates")),
                new Privilege("viewTeamProfile", "View Team Profile")
            },
            ["binder"] = ContentPrivileges(),
            ["folder"] = ContentPrivileges(),
            ["document"] = new[]
            {
                new Privilege("viewDocument", "View Document", new Privilege("downloadDocument", "Download Document")),
                new Privilege("manageDocument", "Manage Document",
                    new Privilege("renameDocument", "Rename Document"),
                    new Privilege("deleteDocument", "Delete Document")),
                new Privilege("signDocument", "Sign Document")
            }
        };

        private static Privilege[] ContentPrivileges()
        {
            return new[]
            {
                new Privilege("viewDocuments", "View Documents", new Privilege("downloadDocuments", "Download Documents")),
                new Privilege("manageContent", "Manage Content",
                    new Privilege("uploadDocuments", "Upload Documents"),
                    new Privilege("renameContent", "Rename Content"),
                    new Privilege("deleteContent", "Delete Content")),
                new Privilege("requestSignatures", "Request Signatures")
            };
        }

        /// <summary>The object the permissions are on: (name, full path); 400 unknown type, 404 not in the team.</summary>
        private Tuple<string, string> PermissionObject(JObject team, string objectType, string objectId)
        {
            var teamId = (string)team["id"];
            switch (objectType)
            {
                case "team":
                    if (!SameId(team["id"], objectId)) throw new HttpError(404, "No team with id " + objectId + ".");
                    return Tuple.Create((string)team["name"], "/" + team["name"]);
                case "binder":
                case "folder":
                case "document":
                    var item = Data.Find(objectType + "s", objectId);
                    if (item == null || !SameId(item["teamId"], teamId)) throw new HttpError(404, "No " + objectType + " with id " + objectId + " in this team.");
                    var name = (string)item[objectType == "document" ? "title" : "name"];
                    var names = new List<string> { name };
                    var parentId = objectType == "folder" ? (string)item["parentId"] : (string)item["folderId"];
                    for (var folder = parentId == null ? null : Data.Find("folders", parentId); folder != null;
                         folder = (string)folder["parentId"] == null ? null : Data.Find("folders", (string)folder["parentId"]))
                    {
                        names.Insert(0, (string)folder["name"]);
                    }
                    var binder = objectType == "binder" ? null : Data.Find("binders", (string)item["binderId"]);
                    if (binder != null) names.Insert(0, (string)binder["name"]);
                    return Tuple.Create(name, "/" + team["name"] + "/" + string.Join("/", names));
                default:
                    throw new HttpError(400, "Unknown object type `" + objectType + "`.");
            }
        }

        /// <summary>The subject as the library's RoleModel reads it; 400 unknown type, 404 not in the team.</summary>
        private JObject PermissionSubject(JObject team, string subjectType, string subjectId)
        {
            if (!Store.IsId(subjectId)) throw new HttpError(400, "`subjectId` is not a valid id.");
            switch (subjectType)
            {
                case "role":
                    return RoleOfTeam(team, subjectId);
                case "user":
                    var user = Data.Find("users", subjectId);
                    if (user == null || !IsTeamMember(team, subjectId)) throw new HttpError(404, "No user with id " + subjectId + " in this team.");
                    return new JObject { ["id"] = user["id"], ["name"] = user["name"], ["teamId"] = team["id"], ["type"] = "user" };
                default:
                    throw new HttpError(400, "Unknown subject type `" + subjectType + "`.");
            }
        }

        private JObject PermissionGrant(string teamId, string subjectType, string subjectId, string objectType, string objectId)
        {
            return Data["permissions"].FirstOrDefault(p => SameId(p["teamId"], teamId)
                && (string)p["subjectType"] == subjectType && SameId(p["subjectId"], subjectId)
                && (string)p["objectType"] == objectType && SameId(p["objectId"], objectId));
        }

        /// <summary>Privileges as {clientId: {name, has, isHidden, clientId, parents, permissions}}; a leaf has no "permissions".</summary>
        private static JObject PrivilegeTree(IEnumerable<Privilege> privileges, ICollection<string> granted, List<string> parents)
        {
            var result = new JObject();
            foreach (var p in privileges)
            {
                var node = new JObject
                {
                    ["name"] = p.Name,
                    ["has"] = granted.Contains(p.ClientId),
                    ["isHidden"] = false,
                    ["clientId"] = p.ClientId,
                    ["parents"] = new JArray(parents)
                };
                if (p.Children.Length > 0)
                {
                    node["permissions"] = PrivilegeTree(p.Children, granted, parents.Concat(new[] { p.ClientId }).ToList());
                }
                result[p.ClientId] = node;
            }
            return result;
        }

        /// <summary>Client ids marked "has": true anywhere in a privilege object of that shape.</summary>
        private static void GrantedIn(JToken permissions, ICollection<string> known, List<string> granted)
        {
            foreach (var property in (permissions as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var node = property.Value as JObject;
                if (node == null) continue;
                var clientId = (string)node["clientId"] ?? property.Name;
                if (!known.Contains(clientId)) throw new HttpError(400, "Unknown privilege `" + clientId + "`.");
                if ((bool?)node["has"] == true) granted.Add(clientId);
                GrantedIn(node["permissions"], known, granted);
            }
        }

        private static IEnumerable<Privilege> AllPrivileges(IEnumerable<Privilege> privileges)
        {
            return privileges.SelectMany(p => new[] { p }.Concat(AllPrivileges(p.Children)));
        }

        [Route("GET", "api/teams/{teamId}/permissions")]
        private Reply GetPermissions(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var objectType = (req.Query["objectType"] ?? "").ToLowerInvariant();
            var objectId = req.Query["objectId"];
            var subjectType = (req.Query["subjectType"] ?? "").ToLowerInvariant();
            var subjectId = req.Query["subjectId"];
            var subject = PermissionSubject(team, subjectType, subjectId);
            var target = PermissionObject(team, objectType, objectId);
            var grant = PermissionGrant((string)team["id"], subjectType, subjectId, objectType, objectId);
            var granted = new HashSet<string>((grant?["privileges"] as JArray ?? new JArray()).Select(x => (string)x));
            return Reply.Json(new JObject
            {
                ["subject"] = subject,
                ["tree"] = new JObject
                {
                    ["id"] = objectId, ["name"] = target.Item1, ["type"] = objectType, ["fullPath"] = target.Item2,
                    ["permissions"] = PrivilegeTree(PrivilegesByObjectType[objectType], granted, new List<string>())
                }
            });
        }

        /// <summary>Stores the privileges marked "has" in the tree as the subject's grant on the tree's object.</summary>
        [Route("PATCH", "api/teams/{teamId}/permissions")]
        private Reply AssignPermissions(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var body = req.JsonObject();
            var subjectType = ((string)body["subjectType"] ?? (string)body["subject"]?["type"] ?? "").ToLowerInvariant();
            var subjectId = (string)body["subjectId"] ?? (string)body["subject"]?["id"];
            var subject = PermissionSubject(team, subjectType, subjectId);
            var tree = body["tree"] as JObject ?? throw new HttpError(400, "`tree` is required.");
            var objectType = ((string)tree["type"] ?? "").ToLowerInvariant();
            var objectId = (string)tree["id"];
            PermissionObject(team, objectType, objectId);
            var known = new HashSet<string>(AllPrivileges(PrivilegesByObjectType[objectType]).Select(p => p.ClientId));
            var granted = new List<string>();
            GrantedIn(tree["permissions"], known, granted);
            var grant = PermissionGrant((string)team["id"], subjectType, subjectId, objectType, objectId)
                        ?? Data.Add("permissions", new JObject
                        {
                            ["teamId"] = team["id"], ["subjectType"] = subjectType, ["subjectId"] = subjectId,
                            ["objectType"] = objectType, ["objectId"] = objectId
                        });
            grant["privileges"] = new JArray(granted.Distinct());
            grant["updatedAt"] = DateTime.UtcNow;
            grant["updatedBy"] = req.User["id"];
            return Reply.Json(new JObject { ["role"] = subject });
        }

        #endregion
    }
}
