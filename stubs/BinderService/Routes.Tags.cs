// Part of the binder web service stand-in: the routes of library job L12 (a team's tags and the
// tags of a document; a document's tags are kept in its "tags" field, read by GetDocumentInfo).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BinderService
{
    public partial class BinderServer
    {
        [Route("GET", "api/teams/{teamId}/tags")]
        private Reply GetTags(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            return Reply.Json(new JObject { ["tags"] = new JArray(Data["tags"].Where(t => SameId(t["teamId"], (string)team["id"])).OrderBy(t => (string)t["name"], StringComparer.OrdinalIgnoreCase)) });
        }

        /// <summary>A new tag; 406 when the team already has a tag of that name.</summary>
        [Route("POST", "api/teams/{teamId}/tags")]
        private Reply CreateTag(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var name = req.Required("name").Trim();
            if (Data["tags"].Any(t => SameId(t["teamId"], (string)team["id"]) && string.Equals((string)t["name"], name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new HttpError(406, "A tag named `" + name + "` already exists.");
            }
            var now = DateTime.UtcNow;
            var tag = Data.Add("tags", new JObject
            {
                ["teamId"] = team["id"], ["name"] = name, ["description"] = req.Value("description"),
                ["visibility"] = !string.Equals(req.Value("visibility"), "false", StringComparison.OrdinalIgnoreCase),
                ["includeInReports"] = false,
                ["createdAt"] = now, ["updatedAt"] = now, ["createdBy"] = req.User["id"], ["updatedBy"] = req.User["id"]
            });
            return Reply.Json(new JObject { ["tag"] = tag });
        }

        /// <summary>Makes the listed tags the document's tags: new ones are associated, unlisted ones dropped; updatedCount counts both.</summary>
        [Route("PATCH", "api/teams/{teamId}/tags/assign/{documentId}")]
        private Reply AssignTags(Request req)
        {
            var team = TeamOfMember(req, req.Param("teamId"));
            var doc = Data.Find("documents", IdParam(req, "documentId"));
            if (doc == null || !SameId(doc["teamId"], (string)team["id"])) throw new HttpError(404, "No document with id " + req.Param("documentId") + " in this team.");
            var body = req.JsonObject();
            if (!string.Equals((string)body["type"], "document", StringComparison.OrdinalIgnoreCase)) throw new HttpError(400, "`type` must be `document`.");
            var tags = (body["assign"] as JArray ?? throw new HttpError(400, "`assign` is required."))
                .Select(id => (string)id).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(id =>
                {
                    var tag = Data.Find("tags", id);
                    if (tag == null || !SameId(tag["teamId"], (string)team["id"])) throw new HttpError(404, "No tag with id " + id + " in this team.");
                    return tag;
                }).ToList();
            var before = (doc["tags"] as JArray ?? new JArray()).Select(t => ((string)t["id"]).ToLowerInvariant()).ToList();
            var after = tags.Select(t => ((string)t["id"]).ToLowerInvariant()).ToList();
            var changed = after.Except(before).Count() + before.Except(after).Count();
            doc["tags"] = new JArray(tags.Select(t => new JObject { ["id"] = t["id"], ["name"] = t["name"], ["description"] = t["description"] }));
            return Reply.Json(new JObject { ["result"] = new JObject { ["updatedCount"] = changed } });
        }
    }
}
