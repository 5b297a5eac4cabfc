// Part of the binder web service stand-in: the routes of library job L9 (signature requests on a
// document version: potential signers, request, update, cancel, list).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BinderService
{
    public partial class BinderServer
    {
        private static readonly string[] SignatureReasons = { "Approval", "Acknowledge", "Review", "Responsibility", "Authorship" };
        private static readonly string[] SignatureMethods = { "Any", "Stamp", "Addendum" };

        /// <summary>The document and its team for a version path: 400 bad id, 404 unknown document or version, 403 not a member.</summary>
        private JObject SignableDocument(Request req, out JObject team, out int version)
        {
            var doc = Data.Get("documents", IdParam(req, "documentId"));
            team = TeamOfMember(req, (string)doc["teamId"]);
            if (!int.TryParse(req.Param("version"), out version) || version < 1 || version > ((int?)doc["version"] ?? 1))
            {
                throw new HttpError(404, "The document has no version " + req.Param("version") + ".");
            }
            return doc;
        }

        private IEnumerable<JObject> PendingSignatureRequests(string documentId, int version)
        {
            return Data["signatureRequests"].Where(s => SameId(s["documentId"], documentId) && (int)s["version"] == version && (string)s["status"] == "PENDING");
        }

        private static string SignatureChoice(JObject item, string name, string[] allowed)
        {
            var value = (string)item[name] ?? allowed[0];
            var match = allowed.FirstOrDefault(a => string.Equals(a, value, StringComparison.OrdinalIgnoreCase));
            if (match == null) throw new HttpError(400, "`" + name + "` must be one of " + string.Join(", ", allowed) + ".");
            return match;
        }

        /// <summary>Potential signers (the team's confirmed users) or the signatures and pending requests, as the query asks.</summary>
        [Route("GET", "api/documents/{documentId}/versions/{version}/signatures")]
        private Reply GetSignatures(Request req)
        {
            var doc = SignableDocument(req, out var team, out var version);
            var reply = new JObject();
            if (string.Equals(req.Query["includePotentialSigners"], "true", StringComparison.OrdinalIgnoreCase))
            {
                reply["potentialSigners"] = new JArray(((JArray)team["userIds"] ?? new JArray())
                    .Select(u => Data.Find("users", (string)u))
                    .Where(u => u != null && (bool?)u["isConfirmed"] != false)
                    .Select(u => new JObject { ["user"] = UserSummaryOf(u) }));
            }
            if (string.Equals(req.Query["includePreviousSignatures"], "true", StringComparison.OrdinalIgnoreCase))
            {
                reply["signatures"] = new JArray(Data["signatureRequests"].Where(s => SameId(s["documentId"], (string)doc["id"]) && (int)s["version"] == version && (string)s["status"] == "SIGNED"));
                reply["signatureRequests"] = new JArray(PendingSignatureRequests((string)doc["id"], version).OrderBy(s => (int)s["sequence"]));
            }
            return Reply.Json(reply);
        }

        /// <summary>Adds, resends (updates) and cancels signature requests in one call; nothing changes when any part is refused.</summary>
        [Route("PATCH", "api/documents/{documentId}/versions/{version}/signatures")]
        private Reply ChangeSignatureRequests(Request req)
        {
            var doc = SignableDocument(req, out var team, out var version);
            var body = req.JsonObject();
            var add = (body["add"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            var resend = (body["resend"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            var cancel = (body["cancel"] as JArray ?? new JArray()).Select(x => (string)x).ToList();
            var pending = PendingSignatureRequests((string)doc["id"], version).ToList();

            foreach (var item in add)
            {
                var userId = (string)item["userId"];
                if (!Store.IsId(userId) || Data.Find("users", userId) == null || !IsTeamMember(team, userId))
                {
                    throw new HttpError(400, "The user " + userId + " is not a member of the document's team.");
                }
                SignatureChoice(item, "reason", SignatureReasons);
                SignatureChoice(item, "method", SignatureMethods);
            }
            foreach (var id in resend.Select(r => (string)r["id"]).Concat(cancel))
            {
                if (!pending.Any(p => SameId(p["id"], id))) throw new HttpError(404, "No pending signature request with id " + id + ".");
            }

            var now = DateTime.UtcNow;
            var sequence = pending.Select(p => (int)p["sequence"]).DefaultIfEmpty(0).Max();
            var created = new JArray();
            foreach (var item in add)
            {
                created.Add(Data.Add("signatureRequests", new JObject
                {
                    ["documentId"] = doc["id"], ["version"] = version, ["teamId"] = team["id"],
                    ["userId"] = item["userId"],
                    ["reason"] = SignatureChoice(item, "reason", SignatureReasons),
                    ["method"] = SignatureChoice(item, "method", SignatureMethods),
                    ["signByDate"] = item["signByDate"] ?? JValue.CreateNull(),
                    ["skipEmailNotification"] = (bool?)item["skipEmailNotification"] ?? false,
                    ["notifyRequestorWhenSigned"] = (bool?)item["notifyRequestorWhenSigned"] ?? false,
                    ["sequence"] = ++sequence,
                    ["status"] = "PENDING", ["comment"] = body["comment"],
                    ["createdBy"] = req.User["id"], ["createdAt"] = now, ["updatedAt"] = now
                }));
            }
            var updated = new JArray();
            foreach (var item in resend)
            {
                var request = pending.First(p => SameId(p["id"], (string)item["id"]));
                request["reason"] = SignatureChoice(item, "reason", SignatureReasons);
                request["method"] = SignatureChoice(item, "method", SignatureMethods);
                request["signByDate"] = item["signByDate"] ?? JValue.CreateNull();
                request["notifyRequestorWhenSigned"] = (bool?)item["notifyRequestorWhenSigned"] ?? false;
                request["comment"] = body["comment"];
                request["updatedAt"] = now;
                updated.Add(request);
            }
            foreach (var id in cancel.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                var request = pending.First(p => SameId(p["id"], id));
                request["status"] = "CANCELLED";
                request["updatedAt"] = now;
            }
            doc["requestedSignaturesCount"] = PendingSignatureRequests((string)doc["id"], (int?)doc["version"] ?? 1).Count();
            return Reply.Json(new JObject
            {
                ["newRequests"] = created,
                ["updatedRequests"] = updated,
                ["cancelledRequestCount"] = cancel.Distinct(StringComparer.OrdinalIgnoreCase).Count()
            });
        }
    }
}
