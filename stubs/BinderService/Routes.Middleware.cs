// Part of the binder web service stand-in: the middleware routes of library job L15 (study
// startup, study documents, signature requests of a case, role management).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BinderService
{
    public partial class BinderServer
    {
        #region Middleware (L15)

        /// <summary>
        /// Starts a study in a team: a study is keyed by its "name" in the team; a new one is made
        /// (201), a repeated call merges the sent fields into it (200). The reply lists its documents.
        /// </summary>
        [Route("POST", "api/studystartup")]
        [Route("POST", "api/v3/studystartup")]
        [Route("POST", "api/{teamId}/studystartup")]
        private Reply StudyStartup(Request req)
        {
            var team = MemberTeam(req);
            var payload = req.JsonObject();
            payload.Remove("id");
            payload.Remove("teamId");
            var name = (string)payload["name"];
            if (string.IsNullOrWhiteSpace(name)) return Unprocessable("`name` is required.");
            var study = Data["studies"].FirstOrDefault(s => (string)s["teamId"] == (string)team["id"] && (string)s["name"] == name);
            int status = study == null ? 201 : 200;
            if (study == null) study = Data.Add("studies", new JObject { ["teamId"] = team["id"], ["createdAt"] = DateTime.UtcNow });
            study.Merge(payload);
            study["updatedAt"] = DateTime.UtcNow;
            var reply = (JObject)study.DeepClone();
            reply["documents"] = new JArray(Data["studyDocuments"].Where(d => (string)d["studyId"] == (string)study["id"]));
            return Reply.Json(reply, status);
        }

        /// <summary>
        /// Stores an uploaded document: part "file" with StudyId and Path of a study of the team
        /// (middleware), or part "document" alone. The same name at the same place is a new version.
        /// </summary>
        [Route("POST", "api/studydocument")]
        [Route("POST", "apiv2/documents")]
        private Reply StudyDocument(Request req)
        {
            var team = MemberTeam(req);
            var file = req.Files.FirstOrDefault(f => f.Name == "file" || f.Name == "document");
            if (file == null) return Unprocessable("A file part is required.");
            string studyId = req.Form["StudyId"], path = req.Form["Path"];
            var study = studyId == null ? null : Data.Find("studies", studyId);
            if (file.Name == "file" && (string)study?["teamId"] != (string)team["id"])
                return Unprocessable("No study with id `" + studyId + "` in this team.");
            var earlier = Data["studyDocuments"].Where(d => (string)d["teamId"] == (string)team["id"] && (string)d["studyId"] == studyId
                && (string)d["path"] == path && (string)d["name"] == file.FileName).ToList();
            var document = Data.Add("studyDocuments", new JObject
            {
                ["teamId"] = team["id"], ["studyId"] = studyId, ["path"] = path, ["name"] = file.FileName,
                ["version"] = earlier.Count + 1, ["size"] = file.Bytes.Length, ["createdAt"] = DateTime.UtcNow,
            });
            Data.Blobs[(string)document["id"] + "/" + document["version"]] = file.Bytes;
            return Reply.Json(document, 201);
        }

        /// <summary>Adds signature requests to a case; the reply lists the case's open requests.</summary>
        [Route("POST", "api/{teamId}/signatureRequests")]
        private Reply SignatureRequests(Request req)
        {
            var team = MemberTeam(req);
            var body = req.JsonObject();
            var caseId = (string)body["caseId"];
            var signatures = body["signatures"] as JArray;
            if (string.IsNullOrWhiteSpace(caseId) || signatures == null || signatures.Count == 0)
                return Unprocessable("`caseId` and `signatures` are required.");
            var stranger = signatures.Select(s => (string)s["userId"] ?? "").FirstOrDefault(u => !team["userIds"].Any(m => (string)m == u));
            if (stranger != null)
                return Unprocessable("User `" + stranger + "` is not a member of this team.");
            int sequence = OpenRequests(team, caseId).Select(r => (int)r["sequence"]).DefaultIfEmpty(0).Max();
            foreach (JObject signature in signatures)
            {
                var request = (JObject)signature.DeepClone();
                request.Remove("id");
                request["teamId"] = team["id"];
                request["caseId"] = caseId;
                request["sequence"] = ++sequence;
                request["status"] = "PENDING";
                Data.Add("signatureRequests", request);
            }
            return CaseReply(team, caseId);
        }

        /// <summary>Changes open signature requests of a case, picked by id.</summary>
        [Route("PUT", "api/{teamId}/updateSignatureRequests")]
        private Reply UpdateSignatureRequests(Request req)
        {
            var team = MemberTeam(req);
            var body = req.JsonObject();
            var caseId = (string)body["caseId"];
            var open = OpenRequests(team, caseId).ToDictionary(r => (string)r["id"]);
            var changes = (body["signatures"] as JArray ?? new JArray()).Cast<JObject>().ToList();
            var unknown = changes.FirstOrDefault(c => !open.ContainsKey((string)c["id"] ?? ""));
            if (changes.Count == 0 || unknown != null)
                return Unprocessable("No open signature request `" + unknown?["id"] + "` in case `" + caseId + "`.");
            foreach (var change in changes)
            {
                foreach (var field in new[] { "reason", "method", "signByDate", "notifyRequestorWhenSigned" })
                    open[(string)change["id"]][field] = change[field];
            }
            return CaseReply(team, caseId);
        }

        /// <summary>Cancels open signature requests of a case; the reply counts those cancelled.</summary>
        [Route("POST", "api/{teamId}/cancelSignatureRequests")]
        private Reply CancelSignatureRequests(Request req)
        {
            var team = MemberTeam(req);
            var body = req.JsonObject();
            var caseId = (string)body["caseId"];
            var ids = (body["signatureIds"] as JArray ?? new JArray()).Select(i => (string)i).ToList();
            var cancelled = OpenRequests(team, caseId).Where(r => ids.Contains((string)r["id"])).ToList();
            cancelled.ForEach(r => r["status"] = "CANCELLED");
            return Reply.Json(new JObject { ["caseId"] = caseId, ["cancelledRequestCount"] = cancelled.Count });
        }

        /// <summary>
        /// Gives a user ("email") the named "roles" in a team: PATCH adds them, PUT makes them the
        /// user's whole set. The reply names the user's roles and what was added and removed.
        /// </summary>
        [Route("PATCH", "api/rolemanagement")]
        [Route("PUT", "api/v2/{teamId}/rolemanagement")]
        private Reply RoleManagement(Request req)
        {
            var team = MemberTeam(req);
            var body = req.JsonObject();
            var user = Data.UserByEmail((string)body["email"] ?? "");
            var roles = (body["roles"] as JArray)?.Select(r => (string)r).ToList();
            if (user == null || roles == null) return Unprocessable("A known `email` and a `roles` list are required.");
            var held = Data["roleAssignments"].Where(a => (string)a["teamId"] == (string)team["id"] && (string)a["userId"] == (string)user["id"]).ToList();
            var removed = req.Method == "PUT" ? held.Where(a => !roles.Contains((string)a["role"])).ToList() : new List<JObject>();
            removed.ForEach(a => Data.Remove("roleAssignments", (string)a["id"]));
            var added = roles.Distinct().Where(r => !held.Any(a => (string)a["role"] == r)).ToList();
            added.ForEach(r => Data.Add("roleAssignments", new JObject { ["teamId"] = team["id"], ["userId"] = user["id"], ["role"] = r }));
            return Reply.Json(new JObject
            {
                ["email"] = user["email"],
                ["roles"] = new JArray(held.Except(removed).Select(a => a["role"]).Concat(added.Select(r => (JToken)r))),
                ["added"] = new JArray(added),
                ["removed"] = new JArray(removed.Select(a => a["role"])),
            });
        }

        /// <summary>
        /// The team of the route's path, else of the x-fhc-team-id header ("v3" in
        /// api/v3/studystartup is no team); 403 unless the signed-in user is a member.
        /// </summary>
        private JObject MemberTeam(Request req)
        {
            var teamId = req.Param("teamId");
            if (teamId == null || teamId.Equals("v3", StringComparison.OrdinalIgnoreCase)) teamId = req.Header("x-fhc-team-id");
            var team = Store.IsId(teamId) ? Data.Find("teams", teamId) : null;
            if (team == null || !team["userIds"].Any(u => (string)u == (string)req.User["id"]))
                throw new HttpError(403, "No access to team `" + teamId + "`.");
            return team;
        }

        private IEnumerable<JObject> OpenRequests(JObject team, string caseId)
        {
            return Data["signatureRequests"].Where(r => (string)r["teamId"] == (string)team["id"] && (string)r["caseId"] == caseId && (string)r["status"] == "PENDING");
        }

        private Reply CaseReply(JObject team, string caseId)
        {
            return Reply.Json(new JObject { ["caseId"] = caseId, ["signatures"] = new JArray(OpenRequests(team, caseId).OrderBy(r => (int)r["sequence"])) });
        }

        private static Reply Unprocessable(string message)
        {
            return Reply.Json(new JObject { ["statusCode"] = 422, ["error"] = "Unprocessable Entity", ["message"] = message }, 422);
        }

        #endregion
    }
}
