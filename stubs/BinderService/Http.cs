// Part of the binder web service stand-in: request parsing (JSON, query, url-encoded and
// multipart form bodies) and replies (JSON, errors, file bytes).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BinderService
{
    /// <summary>Thrown by a route to answer with an error status and message.</summary>
    public class HttpError : Exception
    {
        public HttpError(int status, string message) : base(message) { Status = status; }
        public int Status { get; }
    }

    /// <summary>One uploaded part of a multipart body.</summary>
    public class UploadedFile
    {
        public string Name;
        public string FileName;
        public string ContentType;
        public byte[] Bytes;
    }

    /// <summary>A parsed request.</summary>
    public class Request
    {
        private JToken json;
        private bool jsonParsed;

        public Request(HttpListenerRequest r)
        {
            Method = r.HttpMethod.ToUpperInvariant();
            Path = r.Url.AbsolutePath.Trim('/');
            Headers = r.Headers;
            Query = HttpUtility.ParseQueryString(r.Url.Query);
            ContentType = r.ContentType ?? "";
            using (var ms = new MemoryStream())
            {
                if (r.HasEntityBody) r.InputStream.CopyTo(ms);
                Body = ms.ToArray();
            }
            Form = new NameValueCollection();
            Files = new List<UploadedFile>();
            if (ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                Form = HttpUtility.ParseQueryString(BodyText);
            }
            else if (ContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                Multipart.Parse(Body, ContentType, Form, Files);
            }
        }

        public string Method { get; }
        /// <summary>Path without leading/trailing slash, e.g. "api/teams/{id}/binders".</summary>
        public string Path { get; }
        public NameValueCollection Headers { get; }
        public NameValueCollection Query { get; }
        public string ContentType { get; }
        public byte[] Body { get; }
        public string BodyText => Encoding.UTF8.GetString(Body);
        /// <summary>Fields of an url-encoded or multipart body.</summary>
        public NameValueCollection Form { get; }
        /// <summary>File parts of a multipart body.</summary>
        public List<UploadedFile> Files { get; }
        /// <summary>Values of the {braced} path segments.</summary>
        public Dictionary<string, string> Params { get; set; }
        /// <summary>The signed-in user (an entry of the "users" collection); null on anonymous routes.</summary>
        public JObject User { get; set; }

        /// <summary>A {braced} path value, or null when the route has none of that name.</summary>
        public string Param(string name) => Params.TryGetValue(name, out var v) ? v : null;

        /// <summary>The JSON body, or null when the body is empty or no JSON.</summary>
        public JToken Json
        {
            get
            {
                if (!jsonParsed)
                {
                    jsonParsed = true;
                    try { json = Body.Length == 0 ? null : JToken.Parse(BodyText); }
                    catch (JsonException) { json = null; }
                }
                return json;
            }
        }

        /// <summary>The JSON body as an object; throws 400 when it is not one.</summary>
        public JObject JsonObject()
        {
            var o = Json as JObject;
            if (o == null) throw new HttpError(400, "The request body must be a JSON object.");
            return o;
        }

        /// <summary>A value from the query, form fields or JSON body (first found), else null.</summary>
        public string Value(string name)
        {
            var v = Query[name] ?? Form[name];
            if (v == null && Json is JObject o && o.TryGetValue(name, out var t) && t.Type != JTokenType.Null)
            {
                v = t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
            }
            return v;
        }

        /// <summary>Like <see cref="Value"/> but throws 400 when missing or blank.</summary>
        public string Required(string name)
        {
            var v = Value(name);
            if (string.IsNullOrWhiteSpace(v)) throw new HttpError(400, "`" + name + "` is required.");
            return v;
        }

        public string Header(string name) => Headers[name];
    }

    /// <summary>A reply: status, JSON or bytes, extra headers.</summary>
    public class Reply
    {
        public int Status = 200;
        public byte[] Bytes = new byte[0];
        public string ContentType = "application/json; charset=utf-8";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        /// <summary>JSON reply; the body object is serialized with Newtonsoft.Json.</summary>
        public static Reply Json(object body, int status = 200)
        {
            var text = body is JToken t ? t.ToString(Formatting.None) : JsonConvert.SerializeObject(body);
            return new Reply { Status = status, Bytes = Encoding.UTF8.GetBytes(text) };
        }

        /// <summary>Error reply {statusCode, error, message}, the shape ResponseBase reads.</summary>
        public static Reply Error(int status, string message)
        {
            return Json(new JObject
            {
                ["statusCode"] = status,
                ["error"] = ((HttpStatusCode)status).ToString(),
                ["message"] = message
            }, status);
        }

        /// <summary>File bytes with Content-Disposition: attachment; filename="url-encoded name".</summary>
        public static Reply File(byte[] bytes, string fileName, string contentType = "application/octet-stream")
        {
            var reply = new Reply { Bytes = bytes, ContentType = contentType ?? "application/octet-stream" };
            reply.Headers["Content-Disposition"] = "attachment; filename=\"" + Uri.EscapeDataString(fileName ?? "file") + "\"";
            return reply;
        }

        public Reply WithHeader(string name, string value)
        {
            Headers[name] = value;
            return this;
        }

        public void WriteTo(HttpListenerResponse r)
        {
            r.StatusCode = Status;
            r.ContentType = ContentType;
            foreach (var h in Headers) r.AddHeader(h.Key, h.Value);
            r.ContentLength64 = Bytes.Length;
            r.OutputStream.Write(Bytes, 0, Bytes.Length);
            r.OutputStream.Close();
        }
    }

    internal static class Multipart
    {
        public static void Parse(byte[] body, string contentType, NameValueCollection form, List<UploadedFile> files)
        {
            var bIndex = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (bIndex < 0) throw new HttpError(400, "multipart body without boundary");
            var boundary = contentType.Substring(bIndex + 9).Split(';')[0].Trim().Trim('"');
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
                start += 2; // CRLF after the delimiter
                int next = IndexOf(body, delimiter, start);
                if (next < 0) break;
                int end = next - 2; // CRLF before the next delimiter
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headerEnd < 0 || headerEnd > end) throw new HttpError(400, "bad multipart part");
                var headerText = Encoding.UTF8.GetString(body, start, headerEnd - start);
                var content = new byte[Math.Max(0, end - (headerEnd + 4))];
                Array.Copy(body, headerEnd + 4, content, 0, content.Length);
                string name = null, fileName = null, partType = null;
                foreach (var line in headerText.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                    {
                        name = Attribute(line, "name");
                        fileName = Attribute(line, "filename");
                    }
                    else if (line.StartsWith("Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        partType = line.Substring(line.IndexOf(':') + 1).Trim();
                    }
                }
                if (fileName != null)
                {
                    files.Add(new UploadedFile { Name = name, FileName = fileName, ContentType = partType, Bytes = content });
                }
                else if (name != null)
                {
                    form.Add(name, Encoding.UTF8.GetString(content));
                }
                pos = next;
            }
        }

        private static string Attribute(string line, string key)
        {
            foreach (var piece in line.Split(';').Skip(1))
            {
                var kv = piece.Trim();
                var eq = kv.IndexOf('=');
                if (eq > 0 && kv.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return kv.Substring(eq + 1).Trim().Trim('"');
                }
            }
            return null;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            for (int i = from; i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}
