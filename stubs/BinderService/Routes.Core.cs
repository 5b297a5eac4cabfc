// Part of the binder web service stand-in: the routes of library jobs L1 to L8 (sessions, users,
// teams, binders, folders, browsing, documents, downloads).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BinderService
{
    public partial class BinderServer
    {
        #region Sessions and users (L1-L4)

        /// <summary>Signs in with email and password (form fields); the token is in the x_access_token header.</summary>
        [Route("POST", "api/sessions", Anonymous = true)]
        private Reply CreateSession(Request req)
        {
            var user = Data.UserByEmail(req.Required("email"));
            if (user == null || (string)user["password"] != req.Required("password"))
            {
                throw new HttpError(401, "Wrong e-mail or password.");
            }
            return Reply.Json(new JObject { ["user"] = PublicUser(user) })
                .WithHeader("x_access_token", IssueToken((string)user["email"], TimeSpan.FromHours(1)));
        }

        /// <summary>Where a user signs in: remote when the user has an "identityProvider" entry.</summary>
        [Route("GET", "api/sessions/identity-provider", Anonymous = true)]
        private Reply GetIdentityProvider(Request req)
        {
            var user = Data.UserByEmail(req.Required("email")) ?? throw new HttpError(404, "No user with that e-mail.");
            var provider = user["identityProvider"] as JObject;
            return Reply.Json(new JObject
            {
                ["isRemote"] = (bool?)provider?["isRemote"] ?? false,
                ["loginUrl"] = (string)provider?["loginUrl"] ?? BaseUrl + "api/sessions"
            });
        }

        [Route("GET", "api/users/me")]
        private Reply GetCurrentUser(Request req)
        {
            return Reply.Json(new JObject { ["user"] = PublicUser(req.User) });
        }

        #endregion

        #region Teams and their users (L5)

        [Route("GET", "api/teams")]
        private Reply GetTeams(Request req)
        {
            var teams = Data["teams"].Where(t => IsMember(t, (string)req.User["id"])).Select(TeamView);
            return Reply.Json(new JObject { ["teams"] = new JArray(teams) });
        }

        [Route("GET", "api/teams/{teamId}/users/{userId}")]
        private Reply GetTeamUser(Request req)
        {
            var team = TeamOf(req);
            var userId = req.Param("userId");
            var user = IsMember(team, userId) ? Data.Find("users", userId) : null;
            if (user == null) throw new HttpError(404, "The user is not in the team.");
            return Reply.Json(new JObject { ["user"] = PublicUser(user) });
        }

        /// <summary>Members, filtered by e-mail or name (filter), sorted (sortBy, sortDir) and paged (pageSize, pageNum).</summary>
        [Route("GET", "api/teams/{teamId}/users")]
        private Reply GetTeamUsers(Request req)
        {
            var team = TeamOf(req);
            int pageSize = IntQuery(req, "pageSize", 20), pageNum = IntQuery(req, "pageNum", 1);
            if (pageSize < 1 || pageNum < 1) throw new HttpError(400, "pageSize and pageNum must be positive.");
            var filter = req.Query["filter"];
            var users = Members(team).Where(u => string.IsNullOrWhiteSpace(filter)
                || ((string)u["email"] ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                || ((string)u["name"] ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            var sortBy = req.Query["sortBy"] ?? "email";
            users = users.OrderBy(u => (string)u[sortBy] ?? "", StringComparer.OrdinalIgnoreCase).ToList();
            if (string.Equals(req.Query["sortDir"], "DESC", StringComparison.OrdinalIgnoreCase)) users.Reverse();
            var page = users.Skip((pageNum - 1) * pageSize).Take(pageSize).Select(PublicUser);
            return Reply.Json(new JObject { ["items"] = new JArray(page), ["recordCount"] = users.Count });
        }

        /// <summary>Adds the users of the e-mails to the team; unknown e-mails become new unconfirmed users.</summary>
        [Route("POST", "api/teams/{teamId}/users")]
        private Reply InviteUsers(Request req)
        {
            var team = TeamOf(req);
            var emails = req.JsonObject()["emails"] as JArray;
            if (emails == null || emails.Count == 0 || emails.Any(e => string.IsNullOrWhiteSpace((string)e) || !((string)e).Contains("@")))
            {
                throw new HttpError(400, "`emails` must list e-mail addresses.");
            }
            var invited = new JArray();
            foreach (string email in emails)
            {
                var user = Data.UserByEmail(email) ?? Data.Add("users", new JObject
                {
                    ["email"] = email,
                    ["name"] = email,
                    ["isConfirmed"] = false,
                    ["createdAt"] = Now(),
                    ["updatedAt"] = Now(),
                    ["profile"] = new JObject { ["firstName"] = null, ["lastName"] = null }
                });
                if (!IsMember(team, (string)user["id"])) ((JArray)team["userIds"]).Add((string)user["id"]);
                invited.Add(PublicUser(user));
            }
            return Reply.Json(new JObject { ["users"] = invited });
        }

        [Route("DELETE", "api/teams/{teamId}/users/{userId}")]
        private Reply RemoveUserFromTeam(Request req)
        {
            var team = TeamOf(req);
            var member = ((JArray)team["userIds"]).FirstOrDefault(x => (string)x == req.Param("userId"));
            if (member == null) throw new HttpError(404, "The user is not in the team.");
            member.Remove();
            return Reply.Json(new JObject());
        }

        /// <summary>Takes the user out of every role of the team and drops the user's permissions there.</summary>
        [Route("DELETE", "api/teams/{teamId}/permissions")]
        private Reply RevokeAllPermissionsAndRoles(Request req)
        {
            var team = TeamOf(req);
            var body = req.JsonObject();
            var subjectId = (string)body["subjectId"];
            if (!Store.IsId(subjectId) || (string)body["subjectType"] != "user") throw new HttpError(400, "A user `subjectId` is required.");
            var user = Data.Get("users", subjectId);
            var roles = new JArray();
            foreach (var held in Data["userRoles"].Where(a => (string)a["teamId"] == (string)team["id"] && (string)a["userId"] == subjectId).ToList())
            {
                Data["userRoles"].Remove(held);
                roles.Add(Data.Find("roles", (string)held["roleId"])?.DeepClone());
            }
            Data["permissions"].RemoveAll(p => (string)p["teamId"] == (string)team["id"] && (string)p["subjectId"] == subjectId);
            return Reply.Json(new JObject { ["subject"] = PublicUser(user), ["roles"] = roles });
        }

        #endregion

        #region Binders (L6)

        [Route("GET", "api/teams/{teamId}/binders")]
        private Reply GetBinders(Request req)
        {
            var team = TeamOf(req);
            var binders = Data["binders"].Where(b => (string)b["teamId"] == (string)team["id"]).Select(BinderView);
            return Reply.Json(new JObject { ["binders"] = new JArray(binders) });
        }

        [Route("POST", "api/teams/{teamId}/binders")]
        private Reply CreateBinder(Request req)
        {
            var team = TeamOf(req);
            var binder = Data.Add("binders", new JObject
            {
                ["teamId"] = team["id"],
                ["name"] = RequiredName(req),
                ["createdAt"] = Now(),
                ["updatedAt"] = Now()
            });
            return Reply.Json(new JObject { ["binder"] = BinderView(binder) });
        }

        /// <summary>Renames a binder; another binder of the team with that name gives 409.</summary>
        [Route("PATCH", "api/teams/{teamId}/binders/{binderId}")]
        private Reply RenameBinder(Request req)
        {
            var team = TeamOf(req);
            var binder = BinderOf(team, req.Param("binderId"));
            var name = RequiredName(req);
            if (Data["binders"].Any(b => b != binder && (string)b["teamId"] == (string)team["id"] && NameIs(b, name)))
            {
                throw new HttpError(409, "A binder named `" + name + "` already exists.");
            }
            binder["name"] = name;
            binder["updatedAt"] = Now();
            return Reply.Json(new JObject { ["binder"] = BinderView(binder) });
        }

        /// <summary>Deletes a binder with its folders and documents; answers an empty body.</summary>
        [Route("DELETE", "api/teams/{teamId}/binders/{binderId}")]
        private Reply DeleteBinder(Request req)
        {
            var team = TeamOf(req);
            var binder = BinderOf(team, req.Param("binderId"));
            RequiredReason(req);
            var id = (string)binder["id"];
            Data["folders"].RemoveAll(f => (string)f["binderId"] == id);
            foreach (var doc in Data["documents"].Where(d => (string)d["binderId"] == id).ToList()) RemoveDocument(doc);
            Data.Remove("binders", id);
            return new Reply();
        }

        #endregion

        #region Folders and browsing (L7)

        [Route("POST", "api/teams/{teamId}/binders/{binderId}/folders")]
        [Route("POST", "api/teams/{teamId}/binders/{binderId}/folders/{parentId}")]
        private Reply CreateFolder(Request req)
        {
            var binder = BinderOf(TeamOf(req), req.Param("binderId"));
            var parent = req.Param("parentId") == null ? null : FolderOf(binder, req.Param("parentId"));
            var folder = AddFolder(binder, parent, RequiredName(req));
            return Reply.Json(new JObject { ["folder"] = FolderView(folder) });
        }

        /// <summary>Renames the folders of `folderIds`; a sibling with that name gives 409.</summary>
        [Route("PATCH", "api/teams/{teamId}/binders/{binderId}/folders")]
        private Reply RenameFolders(Request req)
        {
            var binder = BinderOf(TeamOf(req), req.Param("binderId"));
            var name = RequiredName(req);
            var ids = req.JsonObject()["folderIds"] as JArray;
            if (ids == null || ids.Count == 0) throw new HttpError(400, "`folderIds` is required.");
            var folders = ids.Select(id => FolderOf(binder, (string)id)).ToList();
            foreach (var folder in folders)
            {
                if (Data["folders"].Any(f => f != folder && (string)f["binderId"] == (string)binder["id"]
                    && (string)f["parentId"] == (string)folder["parentId"] && NameIs(f, name)))
                {
                    throw new HttpError(409, "A folder named `" + name + "` already exists there.");
                }
            }
            foreach (var folder in folders)
            {
                folder["name"] = name;
                folder["updatedAt"] = Now();
            }
            return Reply.Json(new JObject { ["folders"] = new JArray(folders.Select(FolderView)) });
        }

        /// <summary>Deletes a folder with its subfolders and their documents.</summary>
        [Route("DELETE", "api/teams/{teamId}/binders/{binderId}/folders/{folderId}")]
        private Reply DeleteFolder(Request req)
        {
            var binder = BinderOf(TeamOf(req), req.Param("binderId"));
            var folder = FolderOf(binder, req.Param("folderId"));
            RequiredReason(req);
            var folders = new List<JObject> { folder };
            for (int i = 0; i < folders.Count; i++)
            {
                folders.AddRange(Data["folders"].Where(f => (string)f["parentId"] == (string)folders[i]["id"]));
            }
            var deletedFolders = new JArray(folders.Select(FolderView));
            var docs = Data["documents"].Where(d => folders.Any(f => (string)f["id"] == (string)d["folderId"])).ToList();
            var deletedDocs = new JArray(docs.Select(DocumentContainer));
            docs.ForEach(RemoveDocument);
            folders.ForEach(f => Data.Remove("folders", (string)f["id"]));
            return Reply.Json(new JObject
            {
                ["errors"] = new JArray(),
                ["result"] = new JObject
                {
                    ["deletedFolders"] = deletedFolders,
                    ["deletedDocs"] = deletedDocs,
                    ["folderDeleteCount"] = deletedFolders.Count,
                    ["documentDeleteCount"] = deletedDocs.Count,
                    ["brokenShotcuts"] = 0
                }
            });
        }

        /// <summary>
        /// Builds a folder structure in the binder (or under `folderId`). The template text is a
        /// JSON tree: an array of nodes {"name": "...", "items": [nodes]}. Names already present at
        /// a level are reused. Answers {tree: [the nodes, with their ids and items]}.
        /// </summary>
        [Route("POST", "api/teams/{teamId}/binders/{binderId}/template")]
        private Reply UploadFolderStructure(Request req)
        {
            var binder = BinderOf(TeamOf(req), req.Param("binderId"));
            var body = req.JsonObject();
            var folderId = (string)body["folderId"];
            var parent = string.IsNullOrWhiteSpace(folderId) ? null : FolderOf(binder, folderId);
            JArray nodes;
            try { nodes = JArray.Parse((string)body["template"] ?? ""); }
            catch (JsonException) { throw new HttpError(400, "`template` must be a JSON array of {name, items} nodes."); }
            return Reply.Json(new JObject { ["tree"] = BuildTree(binder, parent, nodes) });
        }

        private JArray BuildTree(JObject binder, JObject parent, JArray nodes)
        {
            var tree = new JArray();
            foreach (var node in nodes)
            {
                var name = (node as JObject)?["name"]?.ToString();
                if (string.IsNullOrWhiteSpace(name)) throw new HttpError(400, "Every template node needs a name.");
                var folder = Data["folders"].FirstOrDefault(f => (string)f["binderId"] == (string)binder["id"]
                    && (string)f["parentId"] == (string)parent?["id"] && NameIs(f, name)) ?? AddFolder(binder, parent, name);
                var view = FolderView(folder);
                view["items"] = BuildTree(binder, folder, node["items"] as JArray ?? new JArray());
                tree.Add(view);
            }
            return tree;
        }

        /// <summary>The binder or folder `objectId` with its direct folders (and documents when includeDocs=true) as items.</summary>
        [Route("GET", "api/teams/{teamId}/browse")]
        private Reply Browse(Request req)
        {
            var team = TeamOf(req);
            var objectId = req.Required("objectId");
            JObject root, binder;
            string folderId = null;
            switch (req.Query["objectType"])
            {
                case "binder":
                    binder = BinderOf(team, objectId);
                    root = BinderView(binder);
                    break;
                case "folder":
                    var folder = Data.Find("folders", objectId);
                    if (folder == null || (string)folder["teamId"] != (string)team["id"]) throw new HttpError(404, "No folder with id " + objectId);
                    binder = Data.Get("binders", (string)folder["binderId"]);
                    folderId = objectId;
                    root = FolderView(folder);
                    break;
                default:
                    throw new HttpError(400, "`objectType` must be binder or folder.");
            }
            var items = new JArray(Data["folders"].Where(f => (string)f["binderId"] == (string)binder["id"] && (string)f["parentId"] == folderId).Select(FolderView));
            if (req.Query["includeDocs"] == "true")
            {
                foreach (var d in Data["documents"].Where(d => (string)d["binderId"] == (string)binder["id"] && (string)d["folderId"] == folderId))
                {
                    items.Add(DocumentContainer(d));
                }
            }
            root["items"] = items;
            return Reply.Json(new JObject { ["root"] = root });
        }

        #endregion

        #region Documents (L8)

        /// <summary>
        /// Multipart upload (teamId, binderId, folderId, importedVia, title, file). To api/documents it makes
        /// a new document; to api/documents/{documentId} a new version of that document.
        /// </summary>
        [Route("POST", "api/documents")]
        [Route("POST", "api/documents/{documentId}")]
        private Reply UploadDocument(Request req)
        {
            var binder = BinderOf(TeamOf(req, req.Form["teamId"]), req.Form["binderId"]);
            var folderId = req.Form["folderId"];
            if (!string.IsNullOrWhiteSpace(folderId)) FolderOf(binder, folderId);
            var file = req.Files.FirstOrDefault(f => f.Name == "file");
            if (file == null || string.IsNullOrWhiteSpace(file.FileName)) throw new HttpError(400, "A `file` part is required.");
            var ext = System.IO.Path.GetExtension(file.FileName).TrimStart('.');
            string md5;
            using (var hash = MD5.Create()) md5 = BitConverter.ToString(hash.ComputeHash(file.Bytes)).Replace("-", "").ToLowerInvariant();
            var fileInfo = new JObject { ["md5"] = md5, ["size"] = file.Bytes.Length };

            JObject doc;
            if (req.Param("documentId") != null)
            {
                doc = DocumentOf(req, req.Param("documentId"));
                doc["version"] = (int)doc["version"] + 1;
            }
            else
            {
                doc = Data.Add("documents", new JObject { ["version"] = 1, ["createdAt"] = Now(), ["hasPii"] = false, ["versions"] = new JArray() });
            }
            doc["teamId"] = binder["teamId"];
            doc["binderId"] = binder["id"];
            doc["folderId"] = string.IsNullOrWhiteSpace(folderId) ? null : folderId;
            doc["title"] = req.Form["title"] ?? System.IO.Path.GetFileNameWithoutExtension(file.FileName);
            doc["ext"] = ext;
            doc["rawFilename"] = file.FileName;
            doc["file"] = fileInfo;
            doc["importedVia"] = req.Form["importedVia"] ?? "api";
            doc["updatedAt"] = Now();
            doc["dateAttachmentUploaded"] = Now();
            doc["conversionStatus"] = "complete";
            ((JArray)doc["versions"]).Add(new JObject
            {
                ["number"] = doc["version"],
                ["fileExt"] = ext,
                ["comment"] = null,
                ["rawFilename"] = file.FileName,
                ["file"] = fileInfo.DeepClone()
            });
            Data.Blobs[doc["id"] + "/" + doc["version"]] = file.Bytes;
            return Reply.Json(new JObject { ["document"] = DocumentView(doc, (int)doc["version"]) });
        }

        [Route("GET", "api/documents/{documentId}/versions/{version}")]
        private Reply GetDocumentInfo(Request req)
        {
            var doc = DocumentOf(req, req.Param("documentId"));
            return Reply.Json(new JObject { ["document"] = DocumentView(doc, VersionOf(doc, req.Param("version"))) });
        }

        /// <summary>The latest version's bytes of a document.</summary>
        [Route("GET", "api/download/{documentId}")]
        private Reply DownloadById(Request req)
        {
            var doc = DocumentOf(req, req.Param("documentId"));
            return Download(doc, (int)doc["version"]);
        }

        /// <summary>The bytes of teamId/binderId/documentIds at `version` (0: the latest).</summary>
        [Route("GET", "api/download")]
        private Reply DownloadByQuery(Request req)
        {
            var binder = BinderOf(TeamOf(req, req.Query["teamId"]), req.Query["binderId"]);
            var doc = DocumentOf(req, req.Query["documentIds"]);
            if ((string)doc["binderId"] != (string)binder["id"]) throw new HttpError(404, "The document is not in that binder.");
            var version = req.Query["version"];
            return Download(doc, version == "0" ? (int)doc["version"] : VersionOf(doc, version));
        }

        /// <summary>Moves (documentIds, binderId, folderId), sets the expiry (ids, expiration) or the PII flag (ids, hasPII).</summary>
        [Route("PATCH", "api/documents")]
        private Reply UpdateDocuments(Request req)
        {
            var body = req.JsonObject();
            if (body["documentIds"] is JArray moveIds)
            {
                var docs = moveIds.Select(id => DocumentOf(req, (string)id)).ToList();
                var binder = Data.Find("binders", (string)body["binderId"]);
                if (binder == null || !docs.All(d => (string)d["teamId"] == (string)binder["teamId"])) throw new HttpError(404, "No binder with id " + body["binderId"] + " in the document's team.");
                var folderId = (string)body["folderId"];
                if (!string.IsNullOrWhiteSpace(folderId)) FolderOf(binder, folderId);
                foreach (var d in docs)
                {
                    d["binderId"] = binder["id"];
                    d["folderId"] = string.IsNullOrWhiteSpace(folderId) ? null : folderId;
                    d["updatedAt"] = Now();
                }
                return Reply.Json(new JObject { ["documents"] = new JArray(docs.Select(d => DocumentView(d, (int)d["version"]))), ["errors"] = new JArray() });
            }
            var ids = body["ids"] as JArray;
            if (ids == null || ids.Count == 0) throw new HttpError(400, "`ids` or `documentIds` is required.");
            var targets = ids.Select(id => DocumentOf(req, (string)id)).ToList();
            if (body.TryGetValue("expiration", out var expiration))
            {
                DateTime date = default(DateTime);
                if (expiration.Type != JTokenType.Null && !DateTime.TryParse((string)expiration, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
                {
                    throw new HttpError(400, "`expiration` is not a date.");
                }
                targets.ForEach(d => d["expirationDate"] = expiration.Type == JTokenType.Null ? null : date.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            }
            else if (body["hasPII"]?.Type == JTokenType.Boolean)
            {
                targets.ForEach(d => d["hasPii"] = body["hasPII"]);
            }
            else
            {
                throw new HttpError(400, "Nothing to update: give `expiration` or `hasPII`.");
            }
            targets.ForEach(d => d["updatedAt"] = Now());
            return Reply.Json(new JObject { ["documents"] = new JArray(targets.Select(d => DocumentView(d, (int)d["version"]))) });
        }

        [Route("PATCH", "api/documents/{documentId}")]
        private Reply RenameDocument(Request req)
        {
            var doc = DocumentOf(req, req.Param("documentId"));
            doc["title"] = RequiredName(req);
            doc["updatedAt"] = Now();
            return Reply.Json(new JObject { ["documents"] = new JArray(DocumentView(doc, (int)doc["version"])) });
        }

        /// <summary>Deletes the documents of `ids` (comma separated) with a `reason`; unknown ids are listed in errors.</summary>
        [Route("DELETE", "api/documents")]
        private Reply DeleteDocuments(Request req)
        {
            var ids = req.Required("ids").Split(',');
            RequiredReason(req);
            var errors = new JArray();
            int deleted = 0;
            foreach (var id in ids)
            {
                var doc = Data.Find("documents", id);
                if (doc == null || !IsMember(Data.Find("teams", (string)doc["teamId"]), (string)req.User["id"]))
                {
                    errors.Add(new JObject { ["statusCode"] = 404, ["error"] = "Not Found", ["message"] = "No document with id " + id });
                    continue;
                }
                RemoveDocument(doc);
                deleted++;
            }
            if (deleted == 0) throw new HttpError(404, "None of the documents was found.");
            return Reply.Json(new JObject { ["errors"] = errors });
        }

        #endregion

        #region Helpers

        private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

        /// <summary>A user without its password and key.</summary>
        private static JObject PublicUser(JObject user)
        {
            var copy = (JObject)user.DeepClone();
            copy.Remove("password");
            copy.Remove("hmacKey");
            copy.Remove("identityProvider");
            return copy;
        }

        private static bool IsMember(JObject team, string userId)
        {
            return team?["userIds"] is JArray ids && ids.Any(x => (string)x == userId);
        }

        private IEnumerable<JObject> Members(JObject team)
        {
            return ((JArray)team["userIds"]).Select(id => Data.Find("users", (string)id)).Where(u => u != null);
        }

        private static bool NameIs(JObject item, string name)
        {
            return string.Equals((string)item["name"], name, StringComparison.OrdinalIgnoreCase);
        }

        private static int IntQuery(Request req, string name, int fallback)
        {
            var text = req.Query[name];
            if (text == null) return fallback;
            return int.TryParse(text, out var value) ? value : throw new HttpError(400, "`" + name + "` must be a number.");
        }

        private static string RequiredName(Request req)
        {
            var name = (string)req.JsonObject()["name"];
            if (string.IsNullOrWhiteSpace(name)) throw new HttpError(400, "`name` is required.");
            return name.Trim();
        }

        private static void RequiredReason(Request req)
        {
            req.Required("reason");
        }

        /// <summary>The team of the teamId path value (or the given id): 400 bad id, 404 unknown, 403 not a member.</summary>
        private JObject TeamOf(Request req, string teamId = null)
        {
            teamId = teamId ?? req.Param("teamId");
            if (!Store.IsId(teamId)) throw new HttpError(400, "`teamId` must be a 24-character hex id.");
            var team = Data.Get("teams", teamId);
            if (!IsMember(team, (string)req.User["id"])) throw new HttpError(403, "You are not a member of this team.");
            return team;
        }

        private JObject BinderOf(JObject team, string binderId)
        {
            if (!Store.IsId(binderId)) throw new HttpError(400, "`binderId` must be a 24-character hex id.");
            var binder = Data.Find("binders", binderId);
            if (binder == null || (string)binder["teamId"] != (string)team["id"]) throw new HttpError(404, "No binder with id " + binderId);
            return binder;
        }

        private JObject FolderOf(JObject binder, string folderId)
        {
            if (!Store.IsId(folderId)) throw new HttpError(400, "`folderId` must be a 24-character hex id.");
            var folder = Data.Find("folders", folderId);
            if (folder == null || (string)folder["binderId"] != (string)binder["id"]) throw new HttpError(404, "No folder with id " + folderId + " in the binder.");
            return folder;
        }

        /// <summary>A document of one of the user's teams: 400 bad id, 404 unknown or elsewhere.</summary>
        private JObject DocumentOf(Request req, string documentId)
        {
            if (!Store.IsId(documentId)) throw new HttpError(400, "Document ids are 24-character hex ids.");
            var doc = Data.Find("documents", documentId);
            if (doc == null || !IsMember(Data.Find("teams", (string)doc["teamId"]), (string)req.User["id"])) throw new HttpError(404, "No document with id " + documentId);
            return doc;
        }

        private static int VersionOf(JObject doc, string version)
        {
            if (!int.TryParse(version, out var number)) throw new HttpError(400, "`version` must be a number.");
            if (!((JArray)doc["versions"]).Any(v => (int)v["number"] == number)) throw new HttpError(404, "No version " + version + " of document " + doc["id"]);
            return number;
        }

        private Reply Download(JObject doc, int version)
        {
            var entry = ((JArray)doc["versions"]).First(v => (int)v["number"] == version);
            return Reply.File(Data.Blobs[doc["id"] + "/" + version], (string)entry["rawFilename"]);
        }

        private JObject AddFolder(JObject binder, JObject parent, string name)
        {
            return Data.Add("folders", new JObject
            {
                ["teamId"] = binder["teamId"],
                ["binderId"] = binder["id"],
                ["parentId"] = parent?["id"],
                ["name"] = name,
                ["createdAt"] = Now(),
                ["updatedAt"] = Now()
            });
        }

        private void RemoveDocument(JObject doc)
        {
            foreach (var v in (JArray)doc["versions"]) Data.Blobs.Remove(doc["id"] + "/" + v["number"]);
            Data.Remove("documents", (string)doc["id"]);
        }

        private static JObject TeamView(JObject team)
        {
            var view = (JObject)team.DeepClone();
            view.Remove("userIds");
            view["userCount"] = ((JArray)team["userIds"]).Count;
            return view;
        }

        private JObject BinderView(JObject binder)
        {
            var view = (JObject)binder.DeepClone();
            view["type"] = "binder";
            view["binderId"] = binder["id"];
            view["path"] = "/" + binder["name"];
            view["lineage"] = new JArray();
            return view;
        }

        /// <summary>Ids and names from the binder down to (not including) the folder or document.</summary>
        private List<JObject> Ancestors(string binderId, string folderId)
        {
            var chain = new List<JObject>();
            for (var f = Data.Find("folders", folderId); f != null; f = Data.Find("folders", (string)f["parentId"])) chain.Insert(0, f);
            chain.Insert(0, Data.Find("binders", binderId));
            return chain;
        }

        private JObject FolderView(JObject folder)
        {
            var view = (JObject)folder.DeepClone();
            var chain = Ancestors((string)folder["binderId"], (string)folder["parentId"]);
            view["type"] = "folder";
            view["path"] = "/" + string.Join("/", chain.Select(x => (string)x["name"]).Concat(new[] { (string)folder["name"] }));
            view["lineage"] = new JArray(chain.Select(x => x["id"]));
            return view;
        }

        private JObject DocumentContainer(JObject doc)
        {
            var chain = Ancestors((string)doc["binderId"], (string)doc["folderId"]);
            return new JObject
            {
                ["id"] = doc["id"],
                ["name"] = doc["title"],
                ["rawFilename"] = doc["rawFilename"],
                ["version"] = doc["version"],
                ["isLatestVersion"] = true,
                ["ext"] = doc["ext"],
                ["type"] = "document",
                ["teamId"] = doc["teamId"],
                ["binderId"] = doc["binderId"],
                ["path"] = "/" + string.Join("/", chain.Select(x => (string)x["name"]).Concat(new[] { (string)doc["title"] })),
                ["lineage"] = new JArray(chain.Select(x => x["id"])),
                ["file"] = doc["file"],
                ["createdAt"] = doc["createdAt"],
                ["updatedAt"] = doc["updatedAt"]
            };
        }

        /// <summary>A document as DocumentModel reads it, at one of its versions.</summary>
        private JObject DocumentView(JObject doc, int version)
        {
            var view = (JObject)doc.DeepClone();
            var entry = ((JArray)doc["versions"]).First(v => (int)v["number"] == version);
            var chain = Ancestors((string)doc["binderId"], (string)doc["folderId"]);
            view["version"] = version;
            view["isLatestVersion"] = version == (int)doc["version"];
            view["rawFilename"] = entry["rawFilename"];
            view["ext"] = entry["fileExt"];
            view["file"] = entry["file"];
            view["lineage"] = new JArray(chain.Select(x => x["id"]));
            view["pathCanonical"] = "/" + string.Join("/", chain.Select(x => (string)x["name"]).Concat(new[] { (string)doc["title"] }));
            return view;
        }

        #endregion
    }
}
