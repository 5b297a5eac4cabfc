// Part of the binder web service stand-in: the routes of library jobs L13 and L14 (document
// templates with their files, tags and attributes; approve/reject action groups started from
// templates).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BinderService
{
    public partial class BinderServer
    {
        #region Templates (L13)

        private JObject TemplateOf(Request req)
        {
            return Data.Get("templates", IdParam(req, "templateId"));
        }

        /// <summary>A JSON-array form field ("tags", "attributes", "studyNumbers"), or null when absent; 400 when no array.</summary>
        private static JArray FormArray(Request req, string name)
        {
            var text = req.Form[name];
            if (text == null) return null;
            try { return JArray.Parse(text); }
            catch (JsonException) { throw new HttpError(400, "`" + name + "` must be a JSON array."); }
        }

        /// <summary>Sets the given {key, value} pairs on the list by key; an empty value removes the key.</summary>
        private static JArray MergeKeyValues(JArray current, JArray changes)
        {
            var list = (current ?? new JArray()).OfType<JObject>().Select(x => (JObject)x.DeepClone()).ToList();
            foreach (var change in changes.OfType<JObject>())
            {
                var key = (string)change["key"];
                if (string.IsNullOrWhiteSpace(key)) throw new HttpError(400, "Every tag and attribute needs a `key`.");
                list.RemoveAll(x => string.Equals((string)x["key"], key, StringComparison.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty((string)change["value"])) list.Add(new JObject { ["key"] = key, ["value"] = change["value"] });
            }
            return new JArray(list);
        }

        private void StoreTemplateFile(JObject template, UploadedFile file)
        {
            var fileId = Store.NewId();
            Data.Blobs["template/" + fileId] = file.Bytes;
            template["filename"] = file.FileName;
            template["type"] = Path.GetExtension(file.FileName).TrimStart('.').ToLowerInvariant();
            using (var md5 = MD5.Create())
            {
                template["file"] = new JObject
                {
                    ["fileId"] = fileId,
                    ["md5"] = BitConverter.ToString(md5.ComputeHash(file.Bytes)).Replace("-", "").ToLowerInvariant(),
                    ["size"] = file.Bytes.Length
                };
            }
        }

        private void CheckTemplateName(string name, JObject except)
        {
            if (Data["templates"].Any(t => t != except && string.Equals((string)t["name"], name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new HttpError(409, "A template named `" + name + "` already exists.");
            }
        }

        /// <summary>
        /// True when the template has the facet's value: "tags.k" and "attributes.k" look in the
        /// tags or attributes, any other facet in the template's own field (or list of values).
        /// </summary>
        private static bool HasFacet(JObject template, string facet, string value)
        {
            foreach (var group in new[] { "tags", "attributes" })
            {
                if (facet.StartsWith(group + ".", StringComparison.OrdinalIgnoreCase))
                {
                    var key = facet.Substring(group.Length + 1);
                    return (template[group] as JArray ?? new JArray()).Any(kv =>
                        string.Equals((string)kv["key"], key, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals((string)kv["value"], value, StringComparison.OrdinalIgnoreCase));
                }
            }
            var field = template.Properties().FirstOrDefault(p => string.Equals(p.Name, facet, StringComparison.OrdinalIgnoreCase))?.Value;
            var values = field is JArray array ? array.Select(x => (string)x) : new[] { field?.Type == JTokenType.Null ? null : (string)field };
            return values.Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The templates having every facet=value pair of the query (facet and value repeat in pairs).</summary>
        [Route("GET", "api/templates")]
        private Reply GetTemplates(Request req)
        {
            var facets = req.Query.GetValues("facet") ?? new string[0];
            var values = req.Query.GetValues("value") ?? new string[0];
            if (facets.Length != values.Length) throw new HttpError(400, "Every `facet` needs a `value`.");
            var found = Data["templates"].Where(t => facets.Select((f, i) => HasFacet(t, f, values[i])).All(x => x));
            return Reply.Json(new JObject { ["templates"] = new JArray(found.OrderBy(t => (string)t["name"], StringComparer.OrdinalIgnoreCase)) });
        }

        [Route("GET", "api/templates/{templateId}")]
        private Reply GetTemplate(Request req)
        {
            return Reply.Json(new JObject { ["template"] = TemplateOf(req) });
        }

        /// <summary>The template's file, named as uploaded.</summary>
        [Route("GET", "api/templates/{templateId}/file")]
        private Reply DownloadTemplate(Request req)
        {
            var template = TemplateOf(req);
            var bytes = Data.Blobs["template/" + (string)template["file"]["fileId"]];
            return Reply.File(bytes, (string)template["filename"], template["type"].ToString() == "pdf" ? "application/pdf" : "application/octet-stream");
        }

        /// <summary>A template from a multipart form: name, description, studyNumbers, templateCreatedBy, tags, attributes, file.</summary>
        [Route("POST", "api/templates")]
        private Reply CreateTemplate(Request req)
        {
            var name = (req.Form["name"] ?? "").Trim();
            if (name.Length == 0) throw new HttpError(400, "`name` is required.");
            var file = req.Files.FirstOrDefault(f => f.Name == "file");
            if (file == null || file.Bytes.Length == 0) throw new HttpError(400, "`file` is required.");
            CheckTemplateName(name, null);
            var now = DateTime.UtcNow;
            var template = new JObject
            {
                ["name"] = name,
                ["description"] = req.Form["description"],
                ["studyNumbers"] = FormArray(req, "studyNumbers") ?? new JArray(),
                ["tags"] = MergeKeyValues(null, FormArray(req, "tags") ?? new JArray()),
                ["attributes"] = MergeKeyValues(null, FormArray(req, "attributes") ?? new JArray()),
                ["templateCreatedBy"] = req.Form["templateCreatedBy"],
                ["templateUpdatedBy"] = req.Form["templateCreatedBy"],
                ["createdBy"] = req.User["id"], ["updatedBy"] = req.User["id"],
                ["createdAt"] = now, ["updatedAt"] = now
            };
            StoreTemplateFile(template, file);
            return Reply.Json(new JObject { ["template"] = Data.Add("templates", template) }, 201);
        }

        /// <summary>Changes the fields the multipart form carries; absent fields keep their values.</summary>
        [Route("PATCH", "api/templates/{templateId}")]
        private Reply UpdateTemplate(Request req)
        {
            var template = TemplateOf(req);
            var name = req.Form["name"]?.Trim();
            if (name != null)
            {
                if (name.Length == 0) throw new HttpError(400, "`name` cannot be empty.");
                CheckTemplateName(name, template);
            }
            var studyNumbers = FormArray(req, "studyNumbers");
            var tags = FormArray(req, "tags");
            var attributes = FormArray(req, "attributes");
            var file = req.Files.FirstOrDefault(f => f.Name == "file");
            if (file != null && file.Bytes.Length == 0) throw new HttpError(400, "The new file is empty.");

            if (name != null) template["name"] = name;
            if (req.Form["description"] != null) template["description"] = req.Form["description"];
            if (studyNumbers != null) template["studyNumbers"] = studyNumbers;
            if (tags != null) template["tags"] = MergeKeyValues(template["tags"] as JArray, tags);
            if (attributes != null) template["attributes"] = MergeKeyValues(template["attributes"] as JArray, attributes);
            if (file != null)
            {
                Data.Blobs.Remove("template/" + (string)template["file"]["fileId"]);
                StoreTemplateFile(template, file);
            }
            if (req.Form["templateUpdatedBy"] != null) template["templateUpdatedBy"] = req.Form["templateUpdatedBy"];
            template["updatedBy"] = req.User["id"];
            template["updatedAt"] = DateTime.UtcNow;
            return Reply.Json(new JObject { ["template"] = template });
        }

        [Route("DELETE", "api/templates/{templateId}")]
        private Reply DeleteTemplate(Request req)
        {
            var template = TemplateOf(req);
            Data.Blobs.Remove("template/" + (string)template["file"]["fileId"]);
            Data.Remove("templates", (string)template["id"]);
            return Reply.Json(new JObject { ["id"] = template["id"] });
        }

        #endregion

        #region Approve/reject action groups (L14)

        /// <summary>The documents of an approve/reject request, each checked against the templates and users; 400 or 404 on the first fault.</summary>
        private List<Tuple<JObject, JObject>> ApproveRejectDocuments(Request req, string actionType, out string creatorEmail)
        {
            if (!string.Equals(actionType, "ApproveReject", StringComparison.OrdinalIgnoreCase)) throw new HttpError(404, "No action group `" + actionType + "`.");
            var body = req.JsonObject();
            creatorEmail = (string)body["externalCreatorEmail"] ?? (string)req.User["email"];
            if (Data.UserByEmail(creatorEmail) == null) throw new HttpError(400, "No user with e-mail " + creatorEmail + ".");
            var documents = (body["documents"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            if (documents.Count == 0) throw new HttpError(400, "`documents` must list at least one document.");
            var result = new List<Tuple<JObject, JObject>>();
            foreach (var doc in documents)
            {
                var templateId = (string)doc["templateId"];
                if (!Store.IsId(templateId)) throw new HttpError(400, "`templateId` is not a valid id.");
                var template = Data.Get("templates", templateId);
                if (string.IsNullOrWhiteSpace((string)doc["title"])) throw new HttpError(400, "Every document needs a `title`.");
                if (string.IsNullOrWhiteSpace((string)doc["externalId"])) throw new HttpError(400, "Every document needs an `externalId`.");
                var signers = (doc["signers"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                if (signers.Count == 0) throw new HttpError(400, "Every document needs at least one signer.");
                foreach (var signer in signers)
                {
                    if (Data.UserByEmail((string)signer["email"]) == null) throw new HttpError(400, "No user with e-mail " + signer["email"] + ".");
                    SignatureChoice(signer, "reason", SignatureReasons);
                }
                result.Add(Tuple.Create(doc, template));
            }
            return result;
        }

        /// <summary>Starts an approve/reject workflow for each document (202); an external id already in progress is refused (400).</summary>
        [Route("POST", "api/action-groups/{actionType}")]
        private Reply ExecuteActionGroup(Request req)
        {
            var documents = ApproveRejectDocuments(req, req.Param("actionType"), out var creatorEmail);
            foreach (var d in documents)
            {
                if (Data["approveRejects"].Any(w => (string)w["externalId"] == (string)d.Item1["externalId"] && (string)w["status"] == "IN_PROGRESS"))
                {
                    throw new HttpError(400, "The document " + d.Item1["externalId"] + " is already in progress.");
                }
            }
            var groupId = Store.NewId();
            var now = DateTime.UtcNow;
            foreach (var d in documents)
            {
                var workflow = (JObject)d.Item1.DeepClone();
                workflow["groupId"] = groupId;
                workflow["documentId"] = Store.NewId();
                workflow["version"] = 1;
                workflow["status"] = "IN_PROGRESS";
                workflow["creatorEmail"] = creatorEmail;
                workflow["createdAt"] = now;
                Data.Add("approveRejects", workflow);
            }
            return Reply.Json(new JObject { ["requestId"] = groupId }, 202)
                .WithHeader("x-fhc-request-id", groupId);
        }

        /// <summary>The file the first document would be made from: its template's bytes under the document's title.</summary>
        [Route("POST", "api/action-groups/{actionType}/preview")]
        private Reply PreviewActionGroup(Request req)
        {
            var documents = ApproveRejectDocuments(req, req.Param("actionType"), out _);
            var first = documents[0];
            var template = first.Item2;
            var bytes = Data.Blobs["template/" + (string)template["file"]["fileId"]];
            var requestId = Store.NewId();
            return Reply.File(bytes, (string)first.Item1["title"] + Path.GetExtension((string)template["filename"]), "application/pdf")
                .WithHeader("x-fhc-request-id", requestId)
                .WithHeader("x-fhc-extended-request-id", requestId + "-preview");
        }

        /// <summary>Cancels the workflow of an external id: 404 unknown, 403 another creator's, 409 no longer in progress.</summary>
        [Route("DELETE", "api/action-groups/{actionType}/cancel/{externalId}")]
        private Reply CancelActionGroup(Request req)
        {
            if (!string.Equals(req.Param("actionType"), "ApproveReject", StringComparison.OrdinalIgnoreCase)) throw new HttpError(404, "No action group `" + req.Param("actionType") + "`.");
            var externalId = req.Param("externalId");
            var workflows = Data["approveRejects"].Where(w => (string)w["externalId"] == externalId).ToList();
            if (workflows.Count == 0) throw new HttpError(404, "No approve/reject workflow for " + externalId + ".");
            var email = req.Query["externalUserEmail"] ?? (string)req.User["email"];
            var workflow = workflows.FirstOrDefault(w => (string)w["status"] == "IN_PROGRESS") ?? workflows.Last();
            if (!string.Equals((string)workflow["creatorEmail"], email, StringComparison.OrdinalIgnoreCase)) throw new HttpError(403, "Only the creator may cancel this workflow.");
            if ((string)workflow["status"] != "IN_PROGRESS") throw new HttpError(409, "The workflow is " + workflow["status"] + ", no longer in progress.");
            workflow["previousStatus"] = workflow["status"];
            workflow["status"] = "CANCELLED";
            workflow["updatedAt"] = DateTime.UtcNow;
            return Reply.Json(new JObject
            {
                ["documentId"] = workflow["documentId"], ["externalId"] = externalId,
                ["status"] = "CANCELLED", ["previousStatus"] = "IN_PROGRESS"
            });
        }

        #endregion
    }
}
